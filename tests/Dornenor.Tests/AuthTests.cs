using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Dornenor.Auth;
using Dornenor.Services;
using Lansatia.Base;
using Lansatia.Base.Crypto;
using Xunit;

namespace Dornenor.Tests
{
    [Collection("Server addresses and windows")]
    public class AuthTests
    {
        [Fact]
        public void LauncherCallsGetTheStandInsAnswersOrStopAtTheEmptyAuthKey()
        {
            var dir = TestPaths.NewTempDir();
            var host = AuthPublicConstants.AuthServerHost;
            var port = FreePort();
            using (var server = new AuthServer(port))
            {
                server.Start();
                AuthPublicConstants.AuthServerHost = "http://127.0.0.1:" + port;
                try
                {
                    string error;
                    using (var auth = new LauncherAuth(dir))
                    {
                        // No credentials: the claim check stops it before sending.
                        Assert.False(auth.ValidateLoginClaimWithAuthServer(out error));
                        Assert.Equal("Please re-enter login details.", error);
                        // The stand-in holds no accounts.
                        Assert.False(auth.PasswordResetRequest("Ann@Example.org", out error));
                        Assert.Equal("Account not found.", error);
                        Assert.False(auth.PasswordResetRequestByUid("uid-1", out error));
                        Assert.Equal("Account not found.", error);
                        // The licence server refuses every product key.
                        Assert.False(auth.ClaimDornenorKey("uid-1", "AAAA-BBBB-CCCC", out error));
                        Assert.Equal("DornenorKey is not valid.", error);
                        // The password hash is encrypted to AuthPublicKey, which is empty: stopped before sending.
                        var login = Assert.Throws<CryptographicException>(() => auth.Login("ann@example.org", "secret1", out error));
                        Assert.Contains("public key is empty", login.Message);
                        var create = Assert.Throws<CryptographicException>(() => auth.CreateAccount("ann", "ann@example.org", "secret1", "AAAA-BBBB-CCCC", out error));
                        Assert.Contains("public key is empty", create.Message);
                    }
                    // A weak identity is sent for validation; the stand-in issued no claim, and the credentials drop.
                    WriteWeakCredentials(dir, "ann", "uid-1");
                    using (var auth = new LauncherAuth(dir))
                    {
                        Assert.True(auth.ValidCredentials());
                        Assert.False(auth.ValidateLoginClaimWithAuthServer(out error));
                        Assert.Equal("Please re-enter login details.", error);
                        Assert.False(auth.ValidCredentials());
                    }
                }
                finally
                {
                    AuthPublicConstants.AuthServerHost = host;
                }
            }
        }

        [Fact]
        public void StoredCredentialsLoadBackAndLogOutRemovesThem()
        {
            var dir = TestPaths.NewTempDir();
            var file = Path.Combine(dir, AuthPublicConstants.PrivateCredentialsFilename);
            WriteWeakCredentials(dir, "ann", "uid-1");
            using (var auth = new LauncherAuth(dir))
            {
                File.Delete(file);
                auth.StoreCredentials();
            }
            using (var auth = new LauncherAuth(dir))
            {
                Assert.True(auth.ValidCredentials());
                Assert.Equal("ann", auth.Username);
                Assert.Equal("uid-1", auth.Uid);
                Assert.False(auth.PremiumAccount());
                auth.LogOut();
                Assert.False(File.Exists(file));
                Assert.False(auth.ValidCredentials());
            }
        }

