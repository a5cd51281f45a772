/*
 * Static helpers for the page scrapers. They cover substring searches between two markers
 * (getHtmlElement, parseVideoKey, isExpressionExist), lookups in XML fetched through
 * HTTPOperations.Instance.requestSource, byte-range reads from a local file or an HTTP range
 * request, and parsers that turn duration and size text into seconds and bytes. Most methods
 * report success with a bool and write results through ref parameters; many of them catch every
 * exception and return false. The shorter getHtmlElement overloads all forward to the six-argument
 * form, passing addPos 0 or discarding finalExprPos.
 */
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;
using System.Globalization;

namespace ValriNo
{
    static public class Misc
    {
        /// <summary>
        /// Copies each header in collection onto request. Headers that HttpWebRequest exposes as
        /// properties are set through those properties; the rest go through Headers. Key matching
        /// is case-sensitive. Content-Length, Date and If-Modified-Since are parsed, Date and
        /// If-Modified-Since with the current culture, and a malformed value throws out of this
        /// method.
        /// </summary>
        public static void SetHeadersToWebRequest(HttpWebRequest request, WebHeaderCollection collection)
        {
            foreach (string key in collection)
            {
                switch (key)
                {
                    case "Accept":
                        request.Accept = collection[key]; break;
                    case "Connection":
                        // keep-alive and close go only through KeepAlive, which is true by
                        // default.
                        if (collection[key].Equals("close", StringComparison.OrdinalIgnoreCase))
                            request.KeepAlive = false;
                        else if (!collection[key].Equals("keep-alive", StringComparison.OrdinalIgnoreCase))
                            request.Connection = collection[key];
                        break;
                    case "Content-Length":
                        request.ContentLength = long.Parse(collection[key]); break;
                    case "Content-Type":
                        request.ContentType = collection[key]; break;
                    case "Date":
                        request.Date = DateTime.Parse(collection[key]); break;
                    case "Expect":
                        request.Expect = collection[key]; break;
                    case "Host":
                        request.Host = collection[key]; break;
                    case "If-Modified-Since":
                        request.IfModifiedSince = DateTime.Parse(collection[key]); break;
                    case "Referer":
                        request.Referer = collection[key]; break;
                    case "Transfer-Encoding":
                        request.TransferEncoding = collection[key]; break;
                    case "User-Agent":
                        request.UserAgent = collection[key]; break;
                    default:
                        // Names not handled by the switch are set through the indexer, which
                        // throws ArgumentException for restricted names that have their own
                        // property instead, such as Range.
                        request.Headers[key] = collection[key];
                        break;
                }
            }
        }

        /// <summary>
        /// Searches from the start of htmlDoc with addPos 0 and also reports where finalExpr
        /// begins.
        /// </summary>
        static public bool getHtmlElement(
                string htmlDoc,
                string startExpr,
                string finalExpr,
                ref string htmlElement,
                ref int finalExprPos
                )
        {
            return getHtmlElement(htmlDoc, startExpr, finalExpr, 0, ref htmlElement, ref finalExprPos);
        }

        /// <summary>
        /// Returns only the element text; the end position is computed and discarded.
        /// </summary>
        static public bool getHtmlElement(
                string htmlDoc, 
                string startExpr, 
                string finalExpr, 
                ref string htmlElement
                )
        {
            int finalExprPos = 0;
            return getHtmlElement(htmlDoc, startExpr, finalExpr, 0, ref htmlElement, ref finalExprPos);
        }

        /// <summary>
        /// Keeps addPos but discards the end position.
        /// </summary>
        static public bool getHtmlElement(
                string htmlDoc,
                string startExpr,
                string finalExpr,
                int addPos,
                ref string htmlElement)
        {
            int finalExprPos = 0;
            return getHtmlElement(htmlDoc, startExpr, finalExpr, addPos, ref htmlElement, ref finalExprPos);
        }

