/*
 * Declares one operation that takes a URL, optional headers and key, and returns a string.
 */
using System.Net;

namespace ValriNo
{
    public interface IHttpOperations
    {
        /// <summary>
        /// Callers may omit headers and authKey, which then arrive as null.
        /// </summary>
        string requestSource(
            string url,
            WebHeaderCollection headers = null,
            string authKey = null
        );
    }
}
