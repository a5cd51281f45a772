/*
 * Checks text helpers from the referenced libraries by feeding fixed inputs and asserting the
 * exact results. The helpers cover cutting text between markers, reading keys, durations and
 * sizes, decoding escaped text, pulling video fields out of page source with regexes, and choosing
 * the best audio track. Each test builds its own data and shares no state with the others.
 */
using System.Text;
using System.Text.RegularExpressions;
using AlvaLin;
using Interface;
using ValriNo;
using Xunit;

namespace Tests
{
    public class TextTests
    {
        [Fact]
        public void GetHtmlElement_TakesTheTextBetweenTwoMarkers()
        {
            string element = null;

            Assert.True(Misc.getHtmlElement("a=5;b=6;", "b=", ";", ref element));
            Assert.Equal("6", element);
            // A null start marker cuts from the beginning of the text, and a null end marker takes
            // everything after the start marker, so "6;" keeps its semicolon.
            Assert.True(Misc.getHtmlElement("a=5;b=6;", null, ";", ref element));
            Assert.Equal("a=5", element);
            Assert.True(Misc.getHtmlElement("a=5;b=6;", "b=", null, ref element));
            Assert.Equal("6;", element);
            // With the extra argument 1, the expected result is "5;" rather than the "5" the
            // shorter overload gives for the same markers.
            Assert.True(Misc.getHtmlElement("a=5;b", "a=", ";", 1, ref element));
            Assert.Equal("5;", element);
            Assert.False(Misc.getHtmlElement("a=5;", "c=", ";", ref element));
        }

        [Fact]
        public void IsExpressionExist_ChecksTheValueBetweenTheMarkers()
        {
            bool exists = false;

            // The return value and the ref flag must agree, and the second call must reset the
            // flag to false.
            Assert.True(Misc.isExpressionExist("x id=5; y", "id=5;", ref exists));
            Assert.True(exists);
            Assert.False(Misc.isExpressionExist("x id=6; y", "id=5;", ref exists));
            Assert.False(exists);
        }

        [Fact]
        public void ParseVideoKey_ReadsAKeyByLengthOrUpToAMarker()
        {
            string key = null;

            // The 3 is a length, so only "abc" of "abcdef" is read. A null end marker reads to the
            // end of the text, while an end marker that is absent makes the call fail.
            Assert.True(Misc.parseVideoKey("v?id=abcdef", "id=", 3, ref key));
            Assert.Equal("abc", key);
            Assert.True(Misc.parseVideoKey("id=abc;", "id=", ";", ref key));
            Assert.Equal("abc", key);
            Assert.True(Misc.parseVideoKey("x id=abc", "id=", null, ref key));
            Assert.Equal("abc", key);
            Assert.False(Misc.parseVideoKey("id=abc", "id=", ";", ref key));
        }

        [Fact]
        public void DurationsAndSizes_AreRead()
        {
            string seconds = "2 min 5 sec";
            string plain = "7 sec";
            string none = "soon";

            // Parts are hours, minutes and seconds from the right: 1*3600 + 2*60 + 5 = 3725. Text
            // without a number gives 0.
            Assert.Equal(3725, Misc.TotalSeconds("1:02:05"));
            Assert.Equal(185, Misc.TotalSeconds("3:05"));
            Assert.Equal(42, Misc.TotalSeconds("42"));
            Assert.Equal(0, Misc.TotalSeconds("none"));
            // The argument is rewritten in place with its second count, so "2 min 5 sec" becomes
            // "125".
            Assert.True(Misc.parseSec(ref seconds));
            Assert.Equal("125", seconds);
            Assert.True(Misc.parseSec(ref plain));
            Assert.Equal("7", plain);
            Assert.False(Misc.parseSec(ref none));
            // Sizes use a comma decimal and powers of 1024: 1,5 Mb is 1.5 * 1048576 = 1572864, and
            // 12 Kb is 12288. A bare number counts as bytes.
            Assert.Equal(1572864, Misc.TotalBytes("1,5 Mb"));
            Assert.Equal(5242880, Misc.TotalBytes("5 Mb"));
            Assert.Equal(12288, Misc.TotalBytes("Size: 12 Kb"));
            Assert.Equal(300, Misc.TotalBytes("300"));
        }

