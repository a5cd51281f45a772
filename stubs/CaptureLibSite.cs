// Stand-in for the traffic-capture site: a real capture needs a network capture device that this
// machine lacks. It reads the page and returns the media file addresses found in it, made absolute
// as the player would ask for them.
using System;
using System.Text.RegularExpressions;

using AlvaLin;

namespace ValriNo.SupportedSite
{
    public class CaptureLibSite : AbstractSite
    {
        private static readonly Regex MediaMatch = new Regex("[^\\s\"'<>=]+\\.(?:flv|f4v|mp4|m4v|webm|3gp|mov)\\b", RegexOptions.IgnoreCase);

        public override SiteID SiteID { get { return SiteID.CaptureLib; } }

        public override uint Parse(string url, out AbstractInfo info)
        {
            string source = HTTPOperations.Instance.requestSource(url);
            SingleVideoInfo single = new SingleVideoInfo();
            single.m_url = url;
            single.m_siteID = SiteID;
            single.m_title = new VideoInfo(source, null, TitleMatch).Title;
            foreach (Match match in MediaMatch.Matches(source))
            {
                string link = new Uri(new Uri(url), match.Value).AbsoluteUri;
                if (!single.VideoLink.Exists(q => q.m_url == link))
                {
                    QualityInfo quality = new QualityInfo();
                    quality.m_url = link;
                    quality.m_pageUrl = url;
                    quality.m_siteID = SiteID;
                    single.VideoLink.Add(quality);
                }
            }
            info = single;
            return 0;
        }
    }
}
