// Stand-in for LZ4Net.dll, the LZ4 wrapper the game shipped (not served). It hands the block work on
// to K4os.Compression.LZ4 and writes the chunk stream that Lansatia.Base's
// LZ4ToMemoryDecompressStream reads: per chunk a flags VarInt, the decoded length, for compressed
// chunks the encoded length, then the payload; a zero-length chunk ends the stream.
using System;
using System.IO;
using K4os.Compression.LZ4;

namespace LZ4Net
{
    public static class LZ4Codec
    {
        public static int Decode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            var decoded = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
            if (decoded != outputLength)
                throw new InvalidDataException("LZ4 block decoded to " + decoded + " bytes, expected " + outputLength);
            return decoded;
        }
    }

    /// <summary>The encoder's scratch state: a reusable block buffer.</summary>
    public sealed class LZ4EncodeContext
    {
        internal byte[] Target = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(Compression.ChunkSize)];
    }

    public static class LZ4EncodeContextAllocator
    {
        public static LZ4EncodeContext Allocate()
        {
            return new LZ4EncodeContext();
        }

        public static void Release(ref LZ4EncodeContext context)
        {
            context = null;
        }
    }

    public static class Compression
    {
        internal const int ChunkSize = 1 << 16;

        /// <summary>Compresses the rest of <paramref name="input"/> into <paramref name="output"/> as a chunk stream.</summary>
        public static void Compress(LZ4EncodeContext context, MemoryStream input, Stream output)
        {
            var source = input.GetBuffer();
            var offset = (int)input.Position;
            var end = (int)input.Length;
            while (offset < end)
            {
                var length = Math.Min(ChunkSize, end - offset);
                var encoded = K4os.Compression.LZ4.LZ4Codec.Encode(source, offset, length, context.Target, 0, context.Target.Length);
                if (encoded > 0 && encoded < length)
                {
                    WriteVarInt(output, 1);
                    WriteVarInt(output, (ulong)length);
                    WriteVarInt(output, (ulong)encoded);
                    output.Write(context.Target, 0, encoded);
                }
                else
                {
                    WriteVarInt(output, 0);
                    WriteVarInt(output, (ulong)length);
                    output.Write(source, offset, length);
                }
                offset += length;
            }
            input.Position = end;
            WriteVarInt(output, 0);
            WriteVarInt(output, 0);
        }

        private static void WriteVarInt(Stream output, ulong value)
        {
            while (value >= 128)
            {
                output.WriteByte((byte)(value | 128));
                value >>= 7;
            }
            output.WriteByte((byte)value);
        }
    }
}
