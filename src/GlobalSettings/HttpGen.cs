using System.Net;

namespace GlobalSettings
{
    /// <summary>
    /// Settings that every request shares. m_proxy is the proxy address; null or empty means none.
    /// </summary>
    public class GlobalInfo
    {
        public string m_proxy;
    }

    /// <summary>
    /// Single shared factory of requests. Each request carries the shared cookie container and the
    /// proxy of GlobalInfo when one is set.
    /// </summary>
    public class HttpGen
    {
        private static readonly HttpGen m_instance = new HttpGen();
        private readonly GlobalInfo m_globalInfo = new GlobalInfo();
        private CookieContainer m_cookies = new CookieContainer();

        private HttpGen()
        {
        }

        public static HttpGen Instance()
        {
            return m_instance;
        }

        public GlobalInfo GlobalInfo
        {
            get
            {
                return m_globalInfo;
            }
        }

        public HttpWebRequest CreateRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = m_cookies;
            if (!string.IsNullOrEmpty(m_globalInfo.m_proxy))
            {
                request.Proxy = new WebProxy(m_globalInfo.m_proxy);
            }
            return request;
        }

        public HttpWebResponse GetResponse(HttpWebRequest request)
        {
            return (HttpWebResponse)request.GetResponse();
        }

        public void ClearCookie()
        {
            m_cookies = new CookieContainer();
        }
    }
}
