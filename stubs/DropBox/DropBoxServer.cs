// Stand-in for the Dropbox API v1 service, which is no longer served: a small server on loopback that serves
// a folder of this machine through the OAuth 1.0 token steps, folder listings, and file download and upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace DropBox
{
    public sealed class DropBoxServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        // token -> secret
        readonly Dictionary<string, string> requestTokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        readonly HashSet<string> authorized = new HashSet<string>();

        /// <summary>The server's address, "http://127.0.0.1:port".</summary>
        public string Address { get; private set; }

        public DropBoxServer(string folder, int port = 0)
        {
            this.folder = Path.GetFullPath(folder);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e) { Reply(context, 500, e.Message); }
            }
        }

        /// <summary>Methods are taken as the client writes them ("Get" is GET).</summary>
        void Handle(HttpListenerContext context)
        {
            string path = context.Request.RawUrl.Split('?')[0];
            string method = context.Request.HttpMethod.ToUpperInvariant();
            // Only the oauth_token query value is read, and signatures, consumer keys and token
            // secrets are never checked, whereas the Dropbox API rejected requests without a valid
            // OAuth signature.
            string token = context.Request.QueryString["oauth_token"] ?? "";
            if (path == "/1/oauth/request_token")
                Reply(context, 200, Issue(requestTokens));
            else if (path == "/1/oauth/authorize" && requestTokens.ContainsKey(token))
            {
                // Simply fetching the authorize page with a known request token authorizes it,
                // whereas Dropbox made the user sign in and approve the app first.
                authorized.Add(token);
                Reply(context, 200, "The app may now use your Dropbox.");
            }
            else if (path == "/1/oauth/access_token")
            {
                if (authorized.Remove(token) && requestTokens.Remove(token)) Reply(context, 200, Issue(accessTokens));
                else Reply(context, 401, "The request token is not authorized.");
            }
            else if (!accessTokens.ContainsKey(token))
                Reply(context, 401, "Unknown access token.");
            else if (path.StartsWith("/1/metadata/dropbox/") && method == "GET")
                Metadata(context, Local(path, "/1/metadata/dropbox/"));
            else if (path.StartsWith("/1/files/dropbox/") && method == "GET" && File.Exists(Local(path, "/1/files/dropbox/")))
                Reply(context, 200, File.ReadAllBytes(Local(path, "/1/files/dropbox/")));
            else if (path.StartsWith("/1/files_put/dropbox/") && method == "PUT")
            {
                string file = Local(path, "/1/files_put/dropbox/");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = File.Create(file)) context.Request.InputStream.CopyTo(stream);
                Reply(context, 200, JsonSerializer.Serialize(Entry(file)));
            }
            else
                Reply(context, 404, "Not found.");
        }

        string Issue(Dictionary<string, string> tokens)
        {
            string token = Guid.NewGuid().ToString("N"), secret = Guid.NewGuid().ToString("N");
            tokens[token] = secret;
            return "oauth_token_secret=" + secret + "&oauth_token=" + token;
        }

        /// <summary>The file of the served folder that a request path names after its prefix.</summary>
        string Local(string path, string prefix)
        {
            return Path.Combine(folder, Uri.UnescapeDataString(path.Substring(prefix.Length)));
        }

        Dictionary<string, object> Entry(string local)
        {
            bool isDir = Directory.Exists(local);
            long bytes = isDir ? 0 : new FileInfo(local).Length;
            string relative = Path.GetRelativePath(folder, local).Replace('\\', '/');
            // Only these fields are sent, and size is always a plain byte count, whereas Dropbox
            // metadata also carried fields such as rev and modified and gave size in readable
            // units such as KB.
            return new Dictionary<string, object>
            {
                { "path", "/" + (relative == "." ? "" : relative) },
                { "is_dir", isDir },
                { "bytes", bytes },
                { "size", bytes + " bytes" },
                { "root", "dropbox" }
            };
        }

        void Metadata(HttpListenerContext context, string local)
        {
            if (!Directory.Exists(local) && !File.Exists(local))
            {
                Reply(context, 404, "Not found.");
                return;
            }
            var entry = Entry(local);
            if (Directory.Exists(local))
                entry["contents"] = Directory.GetFileSystemEntries(local).OrderBy(e => e, StringComparer.Ordinal).Select(Entry).ToList();
            Reply(context, 200, JsonSerializer.Serialize(entry));
        }

        static void Reply(HttpListenerContext context, int status, string text)
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text));
        }

        static void Reply(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DropBox <folder> [port]");
                return;
            }
            var server = new DropBoxServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("Dropbox stand-in serving " + Path.GetFullPath(args[0]) + " at " + server.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
