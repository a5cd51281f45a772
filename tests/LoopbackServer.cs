using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The tests share HttpGen's cookies and proxy, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Answers on port 80 of this machine for the host names that run.sh maps to 127.0.0.1.
    /// Each page is found by its whole address; any other address answers 404.
    /// </summary>
    static class LoopbackServer
    {
        private static readonly Dictionary<string, Action<HttpListenerContext>> Pages = new Dictionary<string, Action<HttpListenerContext>>();
        private static HttpListener m_listener;

        public static void Page(string url, Action<HttpListenerContext> answer)
        {
            lock (Pages)
            {
                if (m_listener == null)
                {
                    m_listener = new HttpListener();
                    m_listener.Prefixes.Add("http://*:80/");
                    m_listener.Start();
                    Task.Run(Serve);
                }
                Pages[url] = answer;
            }
        }

        public static void Html(string url, string html)
        {
            Page(url, c => Send(c, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html)));
        }

        public static void Send(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// A port on this machine that nothing listens on.
        /// </summary>
        public static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Serve()
        {
            while (true)
            {
                HttpListenerContext context = m_listener.GetContext();
                Task.Run(() =>
                {
                    Action<HttpListenerContext> answer;
                    lock (Pages)
                    {
                        Pages.TryGetValue(context.Request.Url.AbsoluteUri, out answer);
                    }
                    if (answer == null)
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                    else
                    {
                        answer(context);
                    }
                });
            }
        }
    }
}
