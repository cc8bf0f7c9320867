/*
 * Holds a client's RSA private key together with identity data (username, uid, JSON attributes and
 * three dates) and stores it in one of two stream formats. In the strong format, the identity
 * comes from a claim signed by the auth service, which ProcessLogonCredentials checks. In the weak
 * format, the identity fields are stored and read back directly. Load and ProcessLogonCredentials
 * reset state through Invalidate before or during reading. Any failed check leaves the object
 * invalid, and Save and WriteServerSignedPublicClaim throw unless Valid is set. CreateWeakIdentity
 * needs Key to exist already, so Load or GenerateClaimCore must run before it.
 */
using System;
using System.Globalization;
using System.IO;
using Lansatia.Base;
using Lansatia.Base.Crypto;
using Encoding = System.Text.Encoding;

namespace Dornenor.Auth {
    public sealed class PrivateCredentials : IDisposable {
        public string Uid { get; private set; }
        public RsaPrivate Key { get; private set; }
        public string Username { get; private set; }
        public Blob Attributes { get; private set; }
       
        public DateTime LastUpdated { get; private set; }
        public DateTime LastLogin { get; private set; }
        public DateTime ExpireDate { get; private set; }

        public bool Valid { get; private set; }
        public bool Weak { get; private set; }

        private byte[] _keyData;
        private MemoryStream _serverSignedPublicClaim;

        /// <summary>
        /// Returns true for invalid or weak credentials, or when expiry falls within the configured
        /// window. With a window of 7 days, an ExpireDate 5 days ahead gives true and one 10 days
        /// ahead gives false.
        /// </summary>
        public bool SuggestRefreshCredentials() {
            if(!Valid) {
                return true;
            }
            if(Weak) {
                return true;
            }
            return ExpireDate <= DateTime.UtcNow.AddDays(AuthPublicConstants.SuggestRefreshIfExpiredWithinDays);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }   

        /// <summary>
        /// The leading version string picks the format. An unknown version leaves the object
        /// invalid with every field cleared.
        /// </summary>
        public void Load(Stream stream, RsaPublic authPublicKey) {
            Invalidate();
            var version = stream.ReadString();
            if(version == AuthPublicConstants.PrivateCredentialsVersion) {
                _keyData = stream.ReadBytes();
                Key = new RsaPrivate(_keyData);
                // Key must be assigned before this call, because ProcessLogonCredentials ends by
                // comparing the access token's public key with Key.PublicKey.
                ProcessLogonCredentials(stream.ReadSubStream(), authPublicKey);
                return;
            }

            // The weak branch runs no signature or expiry check, and its three dates stay at
            // DateTime.MinValue from Invalidate.
            if(version == AuthPublicConstants.PrivateCredentialsVersionWeak) {
                _keyData = stream.ReadBytes();
                Key = new RsaPrivate(_keyData);
                Username = stream.ReadString();
                Uid = stream.ReadString();
                Attributes = BlobAllocator.Blob(true);
                Attributes.ReadJson(stream.ReadString());

                Weak = true;
                Valid = true;
                return;
            }

            Invalidate();
        }