        /// <summary>
        /// Finds the first startExpr and returns in htmlElement the text after it up to the next
        /// finalExpr, extended by addPos characters past the start of finalExpr. finalExprPos gets
        /// the index where finalExpr begins. A null startExpr makes the element start at index 0; a
        /// null finalExpr makes it run to the end. Example: "a=[42];" with "[" and "]" and addPos 0
        /// gives "42" and finalExprPos 5. Any exception, a null htmlDoc included, gives false.
        /// </summary>
        static public bool getHtmlElement(
                string htmlDoc, 
                string startExpr, 
                string finalExpr,
                int addPos,
                ref string htmlElement,
                ref int finalExprPos
                )
        {
            try
            {
                for (int i = 0; i < htmlDoc.Length; ++i)
                {
                    // With no start marker the outer index is not used: the inner scan returns at
                    // the first match, or returns false once finalExpr plus addPos no longer fits
                    // before the end.
                    if (startExpr == null)
                    {
                        for (int j = 0; j < htmlDoc.Length; ++j)
                        {
                            if ((j + finalExpr.Length + addPos) <= htmlDoc.Length)
                            {
                                if (htmlDoc.Substring(j, finalExpr.Length).Equals(finalExpr))
                                {
                                    htmlElement = htmlDoc.Substring(0, j + addPos);
                                    finalExprPos = j;
                                    return true;
                                }
                            }
                            else
                            {
                                htmlElement = null;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Once startExpr no longer fits, no later position can match either, so
                        // the search ends with htmlElement null.
                        if ((i + startExpr.Length) <= htmlDoc.Length)
                        {
                            if (htmlDoc.Substring(i, startExpr.Length).Equals(startExpr))
                            {
                                // With no end marker the element is everything after startExpr,
                                // and finalExprPos is left as it was.
                                if (finalExpr == null)
                                {
                                    htmlElement = htmlDoc.Substring(i + startExpr.Length, htmlDoc.Length - i - startExpr.Length);
                                    return true;
                                }
                                else
                                {
                                    for (int j = i + startExpr.Length; j < htmlDoc.Length; ++j)
                                    {
                                        // addPos is part of the bound, so the extended Substring
                                        // cannot run past the end. A finalExpr closer to the end
                                        // than addPos characters is treated as not found.
                                        if ((j + finalExpr.Length + addPos) <= htmlDoc.Length)
                                        {
                                            if (htmlDoc.Substring(j, finalExpr.Length).Equals(finalExpr))
                                            {
                                                htmlElement = htmlDoc.Substring(i + startExpr.Length, j - i - startExpr.Length + addPos);
                                                finalExprPos = j;
                                                return true;
                                            }
                                        }
                                        else
                                        {
                                            htmlElement = null;
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            htmlElement = null;
                            return false;
                        }
                    }
                }
                // Reached, for example, when htmlDoc is empty.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Treats the last two characters of expression as one expected character followed by a
        /// closing delimiter; everything before them is the start marker. Example: x="5" searches
        /// for x=" and reads up to the next quote, and isExist is true only when that text is
        /// exactly "5". The return value matches isExist, except after an exception, which returns
        /// false and leaves isExist unchanged; an expression shorter than two characters is one
        /// such case.
        /// </summary>
        static public bool isExpressionExist(
            string htmlDocument, 
            string expression,
            ref bool isExist
            )
        {
            if (htmlDocument == null || expression == null)
            {
                isExist = false;
                return false;
            }
            try
            {
                string tmp = null;
                bool isSuccess;
                if (!(isSuccess = Misc.getHtmlElement(htmlDocument, expression.Substring(0, expression.Length - 2), expression.Substring(expression.Length - 1), ref tmp)))
                {
                    isExist = false;
                    return isSuccess;
                }
                // The text between the markers must be exactly that one character; a longer value
                // such as "55" does not count.
                if (!tmp.Equals(expression.Substring(expression.Length - 2, 1)))
                {
                    isExist = false;
                    return false;
                }
                else
                {
                    isExist = true;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the XML at xmlURL, requires exactly one element named tagName, and copies the
        /// values of those of its attributes whose names appear in attributeList. Succeeds only
        /// when every listed name was found. Duplicate names in attributeList can never all be
        /// matched, because each attribute is added once, so they always give false.
        /// </summary>
        static public bool parseXML(
            string xmlURL, 
            string tagName, 
            List<string> attributeList, //список атрибутов, например { "host", "app", "file" }
            ref Hashtable valueTable)
        {
            if (xmlURL == null || tagName == null || attributeList == null || attributeList.Count == 0)
                return false;

            try
            {
                // A new table replaces whatever the caller passed in, even when the method later
                // returns false.
                valueTable = new Hashtable();
                var xmlStr = HTTPOperations.Instance.requestSource(xmlURL);
                StringReader readXml = new StringReader(xmlStr);
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched while it loads.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(readXml);
                XmlNodeList xmlNode = xmlDoc.GetElementsByTagName(tagName);
                if (xmlNode == null || xmlNode.Count == 0)
                    return false;

                // More than one matching element counts as failure; the method does not pick the
                // first one.
                if (xmlNode.Count != 1)
                    return false;
                XmlAttributeCollection names = xmlNode[0].Attributes;
                if (names == null || names.Count == 0)
                    return false;

                for (int i = 0; i < names.Count; ++i)
                {
                    for (int j = 0; j < attributeList.Count; ++j)
                    {
                        if (names[i].Name.Equals(attributeList[j]))
                        {
                            valueTable.Add(attributeList[j], names[i].Value);
                            break;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            if (valueTable == null || valueTable.Count == 0 || attributeList.Count != valueTable.Count)
                return false;
            return true;
        }

        /// <summary>
        /// Stores the inner text of the first occurrence of each tag in nodeArr, keyed by tag name.
        /// Unlike parseXML it keeps an existing valueTable and adds to it. A key already present
        /// makes Add throw, so the call returns false, and entries added before a failure stay in
        /// the table. The final count check succeeds only when valueTable started out null or
        /// empty.
        /// </summary>
        static public bool parseXmlValues(
            string xmlURL, 
            List<string> nodeArr, 
            ref Hashtable valueTable)
        {
            if (xmlURL == null || nodeArr == null || nodeArr.Count == 0)
                return false;

            try
            {
                var xmlStr = HTTPOperations.Instance.requestSource(xmlURL);
                // Leading spaces and tabs are removed because XmlDocument.Load rejects whitespace
                // before an XML declaration. Line breaks are not trimmed.
                xmlStr = xmlStr.TrimStart(new char[] { ' ', '\t' });
                StringReader readXml = new StringReader(xmlStr);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(readXml);

                for (int i = 0; i < nodeArr.Count; ++i)
                {
                    XmlNodeList xmlNode = xmlDoc.GetElementsByTagName(nodeArr[i]);
                    if (xmlNode == null || xmlNode.Count == 0)
                        return false;
                    if (valueTable == null)
                        valueTable = new Hashtable();
                    valueTable.Add(nodeArr[i], xmlNode[0].InnerText);
                }
            }
            catch
            {
                return false;
            }
            if (valueTable == null || valueTable.Count == 0 || nodeArr.Count != valueTable.Count)
                return false;
            return true;
        }

        /// <summary>
        /// nodeArr[i] is read at the occurrence given by nodeNumList[i], counted from 0.
        /// nodeNumList needs at least as many entries as nodeArr; a shorter or null list throws
        /// inside the try and gives false.
        /// </summary>
        static public bool parseXmlValues(
            string xmlURL, 
            List<string> nodeArr,
            List<int> nodeNumList,
            ref Hashtable valueTable)
        {
            if (xmlURL == null || nodeArr == null || nodeArr.Count == 0)
                return false;

            try
            {
                var xmlStr = HTTPOperations.Instance.requestSource(xmlURL);
                StringReader readXml = new StringReader(xmlStr);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(readXml);

                for (int i = 0; i < nodeArr.Count; ++i)
                {
                    XmlNodeList xmlNode = xmlDoc.GetElementsByTagName(nodeArr[i]);
                    // Fails when the tag occurs nodeNumList[i] times or fewer; index 2, for
                    // example, needs at least three occurrences.
                    if (xmlNode == null || xmlNode.Count <= nodeNumList[i])
                        return false;
                    if (valueTable == null)
                        valueTable = new Hashtable();
                    valueTable.Add(nodeArr[i], xmlNode[nodeNumList[i]].InnerText);
                }
            }
            catch
            {
                return false;
            }
            if (valueTable == null || valueTable.Count == 0 || nodeArr.Count != valueTable.Count)
                return false;
            return true;
        }

        /// <summary>
        /// Copies keyLength characters from just after the first startExpr into key. Example:
        /// "v=abc123&amp;x" with "v=" and 3 gives "abc". It also returns true when startExpr is
        /// never found, leaving key as passed. Too few characters after the marker make Substring
        /// throw, which gives false.
        /// </summary>
        public static bool parseVideoKey(
             string videoURL,
             string startExpr,
             int keyLength,
             ref string key
             )
        {
            if (videoURL == null || startExpr == null)
            {
                return false;
            }
            try
            {
                for (int i = 0; i < videoURL.Length; ++i)
                {
                    // The strict '<' skips a marker that ends exactly at the end of the string,
                    // where no key characters could follow.
                    if ((i + startExpr.Length) < videoURL.Length)
                    {
                        if (videoURL.Substring(i, startExpr.Length).Equals(startExpr))
                        {
                            key = videoURL.Substring(i + startExpr.Length, keyLength);
                            break;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the text between the first startExpr and the next finalExpr, or the rest of the
        /// string when finalExpr is null. The strict bounds check means startExpr cannot match
        /// when it sits right at the end.
        /// </summary>
        static public bool parseVideoKey(
            string videoURL,
            string startExpr,
            string finalExpr,
            ref string key
            )
        {
            if (videoURL == null || startExpr == null)
            {
                return false;
            }
            try
            {
                for (int i = 0; i < videoURL.Length; ++i)
                {
                    if ((i + startExpr.Length) < videoURL.Length)
                    {
                        if (videoURL.Substring(i, startExpr.Length).Equals(startExpr))
                        {
                            // If no finalExpr follows this startExpr, the outer loop goes on to
                            // later occurrences of startExpr. The search ends with key null and
                            // false once startExpr no longer fits.
                            if (finalExpr != null)
                            {
                                for (int j = i + startExpr.Length; j < videoURL.Length; ++j)
                                {
                                    // Example: "v=ab&" with "v=" and "&" matches "&" at index 4,
                                    // giving key "ab".
                                    if ((j + finalExpr.Length) <= videoURL.Length)
                                    {
                                        if (videoURL.Substring(j, finalExpr.Length).Equals(finalExpr))
                                        {
                                            key = videoURL.Substring(i + startExpr.Length, j - i - startExpr.Length);
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        key = null;
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                key = videoURL.Substring(i + startExpr.Length);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        key = null;
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            // Reached, for example, when videoURL is empty.
            return false;
        }

        /// <summary>
        /// Reads the bytes from startPos up to finalPos, not including finalPos. finalPos may be
        /// at most the file length.
        /// </summary>
        static public bool getByteSequenceFromFile(
            string filePath,
            int startPos,
            int finalPos,
            ref byte[] byteSeq
            )
        {
            if (filePath == null || filePath.Length <= 0)
            {
                return false;
            }
            if (startPos >= finalPos)
            {
                return false;
            }
            try
            {
                // Earlier failures leave the caller's array untouched; from here on, a false
                // result leaves byteSeq null.
                byteSeq = null;
                // FileShare.Read lets other readers keep the file open while it is read here.
                FileStream fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                long fileLength = fStream.Length;
                if ((startPos >= fileLength) || (finalPos > fileLength))
                {
                    fStream.Close();
                    return false;
                }
                fStream.Seek(startPos, SeekOrigin.Begin);
                byteSeq = new byte[finalPos - startPos];
                fStream.Read(byteSeq, 0, finalPos - startPos);
                fStream.Close();
                if (byteSeq == null || byteSeq.Length <= 0)
                {
                    return false;
                }
            }
            catch
            {
                byteSeq = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a Range request for startPos to finalPos and reads at most finalPos - startPos
        /// bytes; ReadBytes returns fewer if the stream ends first. Unlike the file version, errors
        /// from creating or sending the request are not caught and reach the caller.
        /// </summary>
        static public bool getByteSequenceFromHttp(
            string fileUrl,
            int startPos,
            int finalPos,
            ref byte[] byteSeq
            )
        {
            if (startPos >= finalPos)
            {
                return false;
            }
            byteSeq = null;
            HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest(fileUrl);
            request.AddRange(startPos, finalPos);
            request.Credentials = CredentialCache.DefaultCredentials;
            // Timeout is in milliseconds: 99999000 ms is about 27.8 hours.
            request.Timeout = 99999000;
            HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request);
            try
            {
                Stream responseStream = response.GetResponseStream();
                BinaryReader br = new BinaryReader(responseStream);
                byteSeq = br.ReadBytes(finalPos - startPos);
                br.Close();
            }
            finally
            {
                response.Close();
            }
            if (byteSeq == null || byteSeq.Length <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the length from the Content-Length of a full GET response and closes the response
        /// without reading the body. A missing header gives -1, which, like 0, is reported as false
        /// with length 0.
        /// </summary>
        static public bool getFileLengthFromHttp(
            string fileUrl,
            ref long length)
        {
            if (fileUrl == null || fileUrl.Length <= 0)
            {
                return false;
            }
            try
            {
                length = 0;
                HttpWebRequest request = GlobalSettings.HttpGen.Instance().CreateRequest(fileUrl);
                request.Credentials = CredentialCache.DefaultCredentials;
                // Uses the same long timeout as the range read.
                request.Timeout = 99999000;
                HttpWebResponse response = GlobalSettings.HttpGen.Instance().GetResponse(request);
                length = response.ContentLength;
                response.Close();
                if (length <= 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                length = 0;
                return false;
            }
        }

        /// <summary>
        /// Uses the first h:m:s group; failing that, the first m:s group with "00:" in front;
        /// failing that, the whole string as a plain number of seconds. Examples: "Duration
        /// 1:02:03" gives 3723, "4:05" becomes "00:4:05" and gives 245, and "90" gives 90. Text
        /// that fits none of these, or time parts out of range such as 75 minutes, gives 0.
        /// </summary>
        public static long TotalSeconds(string durString)
        {
            long seconds = 0;

            var match = Regex.Match(durString, @"(\d+:\d+:\d+)");
            if (!match.Success)
            {
                match = Regex.Match(durString, @"(\d+:\d+)");
                if (match.Success)
                {
                    durString = "00:" + match.Groups[1];
                }
                else
                {
                    if (!long.TryParse(durString, out seconds))
                        seconds = 0;
                }
            }
            else
            {
                durString = match.Groups[1].ToString();
            }

            // A nonzero value already parsed as plain seconds skips the TimeSpan step.
            if (seconds == 0)
            {
                TimeSpan time;
                if (TimeSpan.TryParse(durString, out time))
                {
                    seconds = (long)time.TotalSeconds;
                }
                else
                {
                    seconds = 0;
                }
            }
            return seconds;
        }

        /// <summary>
        /// Turns "M min S sec" or "S sec" into a number of seconds written back into dur as text.
        /// Example: in "2 min 30 sec", " min" is found at 1, giving 2 minutes, and 30 is taken from
        /// between "min " and " sec", so dur becomes "150". For "45 sec", dur becomes "45" without
        /// a numeric check. A total of zero returns false and leaves dur unchanged.
        /// </summary>
        static public bool parseSec(ref string dur)
        {
            long seconds = 0;
            if (dur.Contains("min"))
            {
                for (int i = 0; i < dur.Length; ++i)
                {
                    if ((i + 4) <= dur.Length)
                    {
                        if (dur.Substring(i, 4).Equals(" min"))
                        {
                            long minutes;
                            // The minutes must be exactly the text before " min"; anything else
                            // makes the method return false.
                            if (!long.TryParse(dur.Substring(0, i), out minutes))
                                return false;
                            seconds += minutes * 60;

                            for (int j = i + " min".Length; j < dur.Length; ++j)
                            {
                                if ((j + 4) <= dur.Length)
                                {
                                    if (dur.Substring(j, 4).Equals(" sec"))
                                    {
                                        // The seconds start one character after " min", skipping
                                        // the separating space. Non-digit text makes Convert
                                        // throw, and nothing here catches it.
                                        seconds += Convert.ToInt64(dur.Substring(i + " min".Length + 1, j - (i + " min".Length + 1)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                string[] split = dur.Split(new Char[] { ' ' });
                if (split.Length == 2 &&
                    split[1].Equals("sec"))
                {
                    dur = split[0];
                    return true;
                }
            }

            if (seconds == 0)
            {
                return false;
            }
            dur = Convert.ToString(seconds);
            return true;
        }

        /// <summary>
        /// Reads a size such as "1,5 Mb" as 1.5 × 1048576 = 1572864 bytes. A decimal comma is
        /// turned into a point. Units are case-sensitive; anything else is taken as bytes.
        /// </summary>
        public static double TotalBytes(string size)
        {
            double totalBytes = 0;
            var match = Regex.Match(size, @"(\d+,{0,1}\d*)");
            if (match.Success)
            {
                var ttl = match.Groups[1].ToString().Replace(",", ".");
                totalBytes = double.Parse(ttl, CultureInfo.InvariantCulture);
            }

            // "Mb" is tested first, so a string containing both units is scaled as megabytes. A
            // size with no digits stays 0 whatever the unit.
            if (size.Contains("Mb"))
            {
                totalBytes *= 1024 * 1024;
            }
            else if (size.Contains("Kb"))
            {
                totalBytes *= 1024;
            }
            return totalBytes;
        }

        /// <summary>
        /// Encodes text with fromEncoding, converts those bytes to toEncoding, then decodes the
        /// converted bytes with fromEncoding again. The returned string is therefore toEncoding's
        /// bytes read as fromEncoding characters.
        /// </summary>
        static public string ReEncode(Encoding fromEncoding, Encoding toEncoding, string text)
        {
            //Data for converion
            byte[] bytes = fromEncoding.GetBytes(text);

            return fromEncoding.GetString(Encoding.Convert(fromEncoding, toEncoding, bytes));
        }

        /// <summary>
        /// Writes each byte as an uppercase %XX escape; for example, bytes 0xC0 and 0x20 give
        /// "%C0%20". An empty array returns null, not an empty string.
        /// </summary>
        static public string EscapeByteArray(byte[] password1251)
        {
            string password1251Escaped = null;
            for (int i = 0; i < password1251.Length; ++i)
            {
                password1251Escaped += Uri.HexEscape((char)password1251[i]);
            }

            return password1251Escaped;
        }
    }
}
