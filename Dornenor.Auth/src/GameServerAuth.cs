/*
 * Runs the game server's side of the handshake started by ClientAuth, with a session key pair
 * generated per instance and a public copy kept for comparison. Handshake2 checks the client's
 * opening message and returns the client's two public keys self-signed by the server session key.
 * HandshakeFinal decrypts the final message with that key, confirms it echoes this instance's
 * reply and returns the client's PublicCredentials, so both calls for one connection need the same
 * instance.
 */
using System;
using System.IO;
using Lansatia.Base;

namespace Dornenor.Auth {
	public sealed class GameServerAuth: IDisposable {
		public GameServerAuth() {
			var gen = new Lansatia.Base.Crypto.RsaKeyGen();
			_serverSessionKey = gen.GenerateKey();
			_serverPublicSessionKey = new Lansatia.Base.Crypto.RsaPublic(_serverSessionKey.PublicKey);
			_authPublicKey = new Lansatia.Base.Crypto.RsaPublic(AuthPublicConstants.AuthPublicKey);
		}

		private readonly Lansatia.Base.Crypto.RsaPublic _authPublicKey;
		private readonly Lansatia.Base.Crypto.RsaPublic _serverPublicSessionKey;
		private readonly Lansatia.Base.Crypto.RsaPrivate _serverSessionKey;

		#region IDisposable interface
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~GameServerAuth() {
			Dispose(false);
		}

		private void Dispose(bool disposing) {
			if(!disposing) {
				return;
			}
		    _authPublicKey?.Dispose();
		    _serverPublicSessionKey?.Dispose();
		    _serverSessionKey?.Dispose();
		}
		#endregion

        /// <summary>
        /// Both layers are first unwrapped unverified only to read the two keys inside: client
        /// credential key, then client session key.
        /// </summary>
        public MemoryStream Handshake2(MemoryStream handshake1) {
            Lansatia.Base.Crypto.Signature.FetchUnverifiedDataFromKeySigned(handshake1, out var publicKeys);
            Lansatia.Base.Crypto.Signature.FetchUnverifiedDataFromKeySigned(publicKeys, out var keys);

            var authKey = new Lansatia.Base.Crypto.RsaPublic(keys.ReadBytes());
            var sessionKey = new Lansatia.Base.Crypto.RsaPublic(keys.ReadBytes());

            // Fetching consumed handshake1, so it is rewound; the outer layer is then verified
            // with the credential key and the inner with the session key, as ClientAuth.Handshake1
            // signed them.
            handshake1.Seek(0, SeekOrigin.Begin);
            if (!Lansatia.Base.Crypto.Signature.VerifyWithKey(handshake1, authKey, out publicKeys)) {
                throw new Exception("Outer verification failed");
            }
            if (!Lansatia.Base.Crypto.Signature.VerifyWithKey(publicKeys, sessionKey, out keys)) {
                throw new Exception("Inner verification failed");
            }

            var handshake2 = new MemoryStream();
            handshake2.WriteBytes(authKey.PublicKey);
            handshake2.WriteBytes(sessionKey.PublicKey);
            handshake2.Seek(0, SeekOrigin.Begin);

            var sessionSigned = new MemoryStream();
            Lansatia.Base.Crypto.Signature.SignSelf(handshake2, _serverSessionKey, sessionSigned);
            sessionSigned.Seek(0, SeekOrigin.Begin);
            return sessionSigned;
        }

		public PublicCredentials HandshakeFinal(MemoryStream handshake3) {
			// The outer signature is unwrapped unverified here and checked below, once decryption
			// has revealed the client's session key.
			Lansatia.Base.Crypto.Signature.FetchUnverifiedDataFromKeySigned(handshake3, out var decryptedSigned);

			var decrypted = new MemoryStream();
			_serverSessionKey.Decrypt(decryptedSigned, decrypted);
			decrypted.Seek(0, SeekOrigin.Begin);

			// Read order follows ClientAuth.Handshake3: the echoed handshake2 reply first, then
			// the server-signed claim.
			var credentialPackageMemoryStream = decrypted.ReadSubStream();
			var credentialSignature = decrypted.ReadSubStream();

			if(!Lansatia.Base.Crypto.Signature.VerifySelfSigned(
                credentialPackageMemoryStream, out var credentialSignatureKey, out var credentialPackage)) {
                throw new Exception("Message self signature verification failed");
            }
			// The echo must carry this instance's own session key, linking the final message to
			// the reply sent on this connection.
			if (!ByteArrayEquality.Equals(credentialSignatureKey.PublicKey, _serverPublicSessionKey.PublicKey)) {
                throw new Exception("Message signature key verification failed");
            }

            var signingKey = new Lansatia.Base.Crypto.RsaPublic(credentialPackage.ReadBytes());

			var encryptingKey = new Lansatia.Base.Crypto.RsaPublic(credentialPackage.ReadBytes());

			handshake3.Seek(0, SeekOrigin.Begin);
			if(!Lansatia.Base.Crypto.Signature.VerifyWithKey(handshake3, encryptingKey, out decryptedSigned)) {
				throw new Exception("Message verification failed.");
			}

            // The claim goes to PublicCredentials with the auth public key and the client's
            // credential key.
            var credentials = new PublicCredentials(credentialSignature, _authPublicKey, signingKey);
			return (credentials);
		}
	}
}
