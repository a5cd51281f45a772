/*
 * Resolves a media page address into video information on a background worker and reports the
 * outcome as a numeric error code, where zero means success. Open starts the worker, which resets
 * state, clears shared cookies, picks a site handler from the host name and checks connectivity.
 * It then either parses the page through the handler or, for a follower handler, runs one child
 * parser per collected link and merges their results. A redirect result re-enters the open step on
 * the same thread with the new address, and a failed or empty parse can fall back once to a
 * capture handler when sniffing is enabled. Callers poll isCompleted and then read Error,
 * ErrorMessage, MediaInfo and CurrentSite.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using AlvaLin;
using ValriNo.SupportedSite;
using GlobalSettings;
using NLog;

namespace ValriNo
{
    /// <summary>
    /// Open must precede Cancel and Close, since both use the worker that Open creates; results are
    /// only meaningful once isCompleted is true, because the worker writes every result field.
    /// </summary>
    public class HtmlParser : IParser
    {
        /// <summary>
        /// Zero means success; any other value is an HtmlParsingErrorCode value or a code produced
        /// by ConnectionError, and later steps run only while it stays zero.
        /// </summary>
        private uint m_error = 0;
        public uint Error
        {
            get
            {
                return m_error;
            }
        }

        /// <summary>
        /// Holds the message and stack trace of the last logged failure; DoOpen does not clear it,
        /// so after a successful run it can still hold an earlier message.
        /// </summary>
        private string _errorMessage;
        public string ErrorMessage { get { return _errorMessage; } }

        /// <summary>
        /// Set false by Open and true only by the worker's completion handler, which runs after
        /// DoOpen and every redirect and sniffer retry, since all of those run synchronously inside
        /// it.
        /// </summary>
        private bool m_isCompleted = false;
        public bool isCompleted
        {
            get
            {
                return m_isCompleted;
            }
        }

        /// <summary>
        /// Filled by the handler's Parse or by merging child parser results; DoOpen does not reset
        /// it, so it can keep a value from a previous run.
        /// </summary>
        private AbstractInfo m_info = null;
        public AbstractInfo MediaInfo
        {
            get
            {
                return m_info;
            }
        }

        /// <summary>
        /// The address given to the constructor; the sniffer fallback reparses this value rather
        /// than the normalized or redirected address.
        /// </summary>
        private readonly string m_url;

        private AbstractSite m_site = null;
        public SiteID CurrentSite
        {
            get
            {
                return m_site == null ? SiteID.Empty : m_site.SiteID;
            }
        }

        /// <summary>
        /// Remembers the first page's site and addresses when a handler reports a redirect, so the
        /// final info can be labelled with them after the target address is parsed.
        /// </summary>
        internal class RedirectInfo
        {
            public SiteID m_siteID;
            public string m_originalUrl;
            public string m_redirectUrl;
        }
        RedirectInfo m_redirectInfo = null;

        /// <summary>
        /// Guards the capture fallback: once a capture handler has parsed, ProcessSite's finally
        /// block does not start ProcessSniffer again, which would otherwise recurse without end.
        /// </summary>
        private bool alreadyTryCapture = false;

        /// <summary>
        /// Readonly and set only by the two-argument constructor; the one-argument constructor,
        /// used for child parsers, leaves it false.
        /// </summary>
        private readonly bool SnifferEnabled;

        private BackgroundWorker m_worker;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Leaves SnifferEnabled false, so a parser built this way never falls back to capture and
        /// TryFind uses the follower probe for unmatched hosts.
        /// </summary>
        public HtmlParser(string url)
        {
            m_url = url;
        }

        public HtmlParser(string url, bool snifferEnabled)
        {
            m_url = url;
            SnifferEnabled = snifferEnabled;
        }

        /// <summary>
        /// Each call creates a new worker and resets the completion and capture flags before
        /// starting; the worker receives m_url as its argument.
        /// </summary>
        public void Open()
        {
            m_worker = new BackgroundWorker();
            m_worker.DoWork += new DoWorkEventHandler(m_worker_DoOpen);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_worker_OpenCompleted);
            m_worker.WorkerSupportsCancellation = true;
            m_isCompleted = false;
            alreadyTryCapture = false;

            m_worker.RunWorkerAsync(m_url);
        }

        /// <summary>
        /// Disposes the worker created by Open; Open must be called again before Cancel or another
        /// Close, since both use the worker field.
        /// </summary>
        public void Close()
        {
            m_worker.Dispose();
            m_worker = null;
        }

        public void Cancel()
        {
            m_worker.CancelAsync();
        }

        private void m_worker_OpenCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_isCompleted = true;
        }

        /// <summary>
        /// Runs on the worker thread and is also re-entered directly by ProcessSite for redirects.
        /// Any exception from handler lookup or the reachability check is caught, logged and turned
        /// into an error code, so parsing is attempted only while m_error is still zero.
        /// </summary>
        private void m_worker_DoOpen(object sender, DoWorkEventArgs e)
        {
            // Reinitialize
            m_site = null;
            m_error = 0;

            // Clear the Cookie Collection
            HttpGen.Instance().ClearCookie();

            string url = e.Argument as string;
            try
            {
                // Catch clauses run most specific first; the final Exception clause maps anything
                // else, such as a malformed address that new Uri rejects, to UnknownError.
                HtmlParserHelper.TryFind(ref url, out m_site, SnifferEnabled);
                HtmlParserHelper.IsAlive(url);
            }
            catch (UnsupportedSiteException ex)
            {
                _errorMessage = "Exeption in DoOpen: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.UnsupportedSite;
            }
            catch (SocketException ex)
            {
                _errorMessage = "Exeption in DoOpen: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                // ConnectionError turns the socket failure, such as the one IsAlive raises for an
                // unreachable host, into the stored code.
                m_error = ConnectionError.FromSocketException(ex);
            }
            catch (InternetNotConnectedException ex)
            {
                _errorMessage = "Exeption in DoOpen: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.ConnectionErrorUnderlin;
            }
            catch (ProxyErrorException ex)
            {
                _errorMessage = "Exeption in DoOpen: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.ProxyError;
            }
            catch (Exception ex)
            {
                _errorMessage = "Exeption in DoOpen: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.UnknownError;
            }

            if (m_error == 0)
            {
                // A follower handler carries links collected in TryFind, so this path skips login
                // and Parse and delegates to child parsers instead.
                if (m_site is IFollower)
                {
                    ProcessFollowSite();
                }
                else
                {
                    ProcessSite(url);
                }
            }
        }

        /// <summary>
        /// Relies on TryFind returning a follower only when its link list is non-empty. The
        /// resulting info then takes the follower's title and site ID, replacing whatever the child
        /// parsers set.
        /// </summary>
        private void ProcessFollowSite()
        {
            IFollower site = m_site as IFollower;

            FillVideoInfo(site.Links, ref m_info);
            // A single followed link whose child parse failed gives no info.
            if (m_info == null)
            {
                _errorMessage = "ProcessFollowSite: the followed link failed";
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.UnknownParsingError;
                return;
            }
            m_info.m_title = site.Title;
            m_info.m_siteID = m_site.SiteID;
        }

        /// <summary>
        /// With exactly one link the child's info is used as is, whatever its type; with two or
        /// more, a new list is built from every link. For example, links A and B, where A yields
        /// one video and B a list of three, give a list of four entries.
        /// </summary>
        private void FillVideoInfo(List<string> links, ref AbstractInfo info)
        {
            // case 1 : singleVideo
            if (links.Count == 1)
            {
                info = GetInfoOfVideoFromYoutubeFollowSite(links[0]);
                return;
            }

            // case 2 : list video
            info = new ListVideoInfo();
            AddVideoInfoFromLinks(info as ListVideoInfo, links);
        }

        /// <summary>
        /// A child that failed returns null, which matches neither type test and is skipped, so one
        /// bad link does not fail the whole list; nested lists are flattened into single entries.
        /// </summary>
        private void AddVideoInfoFromLinks(ListVideoInfo listVideoInfo, IEnumerable<string> links)
        {
            AbstractInfo info;

            foreach (var link in links)
            {
                info = GetInfoOfVideoFromYoutubeFollowSite(link);

                if (info is SingleVideoInfo)
                {
                    listVideoInfo.m_videoInfo.Add(info as SingleVideoInfo);
                    continue;
                }

                if (info is ListVideoInfo)
                {
                    foreach (var single in (info as ListVideoInfo).m_videoInfo)
                    {
                        listVideoInfo.m_videoInfo.Add(single);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a full child parser with sniffing disabled and blocks the current thread, polling
        /// every 100 ms until its worker completes. A nonzero child error returns null, and the
        /// child's message is not carried over.
        /// </summary>
        private AbstractInfo GetInfoOfVideoFromYoutubeFollowSite(string url)
        {
            HtmlParser parser = new HtmlParser(url);
            parser.Open();
            while (parser.isCompleted == false)
                Thread.Sleep(100);
            if (parser.m_error != 0)
                return null;
            return parser.m_info;
        }

        /// <summary>
        /// Runs login, Parse and redirect handling for the selected handler. The finally block runs
        /// after every exit, including the early return on login failure, and decides whether to
        /// retry through the capture handler or to apply stored redirect details.
        /// </summary>
        private void ProcessSite(string url)
        {
            try
            {
                // Check Login Info
                CheckLogin(m_site, url);
                if (m_error != 0)
                    return;

                // Parse returns the error code directly and fills m_info; RedirectURL is one such
                // code, so it is handled below rather than treated as a failure.
                m_error = m_site.Parse(url, out m_info);
                // Marks capture as tried even when this handler came from TryFind, so a failure
                // here does not start a second capture attempt.
                if (m_site is CaptureLibSite)
                {
                    alreadyTryCapture = true;
                }

                // Redirect URL
                if (m_error == (uint)HtmlParsingErrorCode.RedirectURL)
                {
                    m_redirectInfo = new RedirectInfo();
                    m_redirectInfo.m_originalUrl = m_info.m_url;
                    m_redirectInfo.m_siteID = m_site.SiteID;
                    m_redirectInfo.m_redirectUrl = m_info.m_redirectUrl;

                    // Parses the redirect target synchronously on this thread: DoOpen clears the
                    // site, error and cookies, finds a handler for the new address and parses it,
                    // so m_error and m_info end up describing the target.
                    this.m_worker_DoOpen(this, new DoWorkEventArgs(m_info.m_redirectUrl));
                }
            }
            catch (ParserException ex)
            {
                _errorMessage = "Exeption in ProcessSite: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.ExpectedStringNotFound;
            }
            catch (WebException ex)
            {
                _errorMessage = "Exeption in ProcessSite: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = ConnectionError.FromWebException(ex);
            }
            catch (SocketException ex)
            {
                _errorMessage = "Exeption in ProcessSite: " + ex.Message + " " + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = ConnectionError.FromSocketException(ex);
            }
            catch (Exception ex)
            {
                _errorMessage = "Exeption in ProcessSite: " + ex.Message + ex.StackTrace;
                Logger.Warn(_errorMessage);
                m_error = (uint)HtmlParsingErrorCode.UnknownParsingError;
            }
            finally
            {
                // Capture is tried when parsing failed, or when it succeeded with a single video
                // that has no links.
                bool isNeedProcessSniffer = false;

                if (m_error != 0)
                {
                    isNeedProcessSniffer = true;
                }
                else if (m_error == 0)
                {
                    if (m_info is SingleVideoInfo &&
                        (m_info as SingleVideoInfo).VideoLink.Count == 0)
                    {
                        isNeedProcessSniffer = true;
                    }
                    else if (m_redirectInfo != null)
                    {
                        // Once the redirected parse succeeds, the first page's site ID and address
                        // are written back onto the result, with the target kept as m_redirectUrl;
                        // clearing m_redirectInfo stops the outer frames of the redirect from
                        // applying it again.
                        m_info.m_siteID = m_redirectInfo.m_siteID;
                        m_info.m_url = m_redirectInfo.m_originalUrl;
                        m_info.m_redirectUrl = m_redirectInfo.m_redirectUrl;
                        m_redirectInfo = null;
                    }
                }

                if (isNeedProcessSniffer)
                {
                    // The fallback needs sniffing enabled and no capture attempt yet; otherwise
                    // the error or empty result stays as it is.
                    if (SnifferEnabled && !alreadyTryCapture)
                    {
                        ProcessSniffer();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the handler with a capture handler, clears the error and reparses the
        /// constructor's address. alreadyTryCapture is set before the call so the nested
        /// ProcessSite's finally block cannot start another fallback.
        /// </summary>
        private void ProcessSniffer()
        {
            if (SnifferEnabled == true)
            {
                m_site = new CaptureLibSite();
                m_error = 0;

                alreadyTryCapture = true;
                ProcessSite(m_url);
            }
        }

        /// <summary>
        /// Reports failure only through m_error, which ProcessSite checks right after the call.
        /// Stored credentials lead to a login attempt; without them, only a handler marked
        /// MandatoryLogin stops with LoginAuthNeeded, and other handlers go on without logging in.
        /// </summary>
        private void CheckLogin(AbstractSite site, string url)
        {
            if (site.LoginInfoExists())
            {
                if (!site.Login(url))
                {
                    // Login failed
                    _errorMessage = "CheckLogin failed";
                    Logger.Warn(_errorMessage);
                    m_error = (uint)HtmlParsingErrorCode.LoginFailed;
                    return;
                }
            }
            else
            {
                // Login information not exists
                if (site.MandatoryLogin == true)
                {
                    _errorMessage = "CheckLogin auth needed";
                    Logger.Warn(_errorMessage);
                    m_error = (uint)HtmlParsingErrorCode.LoginAuthNeeded;
                }
            }
        }
    }

    /// <summary>
    /// Thrown by TryFind when no handler matches and the follower probe finds no links; DoOpen maps
    /// it to UnsupportedSite.
    /// </summary>
    class UnsupportedSiteException : Exception
    {
        public UnsupportedSiteException()
        {
        }
    }

    /// <summary>
    /// Thrown by CheckInternet when name resolution fails; DoOpen maps it to
    /// ConnectionErrorUnderlin.
    /// </summary>
    class InternetNotConnectedException : Exception
    {
        public InternetNotConnectedException()
        {
        }
    }

    /// <summary>
    /// Thrown by CheckInternet when a configured proxy cannot complete a request; DoOpen maps it to
    /// ProxyError.
    /// </summary>
    class ProxyErrorException : Exception
    {
        public ProxyErrorException()
        {
        }
    }

    public static class HtmlParserHelper
    {
        public static void TryFind(ref string url, out AbstractSite site, bool snifferEnabled)
        {
            site = null;
            Uri uri;

            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                url = "http://" + url;
                uri = new Uri(url);
            }

            if (uri.Host.Contains("myvideo"))
            {
                site = new MyVideo();
            }
            else if (uri.Host.Contains("xvideos"))
            {
                site = new xVideos();
            }
            else if (uri.Host.Contains("tube8"))
            {
                site = new Tube8();
            }
            else if (uri.Host.Contains("youjizz"))
            {
                site = new YouJizz();
            }
            else if (uri.Host.Contains("jizzhut"))
            {
                site = new JizzHut();
            }
            else if (uri.Host.Contains("redtube"))
            {
                site = new RedTube();
            }
            else if (uri.Host.Contains("xnxx"))
            {
                site = new XNXX();
            }
            else if (uri.Host.Contains("xhamster"))
            {
                site = new xHamster();
            }
            else if (uri.Host.Contains("photobucket"))
            {
                site = new Photobucket();
            }
            else if (uri.Host.Contains("break"))
            {
                site = new Break();
            }
            else if (uri.Host.Contains("dailymotion"))
            {
                site = new Dailymotion();
            }
            else if (uri.Host.Contains("liveleak"))
            {
                site = new LiveLeak();
            }
            else if (uri.Host.Contains("metacafe"))
            {
                site = new Metacafe();
            }
            else if (uri.Host.Contains("www.youtube.com") || uri.Host.Contains("youtu.be") || uri.AbsoluteUri.Contains("ytsearch"))
            {
                site = new YouTube();
            }
            else if (uri.Host.Contains("veoh"))
            {
                site = new Veoh();
            }
            else if (uri.Host.Contains("pornotube"))
            {
                site = new PornoTube();
            }
            else if (uri.Host.Contains("facebook"))
            {
                site = new Facebook();
            }
            else if (uri.Host.Contains("stupidvideos"))
            {
                site = new StupidVideos();
            }
            else if (uri.Host.Contains("mtvmusic"))
            {
                site = new MtvNetworkService();
            }
            else if (uri.Host.Contains("mtv"))
            {
                site = new MtvNetworkService();
            }
            else if (uri.Host.Contains("nicovideo"))
            {
                site = new NicoVideo();
            }
            else if (uri.Host.Contains("youporn"))
            {
                site = new YouPorn();
            }
            else if (uri.Host.Contains("video.google"))
            {
                site = new GoogleVideo();
            }
            else if (uri.Host.Contains("hulu"))
            {
                site = new Hulu();
            }
            else if (uri.Host.Contains("rtl-now"))
            {
                site = new RtlNow();
            }
            else if (uri.Host.Contains("video.google"))
            {
                site = new GoogleVideo();
            }
            else if (uri.Host.Contains("vevo"))
            {
                site = new Vevo();
            }
            else if (uri.Host.Contains("tubeplus"))
            {
                site = new TunePlus();
            }
            else if (uri.Host.Contains("comedycentral")
                || uri.Host.Contains("thedailyshow")
                || uri.Host.Contains("southparkstudios")
                || uri.Host.Contains("colbertnation")
                || uri.Host.Contains("atom")
                || uri.Host.Contains("jokes")
                || uri.Host.Contains("ultimatefighter")
                || uri.Host.Contains("tvland")
                || uri.Host.Contains("vh1"))
            {
                site = new MtvNetworkService();
            }
            else if (uri.Host.Contains("vkontakte") || uri.Host.Contains("vk"))
            {
                site = new VKontakte();
            }
            else if (uri.Host.Contains("rutube"))
            {
                site = new Rutube();
            }
            else if (uri.Host.Contains("video.mail.ru"))
            {
                site = new VideoMail();
            }
            else if (uri.Host.Contains("video.yandex.ru"))
            {
                site = new VideoYandex();
            }
            else if (uri.Host.Contains("movieclips"))
            {
                site = new MovieClips();
            }
            else if (uri.Host.Contains("howcast"))
            {
                site = new Howcast();
            }
            else if (uri.Host.Contains("myspace"))
            {
                site = new MySpace();
            }
            else if (uri.Host.Contains("vimeo"))
            {
                site = new Vimeo();
            }
            else if (uri.Host.Contains("ted.com"))
            {
                site = new Ted();
            }
            else if (uri.Host.Contains("say-move.org"))
            {
                site = new Saymove();
            }
            else if (uri.Host.Contains("video.fc2.com"))
            {
                site = new VideoFc2();
            }
            else if (uri.Host.Contains("himado.in"))
            {
                site = new HimadoIn();
            }
            else if (uri.Host.Contains("pandora.tv"))
            {
                site = new Pandora();
            }
            else if (uri.Host.Contains("pideo.net"))
            {
                site = new Pideo();
            }
            else if (uri.Host.Contains("56.com"))
            {
                site = new _56com();
            }
            else if (uri.Host.Contains("youku"))
            {
                site = new YoukuNet();
            }
            else if (snifferEnabled == false)
            {
                YouTubeFollower youtube = new YouTubeFollower();
                youtube.Taste(url);

                if (youtube.Links.Count != 0)
                {
                    site = youtube;
                    return;
                }

                throw new UnsupportedSiteException();
            }
            else
            {
                site = new CaptureLibSite();
            }
        }

        internal static void IsAlive(string url)
        {
            // General connectivity is checked first, so a missing connection or a proxy problem is
            // reported with its own code rather than as a socket error for the target.
            CheckInternet();
            Uri uri = new Uri(url);
            // Only opens and closes a TCP connection to the target host and port to see whether
            // it is reachable. A refused or unresolved host throws a SocketException, which DoOpen
            // maps through ConnectionError.
            new TcpClient(uri.Host, uri.Port).Close();
        }

        /// <summary>
        /// Name resolution of a fixed public host is taken as proof of any connection at all; every
        /// failure, whatever its type, becomes InternetNotConnectedException.
        /// </summary>
        private static void CheckInternet()
        {
            try
            {
                Dns.GetHostEntry("www.google.com");
            }
            catch
            {
                throw new InternetNotConnectedException();
            }
            try
            {
                // The proxy is tested only when one is configured, with a request through the
                // shared HttpGen that has a 10000 ms timeout; any exception from creating or
                // sending it becomes ProxyErrorException.
                if (!string.IsNullOrEmpty(HttpGen.Instance().GlobalInfo.m_proxy))
                {
                    var req = HttpGen.Instance().CreateRequest("https://www.google.com");
                    req.Timeout = 10000;

                    HttpGen.Instance().GetResponse(req);
                }
            }
            catch
            {
                throw new ProxyErrorException();
            }
        }

    }
}
