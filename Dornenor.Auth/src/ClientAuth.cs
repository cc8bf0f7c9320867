/*
 * Holds a client's stored credentials and a session RSA key pair made for each instance, and
 * builds the client's two messages of a three-message handshake with a game server. The
 * constructor creates the credential directory if needed and loads the credentials file using the
 * built-in auth public key; load errors are only logged. Handshake1 opens the exchange. The
 * server's reply from GameServerAuth.Handshake2 goes to Handshake3 on the same instance, since
 * both messages depend on its session key.
 */
using System;
using System.IO;
using Lansatia.Base;

namespace Dornenor.Auth {
	public sealed class ClientAuth : IDisposable {

        #region Constructor
        /// <summary>
        /// The session key is new for every instance, so a handshake cannot be split across two
        /// ClientAuth objects.
        /// </summary>
        public ClientAuth(string credentialPath) {
            var gen = new Lansatia.Base.Crypto.RsaKeyGen();
            _sessionKey = gen.GenerateKey();
            _credentialFilePath = PathFacade.Combine(credentialPath, AuthPublicConstants.PrivateCredentialsFilename);
            if (!PathFacade.DirectoryExists(credentialPath)) {
                PathFacade.CreateDirectory(credentialPath);
            }
            _authPublicKey = new Lansatia.Base.Crypto.RsaPublic(AuthPublicConstants.AuthPublicKey);
            LoadPrivateCredentials();
        }
        #endregion

        #region Fields
        private readonly Lansatia.Base.Crypto.RsaPublic _authPublicKey;
        private readonly PrivateCredentials _privateCredentials = new PrivateCredentials();
        private readonly string _credentialFilePath;
        private readonly Lansatia.Base.Crypto.RsaPrivate _sessionKey;
        #endregion

        #region Public Properties
        public string Username => _privateCredentials.Username;
        public string Uid => _privateCredentials.Uid;
        #endregion

        #region IDisposable interface
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ClientAuth() {
            Dispose(false);
        }

        /// <summary>
        /// On the finalizer path (disposing false) nothing is released; the keys and credentials
        /// are disposed only through Dispose().
        /// </summary>
        private void Dispose(bool disposing) {
            if (!disposing) {
                return;
            }
            _authPublicKey?.Dispose();
            _privateCredentials?.Dispose();
            _sessionKey?.Dispose();
        }
        #endregion

        /// <summary>
        /// Needs credentials that are valid and not flagged Weak; ValidCredentials checks only
        /// validity.
        /// </summary>
        public bool HasFullClaim() {
            return _privateCredentials.Valid && !_privateCredentials.Weak;
        }

        /// <summary>
        /// Invalidate runs first, so a missing file or a failed load leaves invalid credentials;
        /// exceptions from reading or loading are logged and not rethrown.
        /// </summary>
        private void LoadPrivateCredentials() {
            _privateCredentials.Invalidate();
            try {
                if (PathFacade.FileExists(_credentialFilePath)) {
                    Logger.WriteLine("Attempting to load credentials from: " + _credentialFilePath);
                    using (MemoryStream ms = AtomicFile.ReadStream(_credentialFilePath, true)) {
                        _privateCredentials.Load(ms, _authPublicKey);
                    }
                } else {
                    Logger.WriteLine("No credentials found: " + _credentialFilePath);
                }
            } catch (Exception exception) {
                Logger.LogException(exception);
            }
        }

        public bool ValidCredentials() {
            return _privateCredentials.Valid;
        }

        public bool SuggestRefreshCredentials() {
            return _privateCredentials.SuggestRefreshCredentials();
        }

        /// <summary>
        /// Two signature layers: the credential public key then the session public key, signed with
        /// the session key, and that result signed with the credential key.
        /// GameServerAuth.Handshake2 reads the keys in this order and checks the outer layer with
        /// the first and the inner with the second.
        /// </summary>
        public MemoryStream Handshake1() {
            var handshake = new MemoryStream();
            handshake.WriteBytes(_privateCredentials.Key.PublicKey);
            handshake.WriteBytes(_sessionKey.PublicKey);
            handshake.Seek(0, SeekOrigin.Begin);
            var sessionSigned = new MemoryStream();
            Lansatia.Base.Crypto.Signature.Sign(handshake, _sessionKey, sessionSigned);
            sessionSigned.Seek(0, SeekOrigin.Begin);
            var clientSigned = new MemoryStream();
            Lansatia.Base.Crypto.Signature.Sign(sessionSigned, _privateCredentials.Key, clientSigned);
            clientSigned.Seek(0, SeekOrigin.Begin);
            return clientSigned;
        }

        /// <summary>
        /// The reply is self-signed by the server's session key (returned as clientKey), and the
        /// answer is encrypted to that key.
        /// </summary>
        public MemoryStream Handshake3(MemoryStream handshake2) {
            if (!Lansatia.Base.Crypto.Signature.VerifySelfSigned(handshake2, out var clientKey, out var handshakeMs)) {
                throw new Exception("Handshake signature check failure. (a)");
            }
            // The two ReadBytes calls consume the echoed keys in Handshake1 order, credential key
            // then session key; a mismatch means the reply was not built from this client's
            // Handshake1.
            if (!ByteArrayEquality.Equals(handshakeMs.ReadBytes(), _privateCredentials.Key.PublicKey)) {
                throw new Exception("Handshake signature check failure. (b)");
            }
            if (!ByteArrayEquality.Equals(handshakeMs.ReadBytes(), _sessionKey.PublicKey)) {
                throw new Exception("Handshake signature check failure. (c)");
            }
            // VerifySelfSigned consumed handshake2, so it is rewound to embed the whole signed
            // reply for HandshakeFinal to check.
            handshake2.Seek(0, SeekOrigin.Begin);
            var encryptedMs = new MemoryStream();
            encryptedMs.WriteSubStream(handshake2);
            _privateCredentials.WriteServerSignedPublicClaim(encryptedMs);
            encryptedMs.Seek(0, SeekOrigin.Begin);
            var handshake3Encrypted = new MemoryStream();
            clientKey.Encrypt(encryptedMs, handshake3Encrypted);
            handshake3Encrypted.Seek(0, SeekOrigin.Begin);
            var handshake3 = new MemoryStream();
            // Signing the ciphertext with the session key ties this message to the key announced
            // in Handshake1.
            Lansatia.Base.Crypto.Signature.Sign(handshake3Encrypted, _sessionKey, handshake3);
            handshake3.Seek(0, SeekOrigin.Begin);
            return handshake3;
        }

        public void WriteServerSignedPublicClaim(MemoryStream ms) {
            _privateCredentials.WriteServerSignedPublicClaim(ms);
        }
    }
}
