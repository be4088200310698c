using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Tests
{
    // A test's own HTTP server on 127.0.0.1: every request gets the status and body the test gives.
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public TestServer(int status, string body)
        {
            Status = status;
            Body = body;
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    LastRequest = new StreamReader(context.Request.InputStream).ReadToEnd();
                    RequestCount++;
                    context.Response.StatusCode = Status;
                    var bytes = Encoding.UTF8.GetBytes(Body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }
        public string LastRequest { get; private set; }
        public int RequestCount { get; private set; }
        public int Status { get; set; }
        public string Body { get; set; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
