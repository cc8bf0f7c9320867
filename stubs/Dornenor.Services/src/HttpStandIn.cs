// The HTTP side shared by the loopback stand-ins of the game's web APIs (auth, crash logs): one
// POST path on 127.0.0.1, whose reply is the API version, then the result code for the request.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Dornenor.Services
{
    public abstract class HttpStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _path;
        private readonly string _apiVersion;
        private readonly string _name;
        private Thread _thread;

        protected HttpStandIn(int port, string path, string apiVersion, string name)
        {
            _path = path;
            _apiVersion = apiVersion;
            _name = name;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public virtual void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = _name };
            _thread.Start();
        }

        /// <summary>The result code for one request, read from its body.</summary>
        protected abstract string AnswerRequest(Stream request);

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Handle(context);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            using (var response = context.Response)
            {
                if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != _path)
                {
                    response.StatusCode = 404;
                    return;
                }
                var request = new MemoryStream();
                context.Request.InputStream.CopyTo(request);
                request.Position = 0;
                var reply = new MemoryStream();
                Wire.WriteString(reply, _apiVersion);
                Wire.WriteString(reply, AnswerRequest(request));
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = reply.Length;
                response.OutputStream.Write(reply.GetBuffer(), 0, (int)reply.Length);
            }
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
            _thread?.Join(5000);
        }
    }
}
