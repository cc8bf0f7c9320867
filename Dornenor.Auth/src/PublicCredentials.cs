/*
 * Parses a credential record from a stream and exposes its user fields through validity flags. The
 * constructor reads a version string and takes one of two paths: a signed form whose payload must
 * verify against the auth key, carry the claim version, parse three timestamps, be unexpired and
 * hold a self-signed section, or a weak form that reads only name, id and attributes. Any failed
 * check calls Invalidate, which clears every property, so callers must test Valid before reading
 * fields. An unknown version throws.
 */
using System;
using System.Globalization;
using System.IO;
using Lansatia.Base;
using Lansatia.Base.Crypto;

namespace Dornenor.Auth {
    public sealed class PublicCredentials {

        public PublicCredentials(MemoryStream stream, RsaPublic authPublicKey, RsaPublic publicCredentialKeySecondChannel) {
            // Resetting first gives every property its cleared value, so an early return leaves no
            // partial state; Attributes is still null here, so nothing is deallocated.
            Invalidate();

            var version = stream.ReadString();

            if (version == AuthPublicConstants.PrivateCredentialsVersion) {
                var dataSubstream = stream.ReadSubStream();
                MemoryStream resultingStream;
                if (!Signature.VerifyWithKey(dataSubstream, authPublicKey, out resultingStream)) {
                    Invalidate();
                    return;
                }
                // The verified payload replaces the outer stream, so every later read comes from
                // signed content only.
                stream = resultingStream;
                version = stream.ReadString();

                if (version != AuthPublicConstants.ClaimVersion) {
                    Invalidate();
                    return;
                }

                Username = stream.ReadString();
                Uid = stream.ReadString();
                // The blob is allocated even when the attribute string is empty; a later failure
                // hands it to Blob.Deallocate through Invalidate.
                Attributes = BlobAllocator.Blob(true);

                var blob = stream.ReadString();
                if (!blob.IsNullOrEmpty()) {
                    Attributes.ReadJson(blob);
                }

                DateTime lastUpdatedTime;

                // Timestamps come in fixed order (updated, last login, expiry), parsed with the
                // invariant culture and converted to UTC; a malformed one invalidates the whole
                // record.
                if (!DateTime.TryParseExact(
                        stream.ReadString(),
                        AuthPublicConstants.DateTimeFormat,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal,
                        out lastUpdatedTime)) {
                    Invalidate();
                    return;
                }

                LastUpdated = lastUpdatedTime;

                DateTime lastLoginTime;
                if (!DateTime.TryParseExact(
                        stream.ReadString(),
                        AuthPublicConstants.DateTimeFormat,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal,
                        out lastLoginTime)) {
                    Invalidate();
                    return;
                }

                LastLogin = lastLoginTime;

                DateTime expireTime;
                if (!DateTime.TryParseExact(
                        stream.ReadString(),
                        AuthPublicConstants.DateTimeFormat,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal,
                        out expireTime)) {
                    Invalidate();
                    return;
                }

                ExpireDate = expireTime;
                // Equality counts as expired: an expiry equal to the current UTC time fails.
                if (DateTime.UtcNow >= ExpireDate) {
                    Invalidate();
                    return;
                }

                var publicCredentialSignedSubstream = stream.ReadSubStream();

                RsaPublic rsaPublic = null;
                try {
                    MemoryStream actualSignedStreamPublic;
                    // Verification yields the embedded public key; the finally disposes it on
                    // every exit, including the early returns inside the try.
                    if (!Signature.VerifySelfSigned(publicCredentialSignedSubstream, out rsaPublic, out actualSignedStreamPublic)) {
                        Invalidate();
                        return;
                    }

                    // With no second-channel key the comparison is skipped and only the
                    // self-signature is checked.
                    if (publicCredentialKeySecondChannel != null) {
                        if (!ByteArrayEquality.Equals(rsaPublic.PublicKey, publicCredentialKeySecondChannel.PublicKey)) {
                            Invalidate();
                            return;
                        }
                    }
                } finally {
                    if (rsaPublic != null) {
                        rsaPublic.Dispose();
                    }
                }

                Weak = false;
                Valid = true;

            } else if (version == AuthPublicConstants.PrivateCredentialsVersionWeak) {

                // The weak form has no signature, claim version or dates, so the three timestamps
                // stay at DateTime.MinValue from the initial reset.
                Username = stream.ReadString();
                Uid = stream.ReadString();
                Attributes = BlobAllocator.Blob(true);

                var blob = stream.ReadString();
                if (!blob.IsNullOrEmpty()) {
                    Attributes.ReadJson(blob);
                }

                Weak = true;
                Valid = true;

            } else {
                // Fields are cleared before throwing, though the caller never receives the object.
                Invalidate();

                throw new Exception("Unsupported credentials version");
            }
        }

        public void Dispose() {
            Invalidate();
        }

        public string Username { get; private set; }
        public string Uid { get; private set; }
        public Blob Attributes { get; private set; }
        public DateTime LastUpdated { get; private set; }
        public DateTime LastLogin { get; private set; }
        public DateTime ExpireDate { get; private set; }
        public bool Valid { get; private set; }
        public bool Weak { get; private set; }

        public void Invalidate() {
            Valid = false;
            Weak = false;
            Username = null;
            Uid = null;
            if (Attributes != null) {
                var attr = Attributes;
                // Deallocate takes a local by reference, so the property is cleared on its own
                // afterwards.
                Blob.Deallocate(ref attr);
                Attributes = null;
            }
            LastUpdated = DateTime.MinValue;
            LastLogin = DateTime.MinValue;
            ExpireDate = DateTime.MinValue;
        }

        public bool Premium() {
            // Reads the "premium" attribute, yielding false when it is absent.
            return Attributes.GetBool("premium", false);
        }
    }
}
