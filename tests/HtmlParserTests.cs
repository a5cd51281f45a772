/*
 * Runs HtmlParser end to end on pages registered with LoopbackServer. It covers a listed site, a
 * page of YouTube links on an unlisted host, the capture fallback, a redirect and each error code.
 * Parse opens a parser and waits for isCompleted, so every test asserts on finished results only.
 */
using System.Threading;
using System.Threading.Tasks;
using AlvaLin;
using GlobalSettings;
using ValriNo;
using Xunit;

namespace Tests
{
    public class HtmlParserTests
    {
        /// <summary>
        /// Holds the two things AbstractSite.Parse reads, a title and an og:video meta tag, so a
        /// parse of it gives the title Clip and exactly one link.
        /// </summary>
        private const string VideoPage = "<html><head><title>Clip</title><meta property=\"og:video\" content=\"http://www.dailymotion.com/media/clip.mp4\"></head></html>";

        private static HtmlParser Parse(string url, bool sniffer)
        {
            HtmlParser parser = new HtmlParser(url, sniffer);
            // Opened off xunit's context, so the worker posts its completion to the thread pool.
            Task.Run(parser.Open).Wait();
            // Open only starts the parse. Polling every 50 ms until isCompleted keeps the asserts
            // off results that are still being filled.
            while (!parser.isCompleted)
            {
                Thread.Sleep(50);
            }
            return parser;
        }

        private static void AssertVideo(AbstractInfo info, string title, string link)
        {
            // Assert.Single fails unless exactly one link was found, so a page giving none or two
            // fails here too.
            SingleVideoInfo single = Assert.IsType<SingleVideoInfo>(info);
            Assert.Equal(title, single.m_title);
            Assert.Equal(link, Assert.Single(single.VideoLink).m_url);
        }

        [Fact]
        public void ListedSite_GivesItsSiteTitleAndLink()
        {
            LoopbackServer.Html("http://www.dailymotion.com/video/clip", VideoPage);

            HtmlParser parser = Parse("www.dailymotion.com/video/clip", false);

            Assert.Equal(0u, parser.Error);
            Assert.Equal(SiteID.Dailymotion, parser.CurrentSite);
            Assert.Equal(SiteID.Dailymotion, parser.MediaInfo.m_siteID);
            AssertVideo(parser.MediaInfo, "Clip", "http://www.dailymotion.com/media/clip.mp4");
        }

        [Fact]
        public void UnlistedHost_ParsesEachYouTubeLinkWithAChildParser()
        {
            LoopbackServer.Html("http://www.youtube.com/watch?v=one", "<title>One</title><meta property=\"og:video\" content=\"http://www.youtube.com/v/one.flv\">");
            LoopbackServer.Html("http://www.youtube.com/embed/two", "<title>Two</title><meta property=\"og:video\" content=\"http://www.youtube.com/v/two.flv\">");
            // The list page names watch?v=one twice and embed/two once. Because Taste keeps each
            // address once in page order, two child results are expected: One, then Two.
            LoopbackServer.Html("http://www.example.org/list", "<title>Blog</title><a href=\"http://www.youtube.com/watch?v=one\">x</a>"
                + "<iframe src=\"http://www.youtube.com/embed/two\"></iframe><a href=\"http://www.youtube.com/watch?v=one\">again</a>");
            // With only one YouTube link, the result is expected as a SingleVideoInfo. It takes
            // the follower page's title Post, not One, and the linked page's og:video link.
            LoopbackServer.Html("http://www.example.org/single", "<title>Post</title><a href=\"http://youtu.be/one\">x</a>");
            LoopbackServer.Html("http://youtu.be/one", "<title>One</title><meta property=\"og:video\" content=\"http://www.youtube.com/v/one.flv\">");

            HtmlParser list = Parse("http://www.example.org/list", false);
            HtmlParser single = Parse("http://www.example.org/single", false);

            ListVideoInfo videos = Assert.IsType<ListVideoInfo>(list.MediaInfo);
            Assert.Equal("Blog", videos.m_title);
            Assert.Equal(SiteID.YouTubeFollower, videos.m_siteID);
            Assert.Equal(2, videos.m_videoInfo.Count);
            AssertVideo(videos.m_videoInfo[0], "One", "http://www.youtube.com/v/one.flv");
            AssertVideo(videos.m_videoInfo[1], "Two", "http://www.youtube.com/v/two.flv");
            Assert.Equal(0u, single.Error);
            AssertVideo(single.MediaInfo, "Post", "http://www.youtube.com/v/one.flv");
        }

