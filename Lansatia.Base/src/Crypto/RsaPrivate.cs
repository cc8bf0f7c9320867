using System;
using System.IO;
using System.Security.Cryptography;

namespace Lansatia.Base.Crypto
{
	/// <summary>
	/// An RSA key pair, read from the private CSP blob that RsaKeyGen.GenerateKeyPair gives (the
	/// form the credentials file stores).
	/// </summary>
	public sealed class RsaPrivate : IDisposable
	{
		private RSACryptoServiceProvider _rsa;

		public RsaPrivate(byte[] privateKey)
		{
			_rsa = RsaKeyGen.NewProvider(RsaKeyGen.KeySize);
			_rsa.ImportCspBlob(privateKey);
			PublicKey = _rsa.ExportCspBlob(false);
		}

		public byte[] PublicKey { get; }

		/// <summary>
		/// Decrypts input from its position to its end, as RsaPublic.Encrypt wrote it.
		/// </summary>
		public void Decrypt(MemoryStream input, MemoryStream output)
		{
			RsaBlocks.Decrypt(_rsa, input, output);
		}

		internal byte[] Sign(byte[] data)
		{
			return _rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		}

		public void Dispose()
		{
			_rsa?.Dispose();
			_rsa = null;
		}
	}
}
