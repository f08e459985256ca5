// Part of the stand-in device: a small HTTP server on 127.0.0.1 for a service the app calls over
// the network. The device starts one per service and points the app's setting at it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    public abstract class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        protected LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        /// <summary>Answers one request: the status code and a JSON body.</summary>
        protected abstract (int Status, string Body) Handle(HttpListenerRequest request, string body);

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                (int status, string answer) = Handle(context.Request, body);
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
