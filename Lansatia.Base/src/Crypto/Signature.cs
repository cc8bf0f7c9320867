using System;
using System.IO;

namespace Lansatia.Base.Crypto
{
	/// <summary>
	/// Signed messages. Key-signed: the data (VLQ length, bytes; it reads back as a sub-stream), then
	/// the signature (VLQ length, bytes). Self-signed: the signer's public key (VLQ length, bytes)
	/// first, then a key-signed message. Signatures are RSA PKCS#1 over SHA-256 of the data.
	/// </summary>
	public static class Signature
	{
		/// <summary>
		/// Signs data from its position to its end.
		/// </summary>
		public static void Sign(MemoryStream data, RsaPrivate key, MemoryStream output)
		{
			var bytes = data.ToByteArray();
			output.WriteBytes(bytes);
			output.WriteBytes(key.Sign(bytes));
		}

		public static void SignSelf(MemoryStream data, RsaPrivate key, MemoryStream output)
		{
			output.WriteBytes(key.PublicKey);
			Sign(data, key, output);
		}

		/// <summary>
		/// False when the signature does not match key (an empty key matches nothing) or the message
		/// is malformed; data is then null.
		/// </summary>
		public static bool VerifyWithKey(MemoryStream signed, RsaPublic key, out MemoryStream data)
		{
			data = null;
			try
			{
				var bytes = signed.ReadBytes();
				var signature = signed.ReadBytes();
				if (!key.Verify(bytes, signature))
					return false;
				data = new MemoryStream(bytes, 0, bytes.Length, true, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Verifies against the public key embedded in the message, which is handed back in key.
		/// </summary>
		public static bool VerifySelfSigned(MemoryStream signed, out RsaPublic key, out MemoryStream data)
		{
			key = null;
			data = null;
			try
			{
				key = new RsaPublic(signed.ReadBytes());
			}
			catch (Exception)
			{
				return false;
			}
			if (VerifyWithKey(signed, key, out data))
				return true;
			key.Dispose();
			key = null;
			return false;
		}

		/// <summary>
		/// Reads the data of a key-signed message without checking its signature, for a reader who
		/// must first learn from the data which key to check it with.
		/// </summary>
		public static void FetchUnverifiedDataFromKeySigned(MemoryStream signed, out MemoryStream data)
		{
			data = signed.ReadSubStream();
			signed.ReadBytes();
		}
	}
}
