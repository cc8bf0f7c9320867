/*
 * Performs the launcher's account operations against the auth server and keeps the login claim in
 * a credentials file. Every request here starts with the API version string and a command name, is
 * posted by ApiRequest, and is read back as a version string then a result code. A version
 * mismatch or any code other than "result.ok" gives false plus an error text, taken from ApiErrors
 * when the code is listed there. Login stores and saves the returned claim; LogOut and
 * StoreCredentials go through SavePrivateCredentials, which keeps a file only for valid
 * credentials.
 */
using System;
using System.IO;
using System.Net;
using Lansatia.Base;
using Lansatia.Base.Crypto;

namespace Dornenor.Auth {
	public sealed class LauncherAuth: IDisposable {

		/// <summary>
		/// Credentials load at once, so Username, Uid and ValidCredentials reflect the file from
		/// construction on.
		/// </summary>
		public LauncherAuth(string credentialPath) {
			_credentialFilePath = PathFacade.Combine(credentialPath, AuthPublicConstants.PrivateCredentialsFilename);
            _authPublicKey = new Lansatia.Base.Crypto.RsaPublic(AuthPublicConstants.AuthPublicKey);
            LoadPrivateCredentials();
		}

		private readonly Lansatia.Base.Crypto.RsaPublic _authPublicKey;
		private readonly PrivateCredentials _privateCredentials = new PrivateCredentials();
        
        private readonly string _credentialFilePath;

        public string Username => _privateCredentials.Username;
        public string Uid => _privateCredentials.Uid;

		#region IDisposable interface
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~LauncherAuth() {
			Dispose(false);
		}

		private void Dispose(bool disposing) {
			if(!disposing) {
				return;
			}
		    _authPublicKey?.Dispose();
		    _privateCredentials?.Dispose();
		}
		#endregion