        [Fact]
        public void EscapedText_IsDecodedAndBytesAreEscaped()
        {
            string text = null;

            // "+" becomes a space, and %D0%AF are the two UTF-8 bytes of Я.
            Assert.True(HexOperations.fromUTF8toString("a+b%2B%D0%AF", ref text));
            Assert.Equal("a b+Я", text);
            Assert.False(HexOperations.fromUTF8toString(null, ref text));
            // %2520 is unescaped twice, first to %20 and then to a space.
            Assert.Equal("a&b c", HexOperations.FromFacebookString("a\\u0026b%2520c"));
            Assert.Equal("café", HexOperations.FromFacebookString("caf\\u00e9"));
            Assert.Equal("q=ABz", new PartialUtfUrlDecoder().Decode("q=\\x41\\x42z"));
            // "Ã©" is the two UTF-8 bytes of é read back as Latin-1 characters.
            Assert.Equal("Ã©", Misc.ReEncode(Encoding.Latin1, Encoding.UTF8, "é"));
            Assert.Equal("%C0%41", Misc.EscapeByteArray(new byte[] { 0xC0, 0x41 }));
            // An empty array gives null, not an empty string.
            Assert.Null(Misc.EscapeByteArray(new byte[0]));
        }

        [Fact]
        public void VideoInfo_ReadsThePageSourceWithItsRegexes()
        {
            // The title and thumbnail are URL-escaped in the source and expected decoded. 1:02:03
            // is 3723 seconds.
            string source = "<a href=\"http://v/1.flv\"><t>My+Title%21</t><img src=\"https%3A%2F%2Fi%2F1.jpg\"><d>1:02:03</d>";

            VideoInfo info = new VideoInfo(source, new Regex("href=\"(.+?)\""), new Regex("<t>(.+?)</t>"), new Regex("src=\"(.+?)\""), new Regex("<d>(.+?)</d>"));
            Assert.Equal("http://v/1.flv", info.Url);
            Assert.Equal("My Title!", info.Title);
            Assert.Equal("https://i/1.jpg", info.ThumbnailUrl);
            Assert.Equal(3723, info.Duration);

            // The protocol-relative address is expected to gain an "http:" prefix.
            info.ThumbnailFromStr("src=\"//i/2.jpg\"", new Regex("src=\"(.+?)\""));
            Assert.Equal("http://i/2.jpg", info.ThumbnailUrl);
            info.DurationFromStr("<d>125</d>", new Regex("<d>(.+?)</d>"));
            Assert.Equal(125, info.Duration);
        }

        private static QualityInfo Audio(int bitrate)
        {
            QualityInfo info = new QualityInfo();
            info.m_audio.Bitrate = bitrate;
            return info;
        }

        [Fact]
        public void BestAudio_IsTheFirstHighestBitrateAndIsBoundToEachVideo()
        {
            YoutubeTrackInfo track = new YoutubeTrackInfo();
            Assert.Null(track.GetBestAudioQuality());
            QualityInfo best = Audio(256);
            track.AddAudioLinkInfo(Audio(128));
            // Two entries share the top bitrate 256, and the one added first must win, which
            // Assert.Same checks by reference.
            track.AddAudioLinkInfo(best);
            track.AddAudioLinkInfo(Audio(256));
            QualityInfo low = new QualityInfo();
            QualityInfo high = new QualityInfo();
            track.VideoLink.Add(low);
            track.VideoLink.Add(high);

            Assert.Same(best, track.GetBestAudioQuality());
            BestAudioBinder binder = new BestAudioBinder(track);
            Assert.Same(best, binder.GetAudioInfoByVideo(low));
            Assert.Same(best, binder.GetAudioInfoByVideo(high));
        }
    }
}