        [Fact]
        public void ClaimSignedByAnotherKeyIsRefusedAtTheClaimSignatureCheck()
        {
            var gen = new RsaKeyGen();
            using (var other = gen.GenerateKey())
            using (var client = gen.GenerateKey())
            {
                var claim = new MemoryStream();
                claim.WriteString(AuthPublicConstants.ClaimVersion);
                claim.WriteString("ann");
                claim.WriteString("uid-1");
                claim.WriteString("{\"premium\":true}");
                var now = DateTime.UtcNow;
                claim.WriteString(now.ToString("o", CultureInfo.InvariantCulture));
                claim.WriteString(now.ToString("o", CultureInfo.InvariantCulture));
                claim.WriteString(now.AddDays(30).ToString("o", CultureInfo.InvariantCulture));
                var token = new MemoryStream();
                Signature.SignSelf(new MemoryStream(), client, token);
                token.Position = 0;
                claim.WriteSubStream(token);
                claim.Position = 0;
                var signed = new MemoryStream();
                Signature.Sign(claim, other, signed);

                foreach (var authKey in new[] { AuthPublicConstants.AuthPublicKey, client.PublicKey })
                {
                    var message = new MemoryStream();
                    message.WriteString(AuthPublicConstants.PrivateCredentialsVersion);
                    signed.Position = 0;
                    message.WriteSubStream(signed);
                    message.Position = 0;
                    using (var key = new RsaPublic(authKey))
                    {
                        var credentials = new PublicCredentials(message, key, null);
                        Assert.False(credentials.Valid);
                        Assert.Null(credentials.Username);
                    }
                }
            }
        }

        [Fact]
        public void HandshakeGivesTheServerTheClientsWeakCredentials()
        {
            var dir = TestPaths.NewTempDir();
            WriteWeakCredentials(dir, "ann", "uid-1");
            using (var client = new ClientAuth(dir))
            using (var server = new GameServerAuth())
            {
                Assert.False(client.HasFullClaim());
                var handshake2 = server.Handshake2(client.Handshake1());
                var handshake3 = client.Handshake3(handshake2);
                var credentials = server.HandshakeFinal(handshake3);
                Assert.True(credentials.Valid);
                Assert.True(credentials.Weak);
                Assert.Equal("ann", credentials.Username);
                Assert.Equal("uid-1", credentials.Uid);
            }
        }

        [Fact]
        public void SignatureVerifiesOnlyWithItsKeyAndUnchangedData()
        {
            var gen = new RsaKeyGen();
            using (var key = gen.GenerateKey())
            using (var own = new RsaPublic(key.PublicKey))
            using (var other = new RsaPublic(gen.GenerateKey().PublicKey))
            {
                var signed = new MemoryStream();
                Signature.Sign(new MemoryStream(new byte[] { 1, 2, 3, 4 }), key, signed);
                signed.Position = 0;
                Assert.True(Signature.VerifyWithKey(signed, own, out var data));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, data.ToArray());
                signed.Position = 0;
                Assert.False(Signature.VerifyWithKey(signed, other, out data));
                var changed = signed.ToArray();
                changed[2] ^= 1;
                Assert.False(Signature.VerifyWithKey(new MemoryStream(changed), own, out data));
            }
        }

        [Fact]
        public void TwoKilobytesEncryptAndDecryptWhole()
        {
            var plain = new byte[2048];
            new Random(7).NextBytes(plain);
            using (var key = new RsaKeyGen().GenerateKey())
            using (var publicKey = new RsaPublic(key.PublicKey))
            {
                var encrypted = new MemoryStream();
                publicKey.Encrypt(new MemoryStream(plain), encrypted);
                encrypted.Position = 0;
                var decrypted = new MemoryStream();
                key.Decrypt(encrypted, decrypted);
                Assert.Equal(plain, decrypted.ToArray());
            }
        }

        /// <summary>A weak (unsigned) identity in the stored-credentials file, as PrivateCredentials saves it.</summary>
        internal static void WriteWeakCredentials(string dir, string username, string uid)
        {
            using (var credentials = new PrivateCredentials())
            {
                credentials.GenerateClaimCore();
                credentials.CreateWeakIdentity(username, uid, "{}");
                var ms = new MemoryStream();
                credentials.Save(ms);
                File.WriteAllBytes(Path.Combine(dir, AuthPublicConstants.PrivateCredentialsFilename), ms.ToArray());
            }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
