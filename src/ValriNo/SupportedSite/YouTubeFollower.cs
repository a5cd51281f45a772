using System.Collections.Generic;
using System.Text.RegularExpressions;

using AlvaLin;

namespace ValriNo.SupportedSite
{
    /// <summary>
    /// A page on an unlisted host that links or embeds YouTube videos.
    /// </summary>
    public class YouTubeFollower : AbstractSite, IFollower
    {
        private static readonly Regex LinkMatch = new Regex("https?://(?:www\\.youtube\\.com/(?:watch\\?v=|embed/)|youtu\\.be/)[\\w-]+");

        private readonly List<string> m_links = new List<string>();
        public List<string> Links
        {
            get
            {
                return m_links;
            }
        }

        private string m_title;
        public string Title
        {
            get
            {
                return m_title;
            }
        }

        public override SiteID SiteID
        {
            get
            {
                return SiteID.YouTubeFollower;
            }
        }

        /// <summary>
        /// Reads the page and collects its YouTube addresses as they stand, each once, in page order.
        /// </summary>
        public void Taste(string url)
        {
            string source = HTTPOperations.Instance.requestSource(url);
            m_title = new VideoInfo(source, null, TitleMatch).Title;
            foreach (Match match in LinkMatch.Matches(source))
            {
                if (!m_links.Contains(match.Value))
                {
                    m_links.Add(match.Value);
                }
            }
        }
    }
}
