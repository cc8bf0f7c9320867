// Stand-in for the game's asset bundle (Dornenor.Core.AssetBundle): only its content hash, which the
// mod manager writes into package manifests and compares with installed files.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dornenor.Core
{
    public class AssetBundle
    {
        /// <summary>
        /// SHA-256 of everything from the stream's position to its end, as lowercase hex. Reads
        /// only forward, so a zip entry stream (not seekable) works; the stream is left open.
        /// </summary>
        public static string Hash(Stream stream)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(stream);
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }
    }
}
