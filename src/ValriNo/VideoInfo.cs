/*
 * Holds a video's URL, title, thumbnail URL and duration in seconds, set either directly or by
 * running optional regexes over one source text. Each *FromStr method takes capture group 1 of the
 * first match and leaves its field unchanged when there is no match. The title is decoded with
 * HexOperations.fromUTF8toString, the thumbnail is unescaped and made absolute, and the duration
 * is read either as whole seconds or as a colon-separated time.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace ValriNo
{
    public class VideoInfo
    {
        private string _url;
        private string _title;
        private string _thumbnailUrl;
        private long _duration;

        public VideoInfo(string url = null, string title = null, string thumbnailUrl = null, long duration = 0)
        {
            _url = url;
            _title = title;
            _thumbnailUrl = thumbnailUrl;
            if (duration != 0)
            {
                _duration = duration;
            }
        }

        /// <summary>
        /// Null regexes are skipped, so their fields stay null or 0. Each regex given must have a
        /// capture group 1.
        /// </summary>
        public VideoInfo(string source, Regex urlMatch = null, Regex titleMatch = null, Regex thumbnailMatch = null, Regex durationMatch = null)
        {
            if (urlMatch != null)
            {
                UrlFromStr(source, urlMatch);
            }
            if (titleMatch != null)
            {
                TitleFromStr(source, titleMatch);
            }
            if (thumbnailMatch != null)
            {
                ThumbnailFromStr(source, thumbnailMatch);
            }
            if (durationMatch != null)
            {
                DurationFromStr(source, durationMatch);
            }
        }

        public string Url { get { return _url; } set { _url = value; } }
        public string Title { get { return _title; } set { _title = value; } }
        public string ThumbnailUrl { get { return _thumbnailUrl; } set { _thumbnailUrl = value; } }
        public long Duration { get { return _duration; } set { _duration = value; } }

        public void UrlFromStr(string source, Regex urlMatch)
        {
            if (urlMatch == null)
                throw new ArgumentException();
            var match = urlMatch.Match(source);
            if (match.Success)
            {
                _url = match.Groups[1].ToString();
            }
        }

        public void TitleFromStr(string source, Regex titleMatch)
        {
            if (titleMatch == null)
                throw new ArgumentException();

            var match = titleMatch.Match(source);
            if (match.Success)
            {
                var tmp = match.Groups[1].ToString();
                // '+' is read as a space and percent escapes are decoded. The result is stored
                // even when fromUTF8toString returns false.
                HexOperations.fromUTF8toString(tmp, ref tmp);
                _title = tmp;
            }
        }

        public void ThumbnailFromStr(string source, Regex thumbnailMatch)
        {
            if (thumbnailMatch == null)
                throw new ArgumentException();
            var match = thumbnailMatch.Match(source);
            if (match.Success)
            {
                var tmp = Uri.UnescapeDataString(match.Groups[1].ToString());
                // Adds "http:" so that scheme-relative "//host/..." addresses become absolute.
                _thumbnailUrl = tmp.StartsWith("http") ? tmp : "http:" + tmp;
            }
        }

        public void DurationFromStr(string source, Regex durationMatch)
        {
            if (durationMatch == null)
                throw new ArgumentException();
            var match = durationMatch.Match(source);
            if (match.Success)
            {
                var tmp = match.Groups[1].Value;
                // Text with a colon goes through TimeSpan parsing. Otherwise it must be a whole
                // number within Int32 range, such as "125", or Convert throws out to the caller or
                // constructor.
                _duration = tmp.Contains(':') ? GetDurationFromTimeSpanString(tmp) : Convert.ToInt32(tmp);
            }
        }

        /// <summary>
        /// Strings of 7 or more characters, such as "1:02:03", are parsed as hours, minutes and
        /// seconds. Shorter ones such as "4:05" get "0:" in front, giving 0:4:05, which is 245
        /// seconds. Without the prefix, TimeSpan.Parse would read "4:05" as 4 hours 5 minutes.
        /// </summary>
        private long GetDurationFromTimeSpanString(string duration)
        {
            if (duration.Length >= 7)
            {
                TimeSpan tsDuration = TimeSpan.Parse(duration);
                return Convert.ToInt64(tsDuration.TotalSeconds);
            }
            return Convert.ToInt64(TimeSpan.Parse("0:" + duration).TotalSeconds);
        }
    }
}
