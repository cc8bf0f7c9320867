// Stand-in for the game's sign-in (auth) server, AuthPublicConstants.AuthServerHost + "/api.php",
// on 127.0.0.1. It answers every action the auth library sends, in its wire format (request:
// ApiVersion, action, fields; reply: ApiVersion, then "result.ok" or an error code of ApiErrors).
// It holds no accounts, so no email or uid is found and no claim is its own; and as the licence
// server for product keys it refuses every key. It never answers "result.ok".
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Dornenor.Services
{
    public sealed class AuthServer : IDisposable
    {
        public const string ApiVersion = "Dornenor.Auth.Api.3";

        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public AuthServer(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "auth stand-in" };
            _thread.Start();
        }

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

        private static void Handle(HttpListenerContext context)
        {
            using (var response = context.Response)
            {
                if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/api.php")
                {
                    response.StatusCode = 404;
                    return;
                }
                var request = new MemoryStream();
                context.Request.InputStream.CopyTo(request);
                request.Position = 0;
                var reply = new MemoryStream();
                Wire.WriteString(reply, ApiVersion);
                Wire.WriteString(reply, Answer(request));
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = reply.Length;
                response.OutputStream.Write(reply.GetBuffer(), 0, (int)reply.Length);
            }
        }

        /// <summary>
        /// The result code for one request (its fields after the action are not needed to refuse).
        /// </summary>
        public static string Answer(Stream request)
        {
            string version, action;
            try
            {
                version = Wire.ReadString(request);
                action = Wire.ReadString(request);
            }
            catch (Exception)
            {
                return "error.generic";
            }
            if (version != ApiVersion)
                return "error.generic";
            switch (action)
            {
                case "login":                      // email, password hash, access token
                case "password_reset.request":     // email
                case "password_reset_uid.request": // uid
                    return "error.logon.notfound";
                case "create":                     // username, email, password hash, product key
                case "claim_staxelkey":            // uid, product key
                    return "error.staxelkey.notValid";
                case "validate":                   // a signed claim: none is this server's
                    return "error.validation.invalid";
                default:
                    return "error.generic";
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