        [Fact]
        public void CaptureOn_PageWithoutVideoLink_GivesTheCapturedLinks()
        {
            // There is no og:video tag, so with capture on, the links are taken from the source.
            // /media/a.mp4 is made absolute against the page address. The CDN match ends at .flv
            // because the pattern stops before ?x=1.
            LoopbackServer.Html("http://www.dailymotion.com/player", "<title>Player</title><video src=\"/media/a.mp4\"></video>"
                + "<script>load('http://cdn.example.org/b.flv?x=1');</script>");

            HtmlParser parser = Parse("http://www.dailymotion.com/player", true);

            Assert.Equal(0u, parser.Error);
            Assert.Equal(SiteID.CaptureLib, parser.CurrentSite);
            SingleVideoInfo info = Assert.IsType<SingleVideoInfo>(parser.MediaInfo);
            Assert.Equal(new[] { "http://www.dailymotion.com/media/a.mp4", "http://cdn.example.org/b.flv" }, info.VideoLink.ConvertAll(q => q.m_url));
        }

        [Fact]
        public void RedirectedPage_GivesTheTargetsVideoWithTheFirstUrlAndSite()
        {
            LoopbackServer.Html("http://www.dailymotion.com/video/clip", VideoPage);
            // This page answers with a redirect to the Dailymotion clip. The expected result keeps
            // the first address and the Vimeo site, takes its title and link from the target, and
            // records the target in m_redirectUrl.
            LoopbackServer.Page("http://www.vimeo.com/42", c =>
            {
                c.Response.Redirect("http://www.dailymotion.com/video/clip");
                c.Response.Close();
            });

            HtmlParser parser = Parse("http://www.vimeo.com/42", false);

            Assert.Equal(0u, parser.Error);
            AssertVideo(parser.MediaInfo, "Clip", "http://www.dailymotion.com/media/clip.mp4");
            Assert.Equal("http://www.vimeo.com/42", parser.MediaInfo.m_url);
            Assert.Equal(SiteID.Vimeo, parser.MediaInfo.m_siteID);
            Assert.Equal("http://www.dailymotion.com/video/clip", parser.MediaInfo.m_redirectUrl);
        }

        [Fact]
        public void Failures_GiveTheirErrorCodes()
        {
            // An unlisted host with no YouTube links is expected to give UnsupportedSite.
            LoopbackServer.Html("http://www.example.org/plain", "<title>Plain</title>");
            // With no title, Parse throws ParserException, which is expected to surface as
            // ExpectedStringNotFound.
            LoopbackServer.Html("http://www.dailymotion.com/untitled", "<meta property=\"og:video\" content=\"http://www.dailymotion.com/x.mp4\">");
            // No page is registered for watch?v=gone, so the follower's child parse fails; that is
            // expected as UnknownParsingError.
            LoopbackServer.Html("http://www.example.org/gone", "<title>Post</title><a href=\"http://www.youtube.com/watch?v=gone\">x</a>");

            Assert.Equal((uint)HtmlParsingErrorCode.UnsupportedSite, Parse("http://www.example.org/plain", false).Error);
            // Both a port from ClosedPort and the unregistered /missing page are expected to give
            // connection errors.
            Assert.Equal((uint)HtmlParsingErrorCode.ConnectionErrorUnderlin, Parse("http://www.dailymotion.com:" + LoopbackServer.ClosedPort() + "/", false).Error);
            Assert.Equal((uint)HtmlParsingErrorCode.ConnectionErrorUnderlin, Parse("http://www.dailymotion.com/missing", false).Error);
            Assert.Equal((uint)HtmlParsingErrorCode.ExpectedStringNotFound, Parse("http://www.dailymotion.com/untitled", false).Error);
            Assert.Equal((uint)HtmlParsingErrorCode.UnknownParsingError, Parse("http://www.example.org/gone", false).Error);

            // The proxy lives on the HttpGen singleton shared by every request, so finally resets
            // it. Left set, later tests would send their requests through it.
            HttpGen.Instance().GlobalInfo.m_proxy = "http://localhost:" + LoopbackServer.ClosedPort();
            try
            {
                Assert.Equal((uint)HtmlParsingErrorCode.ProxyError, Parse("http://www.dailymotion.com/video/clip", false).Error);
            }
            finally
            {
                HttpGen.Instance().GlobalInfo.m_proxy = null;
            }
        }
    }
}
