using System;
using System.IO;
using System.Security.Cryptography;

namespace Lansatia.Base.Crypto
{
	/// <summary>
	/// An RSA public key (its CSP blob). An empty blob is kept as "no key": encrypting to it throws,
	/// and no signature verifies against it.
	/// </summary>
	public sealed class RsaPublic : IDisposable
	{
		private RSACryptoServiceProvider _rsa;

		public RsaPublic(byte[] publicKey)
		{
			PublicKey = (byte[])publicKey.Clone();
			if (PublicKey.Length == 0)
				return;
			_rsa = RsaKeyGen.NewProvider(RsaKeyGen.KeySize);
			_rsa.ImportCspBlob(PublicKey);
		}

		public byte[] PublicKey { get; }

		/// <summary>
		/// Encrypts input from its position to its end, in as many RSA blocks as it takes.
		/// </summary>
		public void Encrypt(MemoryStream input, MemoryStream output)
		{
			if (_rsa == null)
				throw new CryptographicException("Cannot encrypt: the RSA public key is empty (no key to encrypt to).");
			RsaBlocks.Encrypt(_rsa, input, output);
		}

		internal bool Verify(byte[] data, byte[] signature)
		{
			// An empty key verifies nothing.
			return _rsa != null && _rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		}

		public void Dispose()
		{
			_rsa?.Dispose();
			_rsa = null;
		}
	}

	/// <summary>
	/// Data longer than one block: the plain text is cut into pieces that fit one OAEP block each,
	/// and every piece becomes one cipher block of the key's full length.
	/// </summary>
	internal static class RsaBlocks
	{
		// OAEP with SHA-1 takes 2 * 20 + 2 bytes of each block.
		private const int OaepOverhead = 42;

		public static void Encrypt(RSACryptoServiceProvider rsa, MemoryStream input, MemoryStream output)
		{
			var plain = input.ToByteArray();
			var piece = rsa.KeySize / 8 - OaepOverhead;
			for (var offset = 0; offset < plain.Length; offset += piece)
			{
				var block = new byte[Math.Min(piece, plain.Length - offset)];
				Buffer.BlockCopy(plain, offset, block, 0, block.Length);
				var cipher = rsa.Encrypt(block, true);
				output.Write(cipher, 0, cipher.Length);
			}
		}

		public static void Decrypt(RSACryptoServiceProvider rsa, MemoryStream input, MemoryStream output)
		{
			var cipher = input.ToByteArray();
			var blockLength = rsa.KeySize / 8;
			if (cipher.Length % blockLength != 0)
				throw new CryptographicException("Encrypted data is not a whole number of RSA blocks.");
			for (var offset = 0; offset < cipher.Length; offset += blockLength)
			{
				var block = new byte[blockLength];
				Buffer.BlockCopy(cipher, offset, block, 0, blockLength);
				var plain = rsa.Decrypt(block, true);
				output.Write(plain, 0, plain.Length);
			}
		}
	}
}
