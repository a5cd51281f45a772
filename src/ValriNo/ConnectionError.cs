/*
 * Maps network failures to HtmlParsingErrorCode values given as uint, the type of IParser.Error.
 */
using System.Net;
using System.Net.Sockets;

namespace ValriNo
{
    /// <summary>
    /// Turns a failed connection into an HtmlParsingErrorCode.
    /// </summary>
    public static class ConnectionError
    {
        /// <summary>
        /// The exception is not inspected, so every socket failure counts as a connection error.
        /// </summary>
        public static uint FromSocketException(SocketException ex)
        {
            return (uint)HtmlParsingErrorCode.ConnectionErrorUnderlin;
        }

        public static uint FromWebException(WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            // A proxy name that can't be resolved, a request the proxy refuses, or a 407 answer
            // counts as ProxyError. Any other failure, including a 404 or an answer-less failure
            // where Response is null, is a connection error.
            if (ex.Status == WebExceptionStatus.ProxyNameResolutionFailure ||
                ex.Status == WebExceptionStatus.RequestProhibitedByProxy ||
                (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
            {
                return (uint)HtmlParsingErrorCode.ProxyError;
            }
            return (uint)HtmlParsingErrorCode.ConnectionErrorUnderlin;
        }
    }
}
