// Stand-in for the game's sign-in (auth) server, AuthPublicConstants.AuthServerHost + "/api.php",
// on 127.0.0.1. It answers every action the auth library sends, in its wire format (request:
// ApiVersion, action, fields; reply: ApiVersion, then "result.ok" or an error code of ApiErrors).
// It holds no accounts, so no email or uid is found and no claim is its own; and as the licence
// server for product keys it refuses every key. It never answers "result.ok".
using System;
using System.IO;

namespace Dornenor.Services
{
    public sealed class AuthServer : HttpStandIn
    {
        public const string ApiVersion = "Dornenor.Auth.Api.3";

        public AuthServer(int port) : base(port, "/api.php", ApiVersion, "auth stand-in")
        {
        }

        protected override string AnswerRequest(Stream request)
        {
            return Answer(request);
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
    }
}
