using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>
    /// The mixing web service as the program's WebRequest clients meet it: an HTTP listener on
    /// 127.0.0.1 that answers each request with what <c>answer</c> gives, recording each request as
    /// "METHOD path Api-Token"; a chunked service sends its answers with no Content-Length.
    /// </summary>
    public sealed class HttpService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public HttpService(Func<HttpListenerRequest, (int Status, string Body)> answer, bool chunked = false)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    Requests.Add($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {context.Request.Headers["Api-Token"]}");
                    var (status, body) = answer(context.Request);
                    var bytes = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.StatusCode = status;
                    if (chunked) context.Response.SendChunked = true;
                    else context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string BaseUrl { get; }
        public BlockingCollection<string> Requests { get; } = new BlockingCollection<string>();

        public void Dispose() => _listener.Close();
    }
}
