/*
 * Fetches web pages and posts forms with HttpWebRequest, creating and sending every request
 * through GlobalSettings.HttpGen.Instance(). requestSource is the shared page reader. It either
 * sets browser-like headers or copies the supplied ones through Misc.SetHeadersToWebRequest, then
 * decodes gzip or deflate bodies using the charset named in the Content-Type. loginToYouTube wraps
 * a manual POST between requestSource calls. It scrapes the hidden GALX and dsh fields from the
 * sign-in page, posts the credentials without following redirects, then reads the Location page
 * and the refresh URL found inside it. The single instance is created on first use of the type,
 * and creating it registers extra code pages.
 */
using System;
using System.Net;
using System.Text;
using System.IO.Compression;
using System.Text.RegularExpressions;
using NLog;

namespace ValriNo
{
    /// <summary>
    /// The constructor is private, so _instance is the only object; static members reach page
    /// loading through Instance.
    /// </summary>
    public class HTTPOperations : IHttpOperations
    {
        // Registers the code pages, such as windows-1251, that a page's charset may name.
        private HTTPOperations() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }
        /// <summary>
        /// Built by the static initializer, so the code-page provider is registered before any
        /// requestSource call can look up a charset such as windows-1251.
        /// </summary>
        static HTTPOperations _instance = new HTTPOperations();
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public static HTTPOperations Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Returns true when the credential POST answers 302 Found; any other status logs a warning
        /// and returns false. On success htmlDoc ends up holding the page reached through the
        /// refresh URL; on failure it holds the sign-in page. No exceptions are caught here.
        /// </summary>
        static public bool loginToYouTube(string userName, string password, ref string htmlDoc)
        {
            bool isLoggedIn = true;
            // The sign-in page is fetched first so that its hidden GALX and dsh fields can be
            // scraped for the POST.
            htmlDoc = Instance.requestSource("https://accounts.google.com/ServiceLogin?uilel=3&service=youtube&passive=true&continue=http%3A%2F%2Fwww.youtube.com%2Fsignin%3Faction_handle_signin%3Dtrue%26feature%3Dheader%26nomobiletemp%3D1%26hl%3Dru_RU%26next%3D%252F&hl=ru_RU&ltmpl=sso");

            // Singleline lets .*? cross line breaks between the name and value attributes. When a
            // field is missing, Groups[1] is unsuccessful and ToString gives an empty string,
            // which is then posted as is.
            var GALX = System.Text.RegularExpressions.Regex.Match(htmlDoc, "name=\"GALX\".*?value=\"(.+?)\"", RegexOptions.Singleline).Groups[1].ToString();
            var dsh = System.Text.RegularExpressions.Regex.Match(htmlDoc, "name=\"dsh\".*?id=\"dsh\".*?value=\"(.+?)\"", RegexOptions.Singleline).Groups[1].ToString();

            // Placeholders: {0} is the dsh value, written after a literal '-'; {1} is GALX; {2}
            // and {3} are the user name and password. Only the two credentials are escaped before
            // being inserted.
            string formatStr = "continue=http://www.youtube.com/signin?action_handle_signin=true&feature=header&nomobiletemp=1&hl=ru_RU&next=%2F&service=youtube&uilel=3&dsh=-{0}&ltmpl=sso&hl=ru_RU&ltmpl=sso&GALX={1}&pstMsg=1&dnConn=&checkConnection=youtube:163:1&checkedDomains=youtube&timeStmp=&secTok=&Email={2}&Passwd={3}&signIn=Войти&PersistentCookie=yes&rmShown=1";
            string data = string.Format(formatStr, dsh, GALX, Uri.EscapeDataString(userName ?? ""), Uri.EscapeDataString(password ?? ""));
            // The body is encoded as ASCII, and the credentials are already ASCII after
            // Uri.EscapeDataString.
            byte[] post = Encoding.ASCII.GetBytes(data);

            HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest("https://accounts.google.com/ServiceLoginAuth");
            // Redirects are turned off so that the 302 itself comes back and its Location can be
            // read below. With automatic redirects the final status would not be Found.
            request.AllowAutoRedirect = false;
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:2.0) Gecko/20100101 Firefox/4.0";
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength has to be set before GetRequestStream is called; it is the byte count
            // of the encoded form.
            request.ContentLength = post.Length;
            System.IO.Stream ds = request.GetRequestStream();
            ds.Write(post, 0, post.Length);
            ds.Close();

