// Stand-in for the game's audio codec in its core library (Dornenor.dll). The game's own encoding is
// not part of this project: Encode checks the RIFF/WAVE header and passes the sound data (the
// payload of the "data" chunk) on unchanged.
using System;
using System.IO;
using System.Text;

namespace Dornenor
{
    public static class CustomWaveCoder
    {
        /// <summary>
        /// The sound data of a .wav file, in a stream at position 0 whose buffer is exposable
        /// (GetBuffer). Throws InvalidDataException on a file that is not RIFF/WAVE or has no data chunk.
        /// </summary>
        public static MemoryStream Encode(MemoryStream wave)
        {
            var bytes = wave.ToArray();
            if (bytes.Length < 12 || Tag(bytes, 0) != "RIFF" || Tag(bytes, 8) != "WAVE")
                throw new InvalidDataException("Not a RIFF/WAVE file");
            // Chunks follow the header: a 4-byte id, a little-endian 4-byte size, the payload,
            // padded to an even length.
            var offset = 12;
            while (offset + 8 <= bytes.Length)
            {
                var size = BitConverter.ToInt32(bytes, offset + 4);
                if (size < 0 || size > bytes.Length - offset - 8)
                    throw new InvalidDataException("Wave chunk runs past the end of the file");
                if (Tag(bytes, offset) == "data")
                {
                    var sound = new MemoryStream(size);
                    sound.Write(bytes, offset + 8, size);
                    sound.Position = 0;
                    return sound;
                }
                offset += 8 + size + (size & 1);
            }
            throw new InvalidDataException("Wave file has no data chunk");
        }

        private static string Tag(byte[] bytes, int offset)
        {
            return Encoding.ASCII.GetString(bytes, offset, 4);
        }
    }
}