        /// <summary>
        /// Writes the same field order that Load reads for each version, so saved data can be
        /// loaded again.
        /// </summary>
        public void Save(Stream stream) {
            if(!Valid) {
                throw new Exception("Object not in valid state");
            }
            if(Weak) {
                stream.WriteString(AuthPublicConstants.PrivateCredentialsVersionWeak);
                stream.WriteBytes(_keyData);
                stream.WriteString(Username);
                stream.WriteString(Uid);
                stream.WriteString(Attributes.ToString());
                return;
            }

            stream.WriteString(AuthPublicConstants.PrivateCredentialsVersion);
            stream.WriteBytes(_keyData);
            stream.WriteSubStream(_serverSignedPublicClaim);
            // Rewinds the held claim stream so a later Save or WriteServerSignedPublicClaim can
            // copy it again from its start.
            _serverSignedPublicClaim.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Writes only the shareable part, which is the version plus identity fields or the signed
        /// claim, never the private key bytes. The result is wrapped as one sub-stream.
        /// </summary>
        public void WriteServerSignedPublicClaim(Stream stream) {
            if(!Valid) {
                throw new Exception("Object not in valid state");
            }
            var temp = new MemoryStream();
            if(Weak) {
                temp.WriteString(AuthPublicConstants.PrivateCredentialsVersionWeak);
                temp.WriteString(Username);
                temp.WriteString(Uid);
                temp.WriteString(Attributes.ToString());
            }
            else {
                temp.WriteString(AuthPublicConstants.PrivateCredentialsVersion);
                temp.WriteSubStream(_serverSignedPublicClaim);
                _serverSignedPublicClaim.Seek(0, SeekOrigin.Begin);
            }
            // Rewinds the buffer so WriteSubStream copies it from the beginning.
            temp.Seek(0, SeekOrigin.Begin);
            stream.WriteSubStream(temp);
        }

        /// <summary>
        /// Replaces any previous state with a freshly generated key pair. It passes an empty claim
        /// stream and the new key to Signature.SignSelf and returns the rewound access token
        /// stream.
        /// </summary>
        public MemoryStream GenerateClaimCore() {
            Invalidate();

            var gen = new RsaKeyGen();
            byte[] publicKey, privateKey;
            gen.GenerateKeyPair(out publicKey, out privateKey);
            Key = new RsaPrivate(privateKey);
            _keyData = privateKey;

            var claim = new MemoryStream();
            var accessToken = new MemoryStream();
            Signature.SignSelf(claim, Key, accessToken);
            accessToken.Seek(0, SeekOrigin.Begin);
            return accessToken;
        }

        /// <summary>
        /// Clears identity, dates, key and claim references. The attributes blob is deallocated and
        /// nulled here, so Dispose will not deallocate it a second time.
        /// </summary>
        public void Invalidate() {
            Valid = false;
            Weak = false;
            Username = null;
            Uid = null;
            if(Attributes!=null) {
                var blob = Attributes;
                Blob.Deallocate(ref blob);
                Attributes = null;
            }
            LastUpdated = DateTime.MinValue;
            LastLogin = DateTime.MinValue;
            ExpireDate = DateTime.MinValue;
            _serverSignedPublicClaim = null;
            Key = null;
        }

        /// <summary>
        /// Checks run in a fixed order: the auth signature, the claim version, username, uid and
        /// attributes, three dates, expiry, and finally the embedded self-signed token. The first
        /// failure invalidates the object and returns, leaving Valid false.
        /// </summary>
        public void ProcessLogonCredentials(MemoryStream credentials, RsaPublic authPublicKey) {
            _serverSignedPublicClaim = credentials;
            MemoryStream claim;
            if(!Signature.VerifyWithKey(_serverSignedPublicClaim, authPublicKey, out claim)) {
                Invalidate();
                return;
            }
            // Rewinds after verification so the stored stream can later be written out in full.
            _serverSignedPublicClaim.Seek(0, SeekOrigin.Begin);

            if(claim.ReadString() != AuthPublicConstants.ClaimVersion) {
                Invalidate();
                return;
            }

            Username = claim.ReadString();
            Uid = claim.ReadString();
            Attributes = BlobAllocator.Blob(true);
            var jsonAttributes = claim.ReadString();
            // An empty attributes string leaves the blob empty instead of being parsed.
            if(!jsonAttributes.IsNullOrEmpty()) {
                Attributes.ReadJson(jsonAttributes);
            }

            DateTime lastUpdated;
            // Dates must match the exact shared format under the invariant culture. They are
            // converted to UTC so that the expiry test can compare them with DateTime.UtcNow.
            if(!DateTime.TryParseExact(claim.ReadString(), AuthPublicConstants.DateTimeFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastUpdated)) {
                Invalidate();
                return;
            }
            LastUpdated = lastUpdated;

            DateTime lastLogin;
            if(!DateTime.TryParseExact(claim.ReadString(), AuthPublicConstants.DateTimeFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastLogin)) {
                Invalidate();
                return;
            }
            LastLogin = lastLogin;

            DateTime expireDate;
            if(!DateTime.TryParseExact(claim.ReadString(), AuthPublicConstants.DateTimeFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out expireDate)) {
                Invalidate();
                return;
            }
            ExpireDate = expireDate;
            // An expiry equal to the current time already counts as expired.
            if(DateTime.UtcNow >= ExpireDate) {
                Invalidate();
                return;
            }

            var accessToken = claim.ReadSubStream();
            RsaPublic publicKey;
            MemoryStream token;
            if(!Signature.VerifySelfSigned(accessToken, out publicKey, out token)) {
                Invalidate();
                return;
            }
            // Binds the signed claim to this private key, so a claim whose token was signed by a
            // different key is rejected.
            if(!ByteArrayEquality.Equals(publicKey.PublicKey, Key.PublicKey)) {
                Invalidate();
                return;
            }

            Valid = true;
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the stream, key and blob are freed only through an
        /// explicit Dispose.
        /// </summary>
        ~PrivateCredentials() {
            Dispose(false);
        }

        private void Dispose(bool disposing) {
            if(disposing) {
                if(_serverSignedPublicClaim != null) {
                    _serverSignedPublicClaim.Dispose();
                }
                if(Key != null) {
                    Key.Dispose();
                }
                if(Attributes != null) {
                    var blob = Attributes;
                    Blob.Deallocate(ref blob);
                }
            }
        }

        /// <summary>
        /// Throws if no key has been loaded or generated. The dates are set to MinValue, and Weak
        /// makes SuggestRefreshCredentials return true.
        /// </summary>
        public void CreateWeakIdentity(string username, string uid, string attributes) {
            if(Key == null) {
                throw new ObjectDisposedException("Object not correctly initialized.");
            }
            Username = username;
            Uid = uid;
            Attributes = BlobAllocator.Blob(true);
            Attributes.ReadJson(attributes);

            LastUpdated = DateTime.MinValue;
            LastLogin = DateTime.MinValue;
            ExpireDate = DateTime.MinValue;
            Valid = true;
            Weak = true;
        }
    }
}
