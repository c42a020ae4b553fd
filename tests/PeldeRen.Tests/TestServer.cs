using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PeldeRen.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1: each path answers with the content given for it (404
    /// otherwise), and every request is recorded. As a proxy it answers for any host.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public class Response
        {
            public int Status = 200;
            public string ContentType = "text/html";
            public byte[] Body = new byte[0];
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        public class Request
        {
            public string Method;
            public string Path;
            public byte[] Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Response> _responses = new ConcurrentDictionary<string, Response>();

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public string Url { get; }

        public TestServer(bool proxy = false)
        {
            // Port 0 lets the system pick a free port. The port is then released so HttpListener
            // can take it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Url = $"http://127.0.0.1:{port}/";
            // As a proxy, the "+" prefix accepts any host name in the request. Url still names
            // 127.0.0.1.
            _listener.Prefixes.Add(proxy ? $"http://+:{port}/" : Url);
            _listener.Start();
            // A background thread, so a server left running does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            // Serve maps "/" to "/index.html", so this page is also the root.
            Page("index.html", "Testpagina");
        }

        public TestServer Page(string path, string title)
        {
            return Add(path, Encoding.UTF8.GetBytes($"<html><head><title>{title}</title></head><body></body></html>"));
        }

        public TestServer Add(string path, byte[] body, string contentType = "application/octet-stream", int status = 200, string fileName = null, string location = null)
        {
            var response = new Response { Body = body, ContentType = contentType, Status = status };
            if (fileName != null)
            {
                response.Headers["Content-Disposition"] = $"attachment; filename=\"{fileName}\"";
            }

            if (location != null)
            {
                response.Headers["Location"] = location;
            }

            // The key gets a leading slash to match Url.AbsolutePath. Adding the same path again
            // replaces the earlier response.
            _responses["/" + path] = response;
            return this;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, and that ends this
                    // thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    var path = context.Request.Url.AbsolutePath == "/" ? "/index.html" : context.Request.Url.AbsolutePath;
                    // The request is recorded before the answer is sent. A test that has its
                    // response can therefore already find the request, including ones that get
                    // 404.
                    Requests.Enqueue(new Request { Method = context.Request.HttpMethod, Path = path, Body = body.ToArray() });
                    if (!_responses.TryGetValue(path, out var response))
                    {
                        // Unknown paths get an empty text/html body.
                        response = new Response { Status = 404 };
                    }

                    context.Response.StatusCode = response.Status;
                    context.Response.ContentType = response.ContentType;
                    foreach (var header in response.Headers)
                    {
                        context.Response.AddHeader(header.Key, header.Value);
                    }

                    // Content-Length is set for HEAD too, so HEAD reports the size while sending
                    // no body.
                    context.Response.ContentLength64 = response.Body.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                    }

                    context.Response.Close();
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
