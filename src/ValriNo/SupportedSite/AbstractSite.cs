using System;
using System.Text.RegularExpressions;

using AlvaLin;

namespace ValriNo.SupportedSite
{
    /// <summary>
    /// A supported site. No site keeps stored login details, and none needs them.
    /// </summary>
    public abstract class AbstractSite
    {
        protected static readonly Regex TitleMatch = new Regex("<title>\\s*(.*?)\\s*</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex VideoLinkMatch = new Regex("<meta\\s+property=\"og:video\"\\s+content=\"([^\"]+)\"", RegexOptions.IgnoreCase);

        public abstract SiteID SiteID { get; }

        public bool MandatoryLogin
        {
            get
            {
                return false;
            }
        }

        public bool LoginInfoExists()
        {
            return false;
        }

        public bool Login(string url)
        {
            return false;
        }

        /// <summary>
        /// A 3xx answer gives RedirectURL with the target in m_redirectUrl. Otherwise the page's
        /// og:video link and title are read; a page without a title throws ParserException, one
        /// without a link gives a SingleVideoInfo with no links.
        /// </summary>
        public virtual uint Parse(string url, out AbstractInfo info)
        {
            SingleVideoInfo single = new SingleVideoInfo();
            single.m_url = url;
            single.m_siteID = SiteID;
            info = single;

            string target = null;
            HTTPOperations.redirect(url, ref target);
            if (target != "not redirected")
            {
                single.m_redirectUrl = new Uri(new Uri(url), target).AbsoluteUri;
                return (uint)HtmlParsingErrorCode.RedirectURL;
            }

            VideoInfo video = new VideoInfo(HTTPOperations.Instance.requestSource(url), VideoLinkMatch, TitleMatch);
            if (video.Title == null)
            {
                throw new ParserException("No title in " + url);
            }
            single.m_title = video.Title;
            if (video.Url != null)
            {
                QualityInfo quality = new QualityInfo();
                quality.m_url = video.Url;
                quality.m_pageUrl = url;
                quality.m_siteID = SiteID;
                single.VideoLink.Add(quality);
            }
            return 0;
        }
    }
}
