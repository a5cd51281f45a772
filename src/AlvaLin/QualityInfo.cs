using System;

namespace AlvaLin
{
    /// <summary>
    /// One link of a video: m_url is the link itself, m_pageUrl the page it was found on.
    /// </summary>
    [Serializable]
    public class QualityInfo
    {
        public string m_url;
        public string m_pageUrl;
        public SiteID m_siteID;
        public AudioInfo m_audio = new AudioInfo();
    }

    [Serializable]
    public class AudioInfo
    {
        private int m_bitrate;
        public int Bitrate
        {
            get
            {
                return m_bitrate;
            }
            set
            {
                m_bitrate = value;
            }
        }
    }
}
