using System;

namespace AlvaLin
{
    /// <summary>
    /// What a parse hands back: the page address, its title and site, and where a redirect led.
    /// </summary>
    [Serializable]
    public abstract class AbstractInfo
    {
        public string m_url;
        public string m_title;
        public SiteID m_siteID;
        public string m_redirectUrl;

        public abstract string GetUrlType();

        public abstract void Visit(IInfoVisitor visitor);
    }
}
