using System.Security.Cryptography;

namespace Lansatia.Base.Crypto
{
	/// <summary>
	/// Makes RSA key pairs. Keys travel and are stored as CSP blobs: the public blob is what
	/// PublicKey gives, the private blob is what RsaPrivate reads (and the credentials file keeps).
	/// </summary>
	public sealed class RsaKeyGen
	{
		/// <summary>
		/// 1024 bits: Mono's managed key generation takes a fraction of a second at this size and
		/// one to several seconds at 2048, and a key is made for every session.
		/// </summary>
		public const int KeySize = 1024;

		public RsaPrivate GenerateKey()
		{
			GenerateKeyPair(out var publicKey, out var privateKey);
			return new RsaPrivate(privateKey);
		}

		public void GenerateKeyPair(out byte[] publicKey, out byte[] privateKey)
		{
			using (var rsa = NewProvider(KeySize))
			{
				privateKey = rsa.ExportCspBlob(true);
				publicKey = rsa.ExportCspBlob(false);
			}
		}

		internal static RSACryptoServiceProvider NewProvider(int keySize)
		{
			// An ephemeral key: nothing goes into a machine or user key store.
			return new RSACryptoServiceProvider(keySize) { PersistKeyInCsp = false };
		}
	}
}
