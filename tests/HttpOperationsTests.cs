/*
 * Checks HTTPOperations and Misc on LoopbackServer pages. It covers the headers sent, unpacking of
 * gzip and deflate bodies, use of the Content-Type charset, reading a 3xx target, form posts with
 * site cookies, XML lookups, and byte ranges read from a file or by HTTP Range requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using ValriNo;
using Xunit;

namespace Tests
{
    public class HttpOperationsTests
    {
        private const string Url = "http://www.example.org/";

        /// <summary>
        /// Writes the UTF-8 text through the stream that packer wraps around a MemoryStream.
        /// Disposing the wrapper first flushes the compressed end; ToArray still works on the
        /// closed MemoryStream.
        /// </summary>
        private static byte[] Pack(string text, Func<Stream, Stream> packer)
        {
            MemoryStream packed = new MemoryStream();
            using (Stream stream = packer(packed))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
            return packed.ToArray();
        }

        /// <summary>
        /// Registers a page that answers with the given Content-Encoding header, content type and
        /// ready-packed body.
        /// </summary>
        private static void Answer(string path, string contentEncoding, string contentType, byte[] body)
        {
            LoopbackServer.Page(Url + path, c =>
            {
                c.Response.AddHeader("Content-Encoding", contentEncoding);
                LoopbackServer.Send(c, contentType, body);
            });
        }

        [Fact]
        public void RequestSource_SendsBrowserHeadersOrTheGivenOnes()
        {
            NameValueCollection seen = null;
            LoopbackServer.Page(Url + "headers", c =>
            {
                seen = c.Request.Headers;
                LoopbackServer.Send(c, "text/plain", Encoding.UTF8.GetBytes("ok"));
            });

            // Without given headers, the request is expected to send a Firefox User-Agent and
            // Accept-Encoding gzip, deflate, and no Authorization.
            Assert.Equal("ok", HTTPOperations.Instance.requestSource(Url + "headers"));
            Assert.Contains("Firefox", seen["User-Agent"]);
            Assert.Equal("gzip, deflate", seen["Accept-Encoding"]);
            Assert.Null(seen["Authorization"]);

            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add("Accept", "text/xml");
            headers.Add("User-Agent", "Tester");
            headers.Add("Referer", "http://www.example.org/from");
            headers.Add("X-Token", "7");
            // When a header collection is given, its values replace the defaults and
            // Accept-Encoding is not sent at all. The third argument becomes the Authorization
            // header.
            HTTPOperations.Instance.requestSource(Url + "headers", headers, "Key abc");
            Assert.Equal("text/xml", seen["Accept"]);
            Assert.Equal("Tester", seen["User-Agent"]);
            Assert.Equal("http://www.example.org/from", seen["Referer"]);
            Assert.Equal("7", seen["X-Token"]);
            Assert.Null(seen["Accept-Encoding"]);
            Assert.Equal("Key abc", seen["Authorization"]);
        }

        [Fact]
        public void RequestSource_UnpacksTheBodyAndReadsItsCharset()
        {
            Answer("gzip", "gzip", "text/html", Pack("zipped", s => new GZipStream(s, CompressionMode.Compress)));
            Answer("deflate", "deflate", "text/html", Pack("deflated", s => new DeflateStream(s, CompressionMode.Compress)));
            // These bytes can only come out as the string asserted below if the charset named in
            // Content-Type is used to read them.
            Answer("cp1251", "identity", "text/html; charset=windows-1251", new byte[] { 0xCF, 0xF0, 0xE8, 0xE2, 0xE5, 0xF2 });

            Assert.Equal("zipped", HTTPOperations.Instance.requestSource(Url + "gzip"));
            Assert.Equal("deflated", HTTPOperations.Instance.requestSource(Url + "deflate"));
            Assert.Equal("Привет", HTTPOperations.Instance.requestSource(Url + "cp1251"));
        }

        [Fact]
        public void Redirect_GivesTheLocationOfA3xx()
        {
            LoopbackServer.Page(Url + "moved", c =>
            {
                c.Response.StatusCode = 301;
                c.Response.RedirectLocation = "http://www.example.org/new";
                c.Response.Close();
            });
            LoopbackServer.Html(Url + "here", "page");
            string target = null;

            // redirect writes the location of a 3xx answer into target. For a plain page it writes
            // the marker "not redirected", which AbstractSite.Parse compares against.
            HTTPOperations.redirect(Url + "moved", ref target);
            Assert.Equal("http://www.example.org/new", target);
            HTTPOperations.redirect(Url + "here", ref target);
            Assert.Equal("not redirected", target);
        }

        [Fact]
        public void SendFormRequestWithCookies_PostsTheBodyWithTheSiteCookies()
        {
            string body = null;
            string cookies = null;
            LoopbackServer.Page("http://www.youporn.com/form", c =>
            {
                body = new StreamReader(c.Request.InputStream).ReadToEnd();
                cookies = c.Request.Headers["Cookie"];
                LoopbackServer.Send(c, "text/html", Encoding.UTF8.GetBytes("answer"));
            });
            string html = null;

            // With true, the body name=value is posted. The youporn.com cookies age_check=1 and
            // screen_width=1920 are expected on the request, and the answer comes back through
            // html.
            HTTPOperations.sendFormRequestWithCookies("http://www.youporn.com/form", ref html, "http://www.youporn.com/", "name=value", true);
            Assert.Equal("name=value", body);
            Assert.Contains("age_check=1", cookies);
            Assert.Contains("screen_width=1920", cookies);
            Assert.Equal("answer", html);

            // With false, the request carries an empty body.
            HTTPOperations.sendFormRequestWithCookies("http://www.youporn.com/form", ref html, "http://www.youporn.com/", "name=value", false);
            Assert.Equal("", body);
        }

        [Fact]
        public void ParseXml_ReadsTheAttributesOfOneElementAndTheValuesOfNodes()
        {
            LoopbackServer.Html(Url + "xml", "<?xml version=\"1.0\"?><root><stream host=\"h\" app=\"a\"/><title>T</title><part n=\"1\">x</part><part n=\"2\">y</part></root>");
            Hashtable table = null;

            // Expected true when the stream element holds both host and app. Expected false for
            // part, which occurs twice, and for port, an attribute stream lacks.
            Assert.True(Misc.parseXML(Url + "xml", "stream", new List<string> { "host", "app" }, ref table));
            Assert.Equal("h", table["host"]);
            Assert.Equal("a", table["app"]);
            Assert.False(Misc.parseXML(Url + "xml", "part", new List<string> { "n" }, ref table));
            Assert.False(Misc.parseXML(Url + "xml", "stream", new List<string> { "host", "port" }, ref table));

            table = null;
            // Without indexes, the first node of each name is read, so part gives x. With indexes,
            // the position counts from zero, so index 1 gives the second part, y.
            Assert.True(Misc.parseXmlValues(Url + "xml", new List<string> { "title", "part" }, ref table));
            Assert.Equal("T", table["title"]);
            Assert.Equal("x", table["part"]);
            table = null;
            Assert.True(Misc.parseXmlValues(Url + "xml", new List<string> { "part" }, new List<int> { 1 }, ref table));
            Assert.Equal("y", table["part"]);
        }

        [Fact]
        public void ByteSequences_AreReadFromAFileOrByARangeRequest()
        {
            byte[] data = { 1, 2, 3, 4, 5 };
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            LoopbackServer.Page(Url + "file", c =>
            {
                string range = c.Request.Headers["Range"];
                if (range == null)
                {
                    LoopbackServer.Send(c, "video/mp4", data);
                    return;
                }
                // Serves bytes=s-e inclusive, e - s + 1 bytes, with status 206.
                string[] ends = range.Substring("bytes=".Length).Split('-');
                int start = int.Parse(ends[0]);
                c.Response.StatusCode = 206;
                LoopbackServer.Send(c, "video/mp4", new ArraySegment<byte>(data, start, int.Parse(ends[1]) - start + 1).ToArray());
            });
            byte[] sequence = null;
            long length = 0;

            // Start and end form a half-open range: 3 to 5 gives {4, 5}, and an end of 6 runs past
            // the 5-byte file and fails. Over HTTP, 1 to 3 likewise gives {2, 3}.
            Assert.True(Misc.getByteSequenceFromFile(path, 3, 5, ref sequence));
            Assert.Equal(new byte[] { 4, 5 }, sequence);
            Assert.False(Misc.getByteSequenceFromFile(path, 3, 6, ref sequence));
            Assert.True(Misc.getByteSequenceFromHttp(Url + "file", 1, 3, ref sequence));
            Assert.Equal(new byte[] { 2, 3 }, sequence);
            // The length is the full 5 bytes of the file.
            Assert.True(Misc.getFileLengthFromHttp(Url + "file", ref length));
            Assert.Equal(5, length);
            File.Delete(path);
        }
    }
}