            string location = null;
            using (HttpWebResponse responce = GlobalSettings.HttpGen.Instance().GetResponse(request))
            {
                // Only 302 Found counts as signed in; 200, 303 and every other status go to the
                // else branch.
                if (responce.StatusCode == HttpStatusCode.Found)
                {
                    location = responce.Headers[HttpResponseHeader.Location];
                    // The Location page is read with requestSource, which sends its own default
                    // headers rather than the ones set on the POST.
                    htmlDoc = Instance.requestSource(location);
                    // Takes the target of a meta refresh: the text after "url=" up to the quote
                    // that closes the content attribute. The result is empty when the page has
                    // none.
                    var contentResNeedUrl = System.Text.RegularExpressions.Regex.Match(htmlDoc, "content=\".*?url=(http.+?)\"", RegexOptions.Singleline).Groups[1].ToString();
                    // The URL in the page is HTML-encoded, for example "&amp;" between query
                    // parameters.
                    contentResNeedUrl = WebUtility.HtmlDecode(contentResNeedUrl);
                    htmlDoc = Instance.requestSource(contentResNeedUrl);
                }
                else
                {
                    Logger.Warn("responce.StatusCode: {0}", responce.StatusCode);
                    isLoggedIn = false;
                }
            }
            return isLoggedIn;
        }

        /// <summary>
        /// Loads url, takes the refresh target quoted with &amp;#39; entities, and requests it
        /// without following redirects. Returns true only when that target's host does not contain
        /// "youtube" and the answer is 302 Found. In that case the target is requested once more
        /// and the response is discarded.
        /// </summary>
        private static bool CheckCookieUrl(string url)
        {
            bool success = false;
            HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest(url);
            string htmlDoc = null;
            using (HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request))
            {
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    htmlDoc = streamReader.ReadToEnd();
                }
            }

            // The pattern needs the URL wrapped in &#39; entities. A refresh written with plain
            // quotes does not match, and realURL then stays null.
            var match = Regex.Match(htmlDoc, "<meta.*\"refresh\".*?url=&#39;(.*?)&#39;\"");
            string realURL = null;
            if (match.Success)
            {
                realURL = WebUtility.HtmlDecode(match.Groups[1].ToString());
            }

            request = GlobalSettings.HttpGen.Instance().CreateRequest(realURL);
            request.AllowAutoRedirect = false;
            using (HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request))
            {
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    htmlDoc = streamReader.ReadToEnd();
                    // The result depends only on the host and the status; the body read just above
                    // plays no part in it.
                    if (!(new Uri(realURL)).Host.Contains("youtube") && response.StatusCode == HttpStatusCode.Found)
                    {
                        success = true;
                    }
                }
            }

            if (success)
            {
                request = GlobalSettings.HttpGen.Instance().CreateRequest(realURL);
                using (HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request))
                {
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the whole form with id "gaia_loginform", from its opening tag through the first
        /// &lt;/form&gt;, or an empty string when no such form exists. Singleline lets the lazy .+?
        /// span lines.
        /// </summary>
        private static string FindLoginForm(string loginPage)
        {
            var match = System.Text.RegularExpressions.Regex.Match(loginPage, "(<form\\s*id=\"gaia_loginform\".+?</form>)", RegexOptions.Singleline);
            return match.Groups[1].ToString();
        }
        
        /// <summary>
        /// Returns the body text of a GET to url. When headers is given it fully replaces the
        /// default User-Agent, Accept and encoding headers, so the server compresses only if the
        /// caller asked for it. If authKey is not empty it is sent as the Authorization header.
        /// </summary>
        public string requestSource(string url, System.Net.WebHeaderCollection headers = null, string authKey = null)
        {
            string htmlCode;
            HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest(url);
            if (headers != null)
            {
                Misc.SetHeadersToWebRequest(request, headers);
            } 
            else
            {
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:10.0.2) Gecko/20100101 Firefox/10.0.2 DravotoVideoDownloader";
                request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                // These two encodings are the two Content-Encoding cases decompressed below.
                request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
                request.Headers[HttpRequestHeader.AcceptLanguage] = "ru-ru,ru;q=0.8,en-us;q=0.5,en;q=0.3";
            }
            
            if (!string.IsNullOrEmpty(authKey))
            {
                request.Headers.Add(HttpRequestHeader.Authorization, authKey);
            }

            using (HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request))
            {
                Encoding encoding = Encoding.UTF8;
                // For example, "text/html; charset=windows-1251" selects windows-1251; without a
                // charset the body is read as UTF-8. A name that Encoding.GetEncoding does not
                // know throws an exception out of this method.
                var match = Regex.Match(response.ContentType, "charset=([a-zA-Z0-9-]+)", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    var encodingStr = match.Groups[1].ToString();
                    encoding = Encoding.GetEncoding(encodingStr);
                }

                System.IO.Stream responseStream = response.GetResponseStream();
                // gzip is checked before deflate; when neither appears, the raw stream is read.
                if (response.ContentEncoding.ToLower().Contains("gzip"))
                {
                    responseStream = new GZipStream(responseStream, CompressionMode.Decompress);
                }
                else if (response.ContentEncoding.ToLower().Contains("deflate"))
                {
                    responseStream = new DeflateStream(responseStream, CompressionMode.Decompress);
                }

                // Disposing the reader also closes the decompression wrapper, if there is one, and
                // the response stream under it.
                using (var streamReader = new System.IO.StreamReader(responseStream, encoding))
                {
                    htmlCode = streamReader.ReadToEnd();
                }
            }
            return htmlCode;
        }

        /// <summary>
        /// Sends one request without following redirects. For any listed status it puts the
        /// Location header into outputUrl; otherwise outputUrl gets the literal "not redirected".
        /// Several listed names share a code: Found and Redirect are 302, Moved and
        /// MovedPermanently are 301, Ambiguous and MultipleChoices are 300, SeeOther and
        /// RedirectMethod are 303, TemporaryRedirect and RedirectKeepVerb are 307.
        /// </summary>
        static public void redirect(string inputUrl, ref string outputUrl)
        {
            HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest(inputUrl);
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1) DravotoVideoDownloader";
            request.Accept = "text/html, application/xhtml+xml, image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            request.AllowAutoRedirect = false;
            HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request);
            if (response.StatusCode == HttpStatusCode.Found ||
                response.StatusCode == HttpStatusCode.Ambiguous ||
                response.StatusCode == HttpStatusCode.MultipleChoices ||
                response.StatusCode == HttpStatusCode.Moved ||
                response.StatusCode == HttpStatusCode.MovedPermanently ||
                response.StatusCode == HttpStatusCode.Redirect ||
                response.StatusCode == HttpStatusCode.RedirectKeepVerb ||
                response.StatusCode == HttpStatusCode.RedirectMethod ||
                response.StatusCode == HttpStatusCode.SeeOther ||
                response.StatusCode == HttpStatusCode.UseProxy ||
                response.StatusCode == HttpStatusCode.TemporaryRedirect)
            {
                outputUrl = response.Headers["Location"].ToString();
            }
            else
            {
                outputUrl = "not redirected";
            }
            response.Close();
        }

        /// <summary>
        /// POSTs data as a form, follows redirects, and returns the response body in htmlDoc. When
        /// isKeys is false no body is written and ContentLength is 0.
        /// </summary>
        static public void sendFormRequestWithCookies(string url,
            ref string htmlDoc,
            string referer,
            string data,
            bool isKeys
            )
        {
            HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest(url);
            request.Method = "POST";
            request.AllowAutoRedirect = true;
            request.Referer = referer;
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1) DravotoVideoDownloader";
            request.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            request.ContentType = "application/x-www-form-urlencoded";
            // Two fixed cookies for one hard-coded domain are added on every call. Add is called
            // directly on CookieContainer, so CreateRequest must already have set it.
            request.CookieContainer.Add(new Cookie("age_check", "1", "/", ".youporn.com"));
            request.CookieContainer.Add(new Cookie("screen_width", "1920", "/", ".youporn.com"));

            // Only this branch sends a body, with data encoded as ASCII.
            if (isKeys)
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] postData = encoding.GetBytes(data);
                System.IO.Stream newStream = request.GetRequestStream();
                newStream.Write(postData, 0, postData.Length);
                newStream.Close();
            }
            else
            {
                request.ContentLength = 0;
            }

            HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request);
            // The body is decoded as UTF-8 whatever charset the response names, and it gets none
            // of the gzip or deflate handling that requestSource does.
            System.IO.StreamReader streamReader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8);
            htmlDoc = streamReader.ReadToEnd();
            streamReader.Close();
            response.Close();
        }
    }
}
