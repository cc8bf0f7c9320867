using System;
using System.Globalization;
using System.IO;

namespace Lansatia.Base
{
    /// <summary>
    ///     Reads a compressed bundle: the magic and the entry count as VLQs, then per entry the
    ///     relative path (ReadString), the compressed size (VLQ) and the compressed bytes, the
    ///     decompressed size (VLQ) and that many bytes of decompressed data. SigBundle.Extract
    ///     reads the same layout and takes the compressed bytes as the entry's signature.
    /// </summary>
    public static class CompressBundle
    {
        private const long Magic = 4026777822L;


        public static void CheckMagic(long magic)
        {
            if (magic != Magic)
            {
                throw new Exception("While reading CompressBundle, got wrong magic: " + magic.ToString(CultureInfo.InvariantCulture));
            }
        }


        /// <summary>
        ///     Reads from the stream's current position; the entry whose path matches (ordinal),
        ///     with its compressed bytes as Data, or null when no entry has that path.
        /// </summary>
        public static Entry RetrieveEntry(string relativePath, Stream source)
        {
            CheckMagic(source.ReadVlq());

            var count = source.ReadVlq();
            for (var i = 0; i < count; i++)
            {
                var path = source.ReadString();
                var sizeC = source.ReadVlq();
                if (path != relativePath)
                {
                    source.Seek(sizeC, SeekOrigin.Current);
                    source.Seek(source.ReadVlq(), SeekOrigin.Current);
                    continue;
                }
                var compressed = new byte[sizeC];
                source.ReadFull(compressed, 0, compressed.Length);
                return new Entry(path, compressed);
            }

            return null;
        }


        public sealed class Entry
        {
            public readonly byte[] Data;
            public readonly string RelativePath;


            public Entry(string path, byte[] data)
            {
                RelativePath = path;
                Data = data;
            }
        }
    }
}
