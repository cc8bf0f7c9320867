// For the stand-ins of the game's servers: the binary wire format they share with Lansatia.Base's
// StreamExtensions (strings as an unsigned VLQ byte count, highest 7-bit group first, then UTF-8).
using System;
using System.IO;
using System.Text;

namespace Dornenor.Services
{
    public static class Wire
    {
        public static ulong ReadVlqu(Stream stream)
        {
            ulong result = 0;
            for (var i = 0; i < 9; ++i)
            {
                var b = stream.ReadByte();
                if (b == -1)
                    break;
                result = (result << 7) | (byte)(b & 0x7F);
                if ((b & 0x80) == 0)
                    return result;
            }
            throw new EndOfStreamException("Unexpected end while reading a VLQ.");
        }

        public static void WriteVlqu(Stream stream, ulong value)
        {
            var groups = 1;
            for (var v = value >> 7; v != 0; v >>= 7)
                ++groups;
            for (var i = groups - 1; i > 0; --i)
                stream.WriteByte((byte)((value >> (i * 7)) & 0x7F | 0x80));
            stream.WriteByte((byte)(value & 0x7F));
        }

        public static string ReadString(Stream stream)
        {
            var length = ReadVlqu(stream);
            if (length > (ulong)(stream.Length - stream.Position))
                throw new EndOfStreamException("String runs past the end of the message.");
            var data = new byte[length];
            stream.Read(data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }

        public static void WriteString(Stream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            WriteVlqu(stream, (ulong)data.Length);
            stream.Write(data, 0, data.Length);
        }
    }
}