        /// <summary>
        /// Can be called again to reread the file; Invalidate runs first so a missing or unreadable
        /// file leaves invalid credentials, and errors are logged instead of thrown.
        /// </summary>
        public void LoadPrivateCredentials() {
            _privateCredentials.Invalidate();
            try {
                if (PathFacade.FileExists(_credentialFilePath)) {
                    using (MemoryStream ms = AtomicFile.ReadStream(_credentialFilePath, true)) {
                        _privateCredentials.Load(ms, _authPublicKey);
                    }
                }
            }
            catch (Exception exception) {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// The old file is deleted first, so invalid credentials (after LogOut or a rejected claim)
        /// leave no file; only valid credentials are written back through AtomicFile.
        /// </summary>
        private void SavePrivateCredentials() {
            if (PathFacade.FileExists(_credentialFilePath)) {
                AtomicFile.Delete(_credentialFilePath);
            }
            if (_privateCredentials.Valid) {
                using (MemoryStream ms = new MemoryStream()) {
                    _privateCredentials.Save(ms);
                    ms.Flip();
                    AtomicFile.WriteStream(_credentialFilePath, ms);
                }
            }
        }

        public bool ValidCredentials() {
            return _privateCredentials.Valid;
        }

        /// <summary>
        /// Posts the raw request bytes to {AuthServerHost}/api.php with the configured timeout and
        /// wraps the reply in a read-only MemoryStream. Any failure is rethrown naming the host,
        /// with the original as InnerException, which ValidateLoginClaimWithAuthServer inspects.
        /// </summary>
        public MemoryStream ApiRequest(MemoryStream request) {
            var tout = new TimeoutWebClient();
            try {
                tout.Encoding = System.Text.Encoding.UTF8;
                tout.TimeoutMilliseconds = AuthPublicConstants.AuthServerRequestTimeoutMilliseconds;
                var uploaded = tout.UploadData(new Uri("{0}/api.php".FormatInvariantCulture(AuthPublicConstants.AuthServerHost)), request.ToArray());
                return new MemoryStream(uploaded, 0, uploaded.Length, false, true);
            }
            catch (Exception cause) {
                throw new Exception("Failed to contact {0}".FormatInvariantCulture(AuthPublicConstants.AuthServerHost), cause);
            }
            
        }

        /// <summary>
        /// Checks the stored claim with the server without logging in again. Without valid
        /// credentials no request is sent and the error is the ApiErrors text for
        /// "error.validation.invalid", or that code itself. Unlike the other calls, a version
        /// mismatch or non-ok result here also invalidates the in-memory credentials; a connection
        /// failure does not.
        /// </summary>
        public bool ValidateLoginClaimWithAuthServer(out string error) {
            string resultCode;
            if (!_privateCredentials.Valid) {
                resultCode = "error.validation.invalid";
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            var request = new MemoryStream();
            request.WriteString(AuthPublicConstants.ApiVersion);
            request.WriteString("validate");
            _privateCredentials.WriteServerSignedPublicClaim(request);
            request.Seek(0, SeekOrigin.Begin);
            MemoryStream response;
            try {
                response = ApiRequest(request);
            }
            catch (Exception exception) {
                // Because ApiRequest wraps errors, a WebException is looked for directly and as
                // the inner exception; it becomes the code "result.connect.fail", not looked up in
                // ApiErrors, and any other exception gives its message.
                error = exception is WebException || exception.InnerException is WebException ? "result.connect.fail" : exception.Message;
                return false;
            }

            var serverVersion = response.ReadString();
            if (serverVersion != AuthPublicConstants.ApiVersion) {
                this._privateCredentials.Invalidate();
                error = "Launcher version mismatch, please download the most recent version of the launcher.";
                return false;
            }

            resultCode = response.ReadString();
            if (resultCode != "result.ok") {
                this._privateCredentials.Invalidate();
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Invalidating first means a failed login leaves no valid credentials in memory, while the
        /// file is touched only after the server returns "result.ok".
        /// </summary>
        public bool Login(string email, string password, out string error) {
            this._privateCredentials.Invalidate();
            email = NormalizeEmail(email);
            var request = new MemoryStream();
            request.WriteString(AuthPublicConstants.ApiVersion);
            request.WriteString("login");
            request.WriteString(email);
            // The request carries no plain password, only its encrypted hash from
            // PasswordHashStream.
            request.WriteSubStream(PasswordHashStream(email, password));
            // The claim core is generated from the credentials object invalidated above.
            request.WriteSubStream(this._privateCredentials.GenerateClaimCore());

            request.Seek(0, SeekOrigin.Begin);

            MemoryStream response;
            try {
                response = ApiRequest(request);
            }
            catch (Exception exception) {
                error = exception.Message;
                return false;
            }

            var serverVersion = response.ReadString();
            if (serverVersion != AuthPublicConstants.ApiVersion) {
                error = "Launcher version mismatch, please download the most recent version of the launcher.";
                return false;
            }

            var resultCode = response.ReadString();
            if (resultCode != "result.ok") {
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            var claim = response.ReadSubStream();

            // The claim is processed with the auth public key; SavePrivateCredentials then writes
            // it only if the credentials came out valid, otherwise it just removes the old file.
            this._privateCredentials.ProcessLogonCredentials(claim, this._authPublicKey);

            SavePrivateCredentials();

            error = "";

            // Checked after saving, so a claim the launcher rejects ends with the old file gone
            // and false returned despite "result.ok".
            if (!this.ValidCredentials()) {
                error = "Server reported success, but received claim was not recognized by the launcher.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// BCrypt runs on email plus password with the constant first-pass salt, so one account
        /// gives the same hash on each call; the hash string is then encrypted with the auth public
        /// key, readable only with the matching private key.
        /// </summary>
        private MemoryStream PasswordHashStream(string email, string password) {
            var phase1 = Lansatia.Base.Crypto.BCrypt.HashPassword(email + password, AuthPublicConstants.ApiFixedFirstPassSalt);
            var phase1Stream = new MemoryStream();
            phase1Stream.WriteString(phase1);
            phase1Stream.Seek(0, SeekOrigin.Begin);
            var phase1Encrypted = new MemoryStream();
            _authPublicKey.Encrypt(phase1Stream, phase1Encrypted);
            phase1Encrypted.Seek(0, SeekOrigin.Begin);
            return phase1Encrypted;
        }

        private static string NormalizeEmail(string email) {
            return email.ToLowerInvariant();
        }

        /// <summary>
        /// Invalidates the current credentials, then sends username, normalized email, password
        /// hash and dornenorKey; success stores nothing locally, so a Login is still needed.
        /// </summary>
        public bool CreateAccount(string username, string email, string password, string dornenorKey, out string error) {
            this._privateCredentials.Invalidate();
            var stream = new MemoryStream();
            stream.WriteString(AuthPublicConstants.ApiVersion);
            stream.WriteString("create");

            email = NormalizeEmail(email);

            stream.WriteString(username);
            stream.WriteString(email);
            stream.WriteSubStream(PasswordHashStream(email, password));
            stream.WriteString(dornenorKey);
            stream.Seek(0, SeekOrigin.Begin);

            MemoryStream response;
            try {
                response = ApiRequest(stream);
            }
            catch (Exception exception) {
                error = exception.Message;
                return false;
            }

            var serverVersion = response.ReadString();
            if (serverVersion != AuthPublicConstants.ApiVersion) {
                error = "Launcher version mismatch, please download the most recent version of the launcher.";
                return false;
            }

            var resultCode = response.ReadString();
            if (resultCode != "result.ok") {
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            error = "";

            return true;
        }

        /// <summary>
        /// Sends only the normalized email; current credentials are invalidated even when the
        /// request fails.
        /// </summary>
        public bool PasswordResetRequest(string email, out string error) {
            this._privateCredentials.Invalidate();

            var stream = new MemoryStream();
            stream.WriteString(AuthPublicConstants.ApiVersion);
            stream.WriteString("password_reset.request");

            email = NormalizeEmail(email);

            stream.WriteString(email);
            stream.Seek(0, SeekOrigin.Begin);

            MemoryStream response;
            try {
                response = ApiRequest(stream);
            }
            catch (Exception exception) {
                error = exception.Message;
                return false;
            }

            var serverVersion = response.ReadString();
            if (serverVersion != AuthPublicConstants.ApiVersion) {
                error = "Launcher version mismatch, please download the most recent version of the launcher.";
                return false;
            }

            var resultCode = response.ReadString();
            if (resultCode != "result.ok") {
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            error = "";

            return true;
        }

        /// <summary>
        /// Same flow as PasswordResetRequest, keyed by uid, which is sent unchanged.
        /// </summary>
        public bool PasswordResetRequestByUid(string uid, out string error) {
            this._privateCredentials.Invalidate();

            var stream = new MemoryStream();
            stream.WriteString(AuthPublicConstants.ApiVersion);
            stream.WriteString("password_reset_uid.request");

            stream.WriteString(uid);
            stream.Seek(0, SeekOrigin.Begin);

            MemoryStream response;
            try {
                response = ApiRequest(stream);
            }
            catch (Exception exception) {
                error = exception.Message;
                return false;
            }

            var serverVersion = response.ReadString();
            if (serverVersion != AuthPublicConstants.ApiVersion) {
                error = "Launcher version mismatch, please download the most recent version of the launcher.";
                return false;
            }

            var resultCode = response.ReadString();
            if (resultCode != "result.ok") {
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            error = "";

            return true;
        }

        /// <summary>
        /// Unlike the other account calls this leaves the current credentials as they are; the
        /// command sent is "claim_staxelkey".
        /// </summary>
        public bool ClaimDornenorKey(string uid, string dornenorKey, out string error) {
            var stream = new MemoryStream();
            stream.WriteString(AuthPublicConstants.ApiVersion);
            stream.WriteString("claim_staxelkey");

            stream.WriteString(uid);
            stream.WriteString(dornenorKey);
            stream.Seek(0, SeekOrigin.Begin);

            MemoryStream response;
            try {
                response = ApiRequest(stream);
            }
            catch (Exception exception) {
                error = exception.Message;
                return false;
            }

            var serverVersion = response.ReadString();
            if (serverVersion != AuthPublicConstants.ApiVersion) {
                error = "Launcher version mismatch, please download the most recent version of the launcher.";
                return false;
            }

            var resultCode = response.ReadString();
            if (resultCode != "result.ok") {
                if (!AuthPublicConstants.ApiErrors.TryGetValue(resultCode, out error)) {
                    error = resultCode;
                }
                return false;
            }

            error = "";

            return true;
        }

        /// <summary>
        /// Invalidating before saving makes SavePrivateCredentials delete the file and write
        /// nothing.
        /// </summary>
        public void LogOut() {
            _privateCredentials.Invalidate();
            SavePrivateCredentials();
        }

        /// <summary>
        /// Writes the credentials when valid; otherwise only removes an existing file.
        /// </summary>
        public void StoreCredentials() {
            SavePrivateCredentials();
        }

        /// <summary>
        /// Reads the "premium" attribute of the loaded credentials, with false as the default.
        /// </summary>
        public bool PremiumAccount() {
            return _privateCredentials.Attributes.GetBool("premium", false);
        }

        /// <summary>
        /// WebClient has no timeout setting, so GetWebRequest is overridden to apply
        /// TimeoutMilliseconds to each request it creates; ApiRequest sets it from
        /// AuthServerRequestTimeoutMilliseconds.
        /// </summary>
        private class TimeoutWebClient : WebClient {
            public int TimeoutMilliseconds { get; set; }
            protected override WebRequest GetWebRequest(Uri address) {
                var result = base.GetWebRequest(address);
                if (result != null) {
                    result.Timeout = this.TimeoutMilliseconds;
                }
                return result;
            }
        }
    }
}
