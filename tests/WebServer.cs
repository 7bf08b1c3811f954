/*
 * Serves in-memory byte arrays over HTTP on a free loopback port, with a background thread
 * answering requests one at a time until Dispose closes the listener. Tests fill Files, keyed by
 * URL path such as "/a.txt", and may add a path to Chunked.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>A small web server on loopback that serves the files it is given, and 404 for the rest.</summary>
    sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>Paths served without a content length.</summary>
        public readonly HashSet<string> Chunked = new HashSet<string>();
        public readonly string Address;

        public WebServer()
        {
            // Binding port 0 lets the OS choose a free port, which is read back and released so
            // the HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContext throws, which ends the loop and the
                // thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                byte[] body;
                if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                {
                    // When no content length is set, the response body is sent with chunked
                    // transfer encoding.
                    if (!Chunked.Contains(context.Request.Url.AbsolutePath)) context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                    context.Response.StatusCode = 404;
                // Close sends the response, so an unknown path gets a 404 with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
