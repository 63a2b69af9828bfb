// Stand-in for the update server: HTTP on 127.0.0.1 (a free port), serving a folder of files.
// POST /getfile/download (form product_id, product_version): the config XML <root>/<product_id>/<product_version>.xml
// POST /getfile/firmware (form product_id, filename): the firmware file <root>/<product_id>/<filename>
// Anything missing gets 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;

namespace RaltaNia.Server
{
    public class UpdateServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        readonly Thread m_thread;

        public string Root { get; }
        /// <summary>服务器地址，如 http://127.0.0.1:port</summary>
        public string Url { get; }

        public UpdateServer(string root)
        {
            Root = root;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            m_listener.Prefixes.Add(Url + "/");
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); }
                catch (Exception) { return; }
                using (HttpListenerResponse res = ctx.Response)
                {
                    string file = FileFor(ctx.Request);
                    if (file == null || !File.Exists(file))
                    {
                        res.StatusCode = 404;
                        continue;
                    }
                    byte[] body = File.ReadAllBytes(file);
                    res.ContentType = file.EndsWith(".xml") ? "text/xml" : "application/octet-stream";
                    res.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        string FileFor(HttpListenerRequest req)
        {
            if (req.HttpMethod != "POST")
                return null;
            var form = HttpUtility.ParseQueryString(new StreamReader(req.InputStream).ReadToEnd());
            string product = Path.GetFileName(form["product_id"] ?? "");
            if (req.Url.AbsolutePath == "/getfile/download")
                return Path.Combine(Root, product, Path.GetFileName(form["product_version"] ?? "") + ".xml");
            if (req.Url.AbsolutePath == "/getfile/firmware")
                return Path.Combine(Root, product, Path.GetFileName(form["filename"] ?? ""));
            return null;
        }

        public void Dispose()
        {
            m_listener.Stop();
            m_listener.Close();
        }
    }
}
