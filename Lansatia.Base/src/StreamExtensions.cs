using Newtonsoft.Json;
using Lansatia.Base.Platform;
using System;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;

namespace Lansatia.Base
{
    public static class StreamExtensions
    {
        const int _DefaultBufferSize = 4096;

        public static string ReadAllText(this Stream stream)
        {
            using (var reader = new StreamReader(new DoNotDisposeStream(stream), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public static byte[] ReadAllBytes(this Stream stream)
        {
            // Remainder needs a seekable stream, and the cast limits the result to int.MaxValue
            // bytes.
            var length = (int)stream.Remainder();
            var result = new byte[length];
            stream.ReadFull(result, 0, length);
            return result;
        }

        public static void WriteText(this Stream stream, string text)
        {
            // No byte order mark is emitted, and invalid surrogates throw instead of being
            // replaced. WriteLine appends a line terminator.
            using (var writer = new StreamWriter(new DoNotDisposeStream(stream), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)))
                writer.WriteLine(text);
        }

        // Use for communication, not local storage!
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static void ReadFull(this Stream stream, byte[] buffer, int offset, int length)
        {
            // Read may return fewer bytes than asked, so the loop continues until all length bytes
            // arrive, and end of stream before that throws.
            while (length > 0)
            {
                var bytesRead = stream.Read(buffer, offset, length);
                if (bytesRead == 0)
                    throw new EndOfStreamException();
                else if (bytesRead < 0 || bytesRead > length)
                    throw new Exception("Read returned unexpected value " + bytesRead);
                length -= bytesRead;
                offset += bytesRead;
            }
        }

        // Use for communication, not local storage!
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static void ReadFull(this BinaryReader stream, byte[] buffer, int offset, int length)
        {
            while (length > 0)
            {
                var bytesRead = stream.Read(buffer, offset, length);
                if (bytesRead == 0)
                    throw new EndOfStreamException();
				else if (bytesRead < 0 || bytesRead > length)
                    throw new Exception("Read returned unexpected value " + bytesRead);
                length -= bytesRead;
                offset += bytesRead;
            }
        }

        // Use for communication, not local storage!
        // Doesn't throw EOF.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static int ReadTillEnd(this Stream stream, byte[] buffer, int offset, int length)
        {
            // Unlike ReadFull, end of stream stops the loop quietly, and the return value is the
            // number of bytes actually read. It can be less than length.
            int result = 0;
            while (length > 0)
            {
                var bytesRead = stream.Read(buffer, offset, length);
                if (bytesRead == 0)
                    return result;
                else if (bytesRead < 0 || bytesRead > length)
                    throw new Exception("Read returned unexpected value " + bytesRead);
                length -= bytesRead;
                offset += bytesRead;
                result += bytesRead;
            }
            return result;
        }

        public static void ReadFull(this Stream source, Stream destination, int length)
        {
            // Data is moved through a fixed 4096-byte buffer in blocks of at most the remaining
            // length.
            byte[] buffer = new byte[_DefaultBufferSize];

            while (length > 0)
            {
                var blockLength = Math.Min(_DefaultBufferSize, length);

                var bytesRead = source.Read(buffer, 0, blockLength);
                if (bytesRead == 0)
                    throw new EndOfStreamException();
                else if (bytesRead < 0 || bytesRead > length)
                    throw new Exception("Read returned unexpected value " + bytesRead);
                destination.Write(buffer, 0, bytesRead);
                length -= bytesRead;
            }
        }

        // Use for local storage, not communication!
        public static void WriteVlq(this Stream stream, long value)
        {
            // NOTE: This is signed, see type of value
            // NOTE: This is also not a standard VLQ, given that it starts from the LSB rather than the MSB.
            if (value < 0)
                value  = ((-(value + 1L)) << 1) | 1;
            else value <<= 1;

            var uvalue = (ulong)value;

            // This counts how many 7-bit groups the mapped value needs. For 0 the loop never runs,
            // so the count is 0 and only the final byte below is written.
            int bitsNeeded = 0;
            while (uvalue != 0)
            {
                ++bitsNeeded;
                uvalue >>= 7;
            }

            uvalue = (ulong)value;
            // The highest group goes out first, with 0x80 set to mean more bytes follow. For
            // example, 300 maps to 600, which is written as 0x84 (600 >> 7 = 4) and then 0x58 (600
            // & 0x7F = 88).
            for (int i = bitsNeeded - 1; i > 0; --i)
                stream.WriteByte((byte)((uvalue >> (i * 7)) & 0x7F | 0x80));

            // The last byte carries the lowest 7 bits with the continuation bit clear, which is
            // how the reader knows the number has ended.
            stream.WriteByte((byte)(uvalue & 0x7F));
        }

        // Use for local storage, not communication!
        public static void WriteVlq(this MemoryStream stream, long value)
        {
            // NOTE: This is signed, see type of value
            // NOTE: This is also not a standard VLQ, given that it starts from the LSB rather than the MSB.
            if (value < 0)
                value  = ((-(value + 1L)) << 1) | 1;
            else value <<= 1;

            var uvalue = (ulong)value;

            int bitsNeeded = 0;
            while (uvalue != 0)
            {
                ++bitsNeeded;
                uvalue >>= 7;
            }

            uvalue = (ulong)value;
            for (int i = bitsNeeded - 1; i > 0; --i)
                stream.WriteByte((byte)((uvalue >> (i * 7)) & 0x7F | 0x80));

            stream.WriteByte((byte)(uvalue & 0x7F));
        }

        /// <summary>
        /// This counts the 7-bit groups of the zigzag-mapped value, the same count the writers use.
        /// </summary>
        public static int VlqByteCount(long value)
        {
            int result = 0;

            // NOTE: This is signed, see type of value
            // NOTE: This is also not a standard VLQ, given that it starts from the LSB rather than the MSB.
            if (value < 0)
                value = ((-(value + 1L)) << 1) | 1;
            else value <<= 1;

            var uvalue = (ulong)value;

            while (uvalue != 0)
            {
                ++result;
                uvalue >>= 7;
            }

            return result;
        }

        public static int VlqByteCount(this Stream stream, long value)
        {
            return VlqByteCount(value);
        }

        // Use for local storage, not communication!
        public static void WriteVlq(this Stream stream, long value, byte[] buffer)
        {
            // NOTE: This is signed, see type of value
            // NOTE: This is also not a standard VLQ, given that it starts from the LSB rather than the MSB.
            if (value < 0)
                value = ((-(value + 1L)) << 1) | 1;
            else value <<= 1;

            var uvalue = (ulong)value;

            int bitsNeeded = 0;
            while (uvalue != 0)
            {
                ++bitsNeeded;
                uvalue >>= 7;
            }

            uvalue = (ulong)value;
            for (int i = bitsNeeded - 1; i > 0; --i)
            {
                buffer[0] = (byte)((uvalue >> (i * 7)) & 0x7F | 0x80);
                stream.Write(buffer, 0, 1);
            }

            buffer[0] = (byte)(uvalue & 0x7F);
            stream.Write(buffer, 0, 1);
        }

        static void VlqEOF()
        {
            throw new Exception("Unexpected EOF while reading vlq.");
        }

        // Use for local storage, not communication!
        public static long ReadVlq(this Stream stream)
        {
            // Each byte shifts the previous bits up by 7, mirroring the writer's
            // highest-group-first order. Nothing limits the number of bytes read, so a long run of
            // bytes with the high bit set shifts the earlier bits out of the result.
            ulong result = 0;
            int bit;
            do
            {
                bit = stream.ReadByte();
                if (bit == -1)
                    VlqEOF();
                result = (result << 7) | (byte)(bit & 0x7F);
            } while ((bit & 0x80) != 0);
            // This undoes the zigzag mapping: an odd value is negative, so 5 gives -(5 >> 1) - 1 =
            // -3, and an even value is halved, so 600 gives 300.
            if ((result & 1) == 1)
                return -(long)(result >> 1) - 1;
            return (long)(result >> 1);
        }

        /// <summary>
        /// This overload reads through ReadByte(stream, buffer1), so buffer1 needs at least one
        /// element.
        /// </summary>
        public static long ReadVlq(this Stream stream, byte[] buffer1)
        {
            ulong result = 0;
            int bit;
            do
            {
                bit = ReadByte(stream, buffer1);
                if (bit == -1)
                    VlqEOF();
                result = (result << 7) | (byte)(bit & 0x7F);
            } while ((bit & 0x80) != 0);
            if ((result & 1) == 1)
                return -(long)(result >> 1) - 1;
            return (long)(result >> 1);
        }

        /// <summary>
        /// This is the non-throwing form. At end of stream it returns false and sets output to 0,
        /// even when bytes of a started number were already consumed.
        /// </summary>
        public static bool ReadVlq(this Stream stream, byte[] buffer1, out long output)
        {
            ulong result = 0;
            int bit;
            do
            {
                bit = ReadByte(stream, buffer1);
                if (bit == -1)
                {
                    output = 0;
                    return false;
                }
                result = (result << 7) | (byte)(bit & 0x7F);
            } while ((bit & 0x80) != 0);
            if ((result & 1) == 1)
                output = -(long)(result >> 1) - 1;
            else
                output = (long)(result >> 1);

            return true;
        }

        public static long ReadVlq(this MemoryStream stream)
        {
            ulong result = 0;
            int bit;
            do
            {
                bit = stream.ReadByte();
                if (bit == -1)
                    VlqEOF();
                result = (result << 7) | (byte)(bit & 0x7F);
            } while ((bit & 0x80) != 0);
            if ((result & 1) == 1)
                return -(long)(result >> 1) - 1;
            return (long)(result >> 1);
        }

        /// <summary>
        /// The unsigned form has no zigzag step. The value is split straight into 7-bit groups,
        /// highest first, and 0 becomes the single byte 0x00.
        /// </summary>
        public static void WriteVlqu(this Stream stream, ulong value)
        {
            var uvalue = (ulong)value;

            int bitsNeeded = 0;
            while (uvalue != 0)
            {
                ++bitsNeeded;
                uvalue >>= 7;
            }

            // The shifts are applied to the original value, because uvalue was reduced to 0 by the
            // counting loop above.
            for (int i = bitsNeeded - 1; i > 0; --i)
                stream.WriteByte((byte)((value >> (i * 7)) & 0x7F | 0x80));

            stream.WriteByte((byte)(value & 0x7F));
        }

        public static void WriteVlqu(this MemoryStream stream, ulong value)
        {
            var uvalue = (ulong)value;

            int bitsNeeded = 0;
            while (uvalue != 0)
            {
                ++bitsNeeded;
                uvalue >>= 7;
            }

            for (int i = bitsNeeded - 1; i > 0; --i)
                stream.WriteByte((byte)((value >> (i * 7)) & 0x7F | 0x80));

            stream.WriteByte((byte)(value & 0x7F));
        }

        // Use for local storage, not communication!
        public static void WriteVlqu(this Stream stream, ulong value, byte[] buffer)
        {
            var uvalue = (ulong)value;

            int bitsNeeded = 0;
            while (uvalue != 0)
            {
                ++bitsNeeded;
                uvalue >>= 7;
            }

            for (int i = bitsNeeded - 1; i > 0; --i)
            {
                buffer[0] = (byte)((value >> (i * 7)) & 0x7F | 0x80);
                stream.Write(buffer, 0, 1);
            }

            buffer[0] = (byte)(value & 0x7F);
            stream.Write(buffer, 0, 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        // Use for local storage, not communication!
        public static ulong ReadVlqu(this Stream stream)
        {
            ulong result = 0;
            // The read is capped at 9 bytes, which is 63 bits of payload. A number still
            // continuing after the ninth byte, or a stream that ends early, reaches VlqEOF.
            for (int i = 0; i < 9; ++i)
            {
                int bit = stream.ReadByte();
                if (bit == -1)
                    break;
                result = (result << 7) | (byte)(bit & 0x7F);
                if ((bit & 0x80) == 0)
                    return result;
            }
            VlqEOF();
            // This line is never reached because VlqEOF always throws. It is there only to satisfy
            // the compiler's return-path check.
            return 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        // Use for local storage, not communication!
        public static ulong ReadVlqu(this MemoryStream stream)
        {
            ulong result = 0;
            for (int i = 0; i < 9; ++i)
            {
                int bit = stream.ReadByte();
                if (bit == -1)
                    break;
                result = (result << 7) | (byte)(bit & 0x7F);
                if ((bit & 0x80) == 0)
                    return result;
            }
            VlqEOF();
            return 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static int ReadByte(this Stream stream, byte[] buffer1)
        {
            var bytesRead = stream.Read(buffer1, 0, 1);
            if (bytesRead == 0)
                return -1;
            return buffer1[0];
        }

        // Use for local storage, not communication!
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static ulong ReadVlqu(this Stream stream, byte[] buffer1)
        {
            ulong result = 0;
            for (int i = 0; i < 9; ++i)
            {
                int bit = ReadByte(stream, buffer1);
                if (bit == -1)
                    break;
                result = (result << 7) | (byte)(bit & 0x7F);
                if ((bit & 0x80) == 0)
                    return result;
            }
            VlqEOF();
            return 0;
        }

        // Use for local storage, not communication!
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static uint ReadVlquUint(this Stream stream)
        {
            uint result = 0;
            // The read is capped at 5 bytes, which is 35 bits of payload. Shifting into a uint
            // discards any bits above 32.
            for (int i = 0; i < 5; ++i)
            {
                int bit = stream.ReadByte();
                if (bit == -1)
                    break;
                result = (result << 7) | (byte)(bit & 0x7F);
                if ((bit & 0x80) == 0)
                    return result;
            }
            VlqEOF();
            return 0;
        }


        // Use for local storage, not communication!
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static uint ReadVlquUint(this MemoryStream stream)
        {
            uint result = 0;
            for (int i = 0; i < 5; ++i)
            {
                int bit = stream.ReadByte();
                if (bit == -1)
                    break;
                result = (result << 7) | (byte)(bit & 0x7F);
                if ((bit & 0x80) == 0)
                    return result;
            }
            VlqEOF();
            return 0;
        }

        // Use for local storage, not communication!
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static uint ReadVlquUint(this Stream stream, byte[] buffer1)
        {
            uint result = 0;
            for (int i = 0; i < 5; ++i)
            {
                int bit = ReadByte(stream, buffer1);
                if (bit == -1)
                    break;
                result = (result << 7) | (byte)(bit & 0x7F);
                if ((bit & 0x80) == 0)
                    return result;
            }
            VlqEOF();
            return 0;
        }

        /// <summary>
        /// The double's IEEE bit pattern is written as a little-endian 64-bit integer.
        /// </summary>
        public static void WriteDouble(this Stream stream, double value)
        {
            var v = BitConverter.DoubleToInt64Bits(value);
            WriteLong(stream, v);
        }

        /// <summary>
        /// The buffer is grown to at least position + 8, and Seek moves the position past the slot;
        /// subtracting 8 gives the slot's start. The value is then stored in host byte order
        /// straight into GetBuffer(), which throws if the stream's buffer is not exposable.
        /// </summary>
        public unsafe static void WriteDouble(this MemoryStream stream, double value)
        {
            var position = stream.Position;
            if (stream.Length - position < 8)
                stream.SetLength(position + 8);
            
            // Seek returns the new position, which is the end of the 8-byte slot, so 8 is
            // subtracted to get its start.
            var seekOffset = stream.Seek(8 + position, SeekOrigin.Begin) - 8;

            var buffer = stream.GetBuffer();
            fixed (byte* target = &buffer[seekOffset])
                *((double*)target) = value;
        }

        public static double ReadDouble(this Stream stream)
        {
            var l = ReadLong(stream);
            return BitConverter.Int64BitsToDouble(l);
        }

        public static double ReadDouble(this MemoryStream stream)
        {
            var l = ReadLong(stream);
            return BitConverter.Int64BitsToDouble(l);
        }

        /// <summary>
        /// This reinterprets the float's bits as a uint without changing them, so NaN payloads and
        /// -0 survive the round trip.
        /// </summary>
        unsafe public static uint FloatToUInt32Bits(float value)
        {
            return *(uint*)&value;
        }

        unsafe public static float UInt32BitsToFloat(uint value)
        {
            return *(float*)&value;
        }

        public static void WriteFloat(this Stream stream, float value)
        {
            WriteUInt(stream, FloatToUInt32Bits(value));
        }

        public static void WriteFloat(this MemoryStream stream, float value)
        {
            WriteUInt(stream, FloatToUInt32Bits(value));
        }

        public static float ReadFloat(this Stream stream, byte[] buffer4)
        {
            return UInt32BitsToFloat(ReadUInt(stream, buffer4));
        }

        public static float ReadFloat(this MemoryStream stream)
        {
            return UInt32BitsToFloat(ReadUInt(stream));
        }

        /// <summary>
        /// Big-endian order puts the most significant byte first, so 0x01020304 is written as 01 02
        /// 03 04.
        /// </summary>
        public static void WriteIntBE(this Stream stream, int value)
        {
            var bytes = new byte[4];
            bytes[0] = (byte)((value >> 24) & 0x000000FF);
            bytes[1] = (byte)((value >> 16) & 0x000000FF);
            bytes[2] = (byte)((value >> 8) & 0x000000FF);
            bytes[3] = (byte)(value & 0x000000FF);
            stream.Write(bytes, 0, 4);
        }

        public static int ReadIntBE(this Stream stream)
        {
            var result = 0;
            var bytes = new byte[4];
            ReadFull(stream, bytes, 0, 4);
            // The bytes are combined most significant first. The final shift reaches bit 24 of an
            // int, so a first byte of 0x80 or more yields a negative value.
            result = (int)bytes[0];
            result = result << 8 | (int)bytes[1];
            result = result << 8 | (int)bytes[2];
            result = result << 8 | (int)bytes[3];
            return result;
        }

        public static void WriteUIntBE(this Stream stream, uint value)
        {
            var bytes = new byte[4];
            bytes[0] = (byte)((value >> 24) & 0x000000FF);
            bytes[1] = (byte)((value >> 16) & 0x000000FF);
            bytes[2] = (byte)((value >> 8) & 0x000000FF);
            bytes[3] = (byte)(value & 0x000000FF);
            stream.Write(bytes, 0, 4);
        }

        public static uint ReadUIntBE(this Stream stream)
        {
            uint result = 0;
            var bytes = new byte[4];
            ReadFull(stream, bytes, 0, 4);
            result = (uint)bytes[0];
            result = result << 8 | (uint)bytes[1];
            result = result << 8 | (uint)bytes[2];
            result = result << 8 | (uint)bytes[3];
            return result;
        }

        public static void WriteULongBE(this Stream stream, ulong value)
        {
            var bytes = new byte[8];
            bytes[0] = (byte)((value >> 56) & 0x00000000000000FF);
            bytes[1] = (byte)((value >> 48) & 0x00000000000000FF);
            bytes[2] = (byte)((value >> 40) & 0x00000000000000FF);
            bytes[3] = (byte)((value >> 32) & 0x00000000000000FF);
            bytes[4] = (byte)((value >> 24) & 0x00000000000000FF);
            bytes[5] = (byte)((value >> 16) & 0x00000000000000FF);
            bytes[6] = (byte)((value >> 8) & 0x00000000000000FF);
            bytes[7] = (byte)(value & 0x00000000000000FF);
            stream.Write(bytes, 0, 8);
        }

        public static ulong ReadULongBE(this Stream stream)
        {
            ulong result = 0;
            var bytes = new byte[8];
            ReadFull(stream, bytes, 0, 8);
            result = (ulong)bytes[0];
            result = result << 8 | (ulong)bytes[1];
            result = result << 8 | (ulong)bytes[2];
            result = result << 8 | (ulong)bytes[3];
            result = result << 8 | (ulong)bytes[4];
            result = result << 8 | (ulong)bytes[5];
            result = result << 8 | (ulong)bytes[6];
            result = result << 8 | (ulong)bytes[7];

            return result;
        }

        public static void WriteLongBE(this Stream stream, long value)
        {
            var bytes = new byte[8];
            // The value is cast to ulong before shifting so the shift is logical, not
            // sign-extending. After masking only the low byte is kept, so both shift kinds give
            // the same bytes.
            bytes[0] = (byte)(((ulong)value >> 56) & 0x00000000000000FF);
            bytes[1] = (byte)(((ulong)value >> 48) & 0x00000000000000FF);
            bytes[2] = (byte)(((ulong)value >> 40) & 0x00000000000000FF);
            bytes[3] = (byte)(((ulong)value >> 32) & 0x00000000000000FF);
            bytes[4] = (byte)(((ulong)value >> 24) & 0x00000000000000FF);
            bytes[5] = (byte)(((ulong)value >> 16) & 0x00000000000000FF);
            bytes[6] = (byte)(((ulong)value >> 8) & 0x00000000000000FF);
            bytes[7] = (byte)(value & 0x00000000000000FF);
            stream.Write(bytes, 0, 8);
        }

        public static long ReadLongBE(this Stream stream)
        {
            long result = 0;
            var bytes = new byte[8];
            ReadFull(stream, bytes, 0, 8);
            result = (long)bytes[0];
            result = result << 8 | (long)bytes[1];
            result = result << 8 | (long)bytes[2];
            result = result << 8 | (long)bytes[3];
            result = result << 8 | (long)bytes[4];
            result = result << 8 | (long)bytes[5];
            result = result << 8 | (long)bytes[6];
            result = result << 8 | (long)bytes[7];

            return result;
        }

        /// <summary>
        /// Little-endian order puts the least significant byte first, so 0x01020304 is written as
        /// 04 03 02 01.
        /// </summary>
        public static void WriteInt(this Stream stream, int value)
        {
            var bytes = new byte[4];
            bytes[3] = (byte)((value >> 24) & 0x000000FF);
            bytes[2] = (byte)((value >> 16) & 0x000000FF);
            bytes[1] = (byte)((value >> 8) & 0x000000FF);
            bytes[0] = (byte)(value & 0x000000FF);
            stream.Write(bytes, 0, 4);
        }

        public static void WriteInt(this Stream stream, int value, byte[] buffer4)
        {
            buffer4[3] = (byte)((value >> 24) & 0x000000FF);
            buffer4[2] = (byte)((value >> 16) & 0x000000FF);
            buffer4[1] = (byte)((value >> 8) & 0x000000FF);
            buffer4[0] = (byte)(value & 0x000000FF);
            stream.Write(buffer4, 0, 4);
        }

        /// <summary>
        /// This uses the same grow, skip and store-in-place pattern as WriteDouble(MemoryStream).
        /// The int is stored in host byte order, unlike the explicit little-endian Stream overload.
        /// </summary>
        public unsafe static void WriteInt(this MemoryStream stream, int value)
        {
            if (stream.Length - stream.Position < 4)
                stream.SetLength(stream.Position + 4);
            var written = stream.Seek(4 + stream.Position, SeekOrigin.Begin) - 4;
            fixed (byte* ptr = &stream.GetBuffer()[written])
                *((int*)ptr) = value;
        }

        public unsafe static void WriteInt16(this MemoryStream stream, short value)
        {
            if (stream.Length - stream.Position < 2)
                stream.SetLength(stream.Position + 2);
            var written = stream.Seek(2 + stream.Position, SeekOrigin.Begin) - 2;
            fixed (byte* ptr = &stream.GetBuffer()[written])
                *((short*)ptr) = value;
        }

        public unsafe static void WriteUInt16(this MemoryStream stream, ushort value)
        {
            if (stream.Length - stream.Position < 2)
                stream.SetLength(stream.Position + 2);
            var written = stream.Seek(2 + stream.Position, SeekOrigin.Begin) - 2;
            fixed (byte* ptr = &stream.GetBuffer()[written])
                *((ushort*)ptr) = value;
        }

        public static int ReadInt(this Stream stream)
        {
            var bytes = new byte[4];
            ReadFull(stream, bytes, 0, 4);
            // The bytes are read in little-endian order, matching WriteInt(Stream).
            return bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
        }

        // Avoids any allocations if the stream actually has enough data available
        public static int ReadInt(this Stream stream, byte[] buffer4)
        {
            ReadFull(stream, buffer4, 0, 4);
            return buffer4[0] | (buffer4[1] << 8) | (buffer4[2] << 16) | (buffer4[3] << 24);
        }

        static void UnexpectedEOF()
        {
            throw new Exception("Unexpected end of stream.");
        }

        /// <summary>
        /// Position is advanced before the bytes are decoded; pos still marks where they start. The
        /// length check covers the 4 bytes read from the buffer.
        /// </summary>
        public unsafe static int ReadInt(this MemoryStream stream)
        {
            if (stream.Remainder() < 4)
                UnexpectedEOF();
            var pos = stream.Seek(0, SeekOrigin.Current);
            stream.Position += 4;
            fixed (byte* bytes = &stream.GetBuffer()[pos])
                return *(bytes) | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
        }

        public unsafe static short ReadInt16(this MemoryStream stream)
        {
            if (stream.Remainder() < 2)
                UnexpectedEOF();
            var pos = stream.Seek(0, SeekOrigin.Current);
            stream.Position += 2;
            fixed (byte* bytes = &stream.GetBuffer()[pos])
                return (short)(*(bytes) | (bytes[1] << 8));
        }

        public static void WriteUInt(this Stream stream, uint value)
        {
            var bytes = new byte[4];
            bytes[3] = (byte)((value >> 24) & 0x000000FF);
            bytes[2] = (byte)((value >> 16) & 0x000000FF);
            bytes[1] = (byte)((value >> 8) & 0x000000FF);
            bytes[0] = (byte)(value & 0x000000FF);
            stream.Write(bytes, 0, 4);
        }

        public unsafe static void WriteUInt(this MemoryStream stream, uint value)
        {
            if (stream.Length - stream.Position < 4)
                stream.SetLength(stream.Position + 4);
            var written = stream.Seek(4 + stream.Position, SeekOrigin.Begin) - 4;
            fixed (byte* ptr = &stream.GetBuffer()[written])
                *((int*)ptr) = (int)value;
        }

        public static uint ReadUInt(this Stream stream, byte[] buffer4)
        {
            ReadFull(stream, buffer4, 0, 4);
            return (uint)(buffer4[0] | (buffer4[1] << 8) | (buffer4[2] << 16) | (buffer4[3] << 24));
        }

        public unsafe static uint ReadUInt(this MemoryStream stream)
        {
            if (stream.Remainder() < 4)
                UnexpectedEOF();
            // Seek returns the position after the skip, so subtracting 4 gives the start of the
            // value.
            var pos = stream.Seek(4, SeekOrigin.Current);
            pos -= 4;
            fixed (byte* bytes = &stream.GetBuffer()[pos])
                return (uint)(*(bytes) | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        public static void WriteULong(this Stream stream, ulong value)
        {
            var bytes = new byte[8];
            bytes[7] = (byte)((value >> 56) & 0x00000000000000FF);
            bytes[6] = (byte)((value >> 48) & 0x00000000000000FF);
            bytes[5] = (byte)((value >> 40) & 0x00000000000000FF);
            bytes[4] = (byte)((value >> 32) & 0x00000000000000FF);
            bytes[3] = (byte)((value >> 24) & 0x00000000000000FF);
            bytes[2] = (byte)((value >> 16) & 0x00000000000000FF);
            bytes[1] = (byte)((value >> 8) & 0x00000000000000FF);
            bytes[0] = (byte)(value & 0x00000000000000FF);
            stream.Write(bytes, 0, 8);
        }

        public static void WriteULong(this Stream stream, ulong value, byte[] eightBuffer)
        {
            eightBuffer[7] = (byte)((value >> 56) & 0x00000000000000FF);
            eightBuffer[6] = (byte)((value >> 48) & 0x00000000000000FF);
            eightBuffer[5] = (byte)((value >> 40) & 0x00000000000000FF);
            eightBuffer[4] = (byte)((value >> 32) & 0x00000000000000FF);
            eightBuffer[3] = (byte)((value >> 24) & 0x00000000000000FF);
            eightBuffer[2] = (byte)((value >> 16) & 0x00000000000000FF);
            eightBuffer[1] = (byte)((value >> 8) & 0x00000000000000FF);
            eightBuffer[0] = (byte)(value & 0x00000000000000FF);
            stream.Write(eightBuffer, 0, 8);
        }

        public unsafe static void WriteULong(this MemoryStream stream, ulong value)
        {
            if (stream.Length - stream.Position < 8)
                stream.SetLength(stream.Position + 8);
            var written = stream.Seek(8 + stream.Position, SeekOrigin.Begin) - 8;
            fixed (byte* ptr = &stream.GetBuffer()[written])
                *((long*)ptr) = (long)value;
        }

        public static ulong ReadULong(this Stream stream)
        {
            var bytes = new byte[8];
            ReadFull(stream, bytes, 0, 8);
            return (ulong)bytes[0] | ((ulong)bytes[1] << 8) | ((ulong)bytes[2] << 16) | ((ulong)bytes[3] << 24) | ((ulong)bytes[4] << 32) | ((ulong)bytes[5] << 40) | ((ulong)bytes[6] << 48) | ((ulong)bytes[7] << 56);
        }

        public static ulong ReadULong(this Stream stream, byte[] eightBuffer)
        {
            ReadFull(stream, eightBuffer, 0, 8);
            return (ulong)eightBuffer[0] | ((ulong)eightBuffer[1] << 8) | ((ulong)eightBuffer[2] << 16) | ((ulong)eightBuffer[3] << 24) | ((ulong)eightBuffer[4] << 32) | ((ulong)eightBuffer[5] << 40) | ((ulong)eightBuffer[6] << 48) | ((ulong)eightBuffer[7] << 56);
        }

        public unsafe static ulong ReadULong(this MemoryStream stream)
        {
            // This overload throws EndOfStreamException, while its sibling MemoryStream readers
            // throw through UnexpectedEOF.
            if (stream.Remainder() < 8)
                throw new EndOfStreamException();
            var pos = stream.Seek(0, SeekOrigin.Current);
            stream.Position += 8;
            fixed (byte* bytes = &stream.GetBuffer()[pos])
                return (ulong)bytes[0] | ((ulong)bytes[1] << 8) | ((ulong)bytes[2] << 16) | ((ulong)bytes[3] << 24) | ((ulong)bytes[4] << 32) | ((ulong)bytes[5] << 40) | ((ulong)bytes[6] << 48) | ((ulong)bytes[7] << 56);
        }

        public static void WriteLong(this Stream stream, long value)
        {
            var bytes = new byte[8];
            bytes[7] = (byte)(((ulong)value >> 56) & 0x00000000000000FF);
            bytes[6] = (byte)(((ulong)value >> 48) & 0x00000000000000FF);
            bytes[5] = (byte)(((ulong)value >> 40) & 0x00000000000000FF);
            bytes[4] = (byte)(((ulong)value >> 32) & 0x00000000000000FF);
            bytes[3] = (byte)(((ulong)value >> 24) & 0x00000000000000FF);
            bytes[2] = (byte)(((ulong)value >> 16) & 0x00000000000000FF);
            bytes[1] = (byte)(((ulong)value >> 8) & 0x00000000000000FF);
            bytes[0] = (byte)(value & 0x00000000000000FF);
            stream.Write(bytes, 0, 8);
        }

        public unsafe static void WriteLong(this MemoryStream stream, long value)
        {
            if (stream.Length - stream.Position < 8)
                stream.SetLength(stream.Position + 8);
            var written = stream.Seek(8 + stream.Position, SeekOrigin.Begin) - 8;
            fixed (byte* ptr = &stream.GetBuffer()[written])
                *((long*)ptr) = value;
        }

        public static void WriteLong(this Stream stream, long value, byte[] eightBuffer)
        {
            eightBuffer[7] = (byte)(((ulong)value >> 56) & 0x00000000000000FF);
            eightBuffer[6] = (byte)(((ulong)value >> 48) & 0x00000000000000FF);
            eightBuffer[5] = (byte)(((ulong)value >> 40) & 0x00000000000000FF);
            eightBuffer[4] = (byte)(((ulong)value >> 32) & 0x00000000000000FF);
            eightBuffer[3] = (byte)(((ulong)value >> 24) & 0x00000000000000FF);
            eightBuffer[2] = (byte)(((ulong)value >> 16) & 0x00000000000000FF);
            eightBuffer[1] = (byte)(((ulong)value >> 8) & 0x00000000000000FF);
            eightBuffer[0] = (byte)(value & 0x00000000000000FF);
            stream.Write(eightBuffer, 0, 8);
        }

        public static long ReadLong(this Stream stream)
        {
            var bytes = new byte[8];
            ReadFull(stream, bytes, 0, 8);
            return (long)((ulong)(bytes[0]) | ((ulong)bytes[1] << 8) | ((ulong)bytes[2] << 16) | ((ulong)bytes[3] << 24) |
                    ((ulong)bytes[4] << 32) | ((ulong)bytes[5] << 40) | ((ulong)bytes[6] << 48) | ((ulong)bytes[7] << 56));
        }

        public unsafe static long ReadLong(this MemoryStream stream)
        {
            if (stream.Remainder() < 8)
                UnexpectedEOF();
            var pos = stream.Seek(0, SeekOrigin.Current);
            stream.Position += 8;
            fixed (byte* bytes = &stream.GetBuffer()[pos])
                return (long)((ulong)(bytes[0]) | ((ulong)bytes[1] << 8) | ((ulong)bytes[2] << 16) | ((ulong)bytes[3] << 24) |
                    ((ulong)bytes[4] << 32) | ((ulong)bytes[5] << 40) | ((ulong)bytes[6] << 48) | ((ulong)bytes[7] << 56));
        }

        public static void WriteBool(this Stream stream, bool b)
        {
            stream.WriteByte((byte)(b ? 1 : 0));
        }

        public static void WriteBool(this MemoryStream stream, bool b)
        {
            stream.WriteByte((byte)(b ? 1 : 0));
        }

        /// <summary>
        /// Any non-zero byte reads as true; the writers only emit 0 or 1.
        /// </summary>
        public static bool ReadBool(this Stream stream)
        {
            return stream.ReadByteThrowEof() != 0;
        }

        public static bool ReadBool(this MemoryStream stream)
        {
            return stream.ReadByteThrowEof() != 0;
        }

        public static byte ReadByteThrowEof(this Stream stream)
        {
            var result = stream.ReadByte();
            if (result == -1)
                throw new EndOfStreamException();
            return (byte)result;
        }

        public static byte ReadByteThrowEof(this MemoryStream stream)
        {
            var result = stream.ReadByte();
            if (result == -1)
                throw new EndOfStreamException();
            return (byte)result;
        }

        /// <summary>
        /// The string is written as a VLQU byte count followed by UTF-8 bytes, with no terminator.
        /// The count is in bytes, not chars.
        /// </summary>
        public static void WriteString(this Stream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            WriteVlqu(stream, (ulong)data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The length prefix is written first, then the stream is grown and the UTF-8 bytes are
        /// encoded directly into its buffer at the old position.
        /// </summary>
        public unsafe static void WriteString(this MemoryStream stream, string value)
        {
            var chars = value.ToCharArray();
            var len = Encoding.UTF8.GetByteCount(chars);
            WriteVlqu(stream, (ulong)len);
            if (stream.Length < stream.Position + len)
                stream.SetLength(stream.Position + len);
            var pos = stream.Seek(0, SeekOrigin.Current);
            // Position is moved past the string before encoding into the buffer. pos keeps the
            // start offset that GetBytes writes to.
            stream.Position += len;
            Encoding.UTF8.GetBytes(chars, 0, chars.Length, stream.GetBuffer(), (int)pos);
        }

        /// <summary>
        /// Embedded zero bytes are rejected because the reader side treats the first 0 as the end
        /// of the string.
        /// </summary>
        public static void WriteStringZeroTerminated(this Stream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            for (int i = 0; i < data.Length; ++i)
                if (data[i] == 0)
                    throw new Exception("Cannot send a string containing a nul byte as a zero terminated string.");
            stream.Write(data, 0, data.Length);
            stream.WriteByte(0);
        }

        public static void WriteStringZeroTerminated(this MemoryStream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            for (int i = 0; i < data.Length; ++i)
                if (data[i] == 0)
                    throw new Exception("Cannot send a string containing a nul byte as a zero terminated string.");
            stream.Write(data, 0, data.Length);
            stream.WriteByte(0);
        }

        /// <summary>
        /// The string is encoded with WideCharToMultiByte into the caller's buffer using code page
        /// 65001. A zero result, for example from a buffer that is too small, falls back to
        /// Encoding.UTF8, so the prefix always matches the bytes written.
        /// </summary>
        public static void WriteString(this Stream stream, string value, byte[] oneb, byte[] buffer)
        {
            // An empty string is written as a single 0 length byte without calling the encoder.
            if (value.Length == 0)
            {
                WriteVlqu(stream, 0, oneb);
                return;
            }

            var len = Lansatia.Base.Platform.MemOps.WideCharToMultiByte(65001u, 0u, value, value.Length, buffer, buffer.Length, IntPtr.Zero, IntPtr.Zero);
            if (len == 0)
            {
                var data = Encoding.UTF8.GetBytes(value);
                WriteVlqu(stream, (ulong)data.Length, oneb);
                stream.Write(data, 0, data.Length);
                return;
            }
            WriteVlqu(stream, (ulong)len, oneb);
            stream.Write(buffer, 0, len);
        }

        public static string ReadString(this Stream stream)
        {
            // The length comes from a VLQU of up to 9 bytes, and an array of that many bytes is
            // allocated before any data is read.
            var len = ReadVlqu(stream);
            var data = new byte[len];
            ReadFull(stream, data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }

        public unsafe static string ReadString(this MemoryStream stream)
        {
            // The string is decoded straight from the stream's buffer at the current position, and
            // only then is the position advanced.
            var len = (int)ReadVlqu(stream);
            var pos = stream.Seek(0, SeekOrigin.Current);
            var result = Encoding.UTF8.GetString(stream.GetBuffer(), (int)pos, len);
            stream.Position += len;
            return result;
        }

        public static byte[] ToByteArray(this Stream stream)
        {
            // This reads everything from the current position to the end; the stream must support
            // Length.
            var length = stream.Length - stream.Position;
            var data = new byte[length];
            ReadFull(stream, data, 0, (int)length);
            return data;
        }

        public static MemoryStream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // leaveOpen is true so disposing the writer does not close the returned stream. The
            // stream is rewound so callers read from the start.
            using (var writer = new StreamWriter(stream, Encoding.UTF8, 512, true))
            {
                writer.Write(s);
                writer.Flush();
            }
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public static MemoryStream FromByteArray(byte[] data)
        {
            // Writing into a fresh, growable MemoryStream keeps GetBuffer() usable on the result,
            // which the MemoryStream helpers here rely on.
            var result = new MemoryStream();
            result.Write(data, 0, data.Length);
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }

        public static void WriteBytes(this Stream stream, byte[] bytes)
        {
            // The block is written as a VLQU length prefix followed by the raw bytes, which is the
            // form ReadBytes and ReadSubStream expect.
            WriteVlqu(stream, (uint)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteBytes(this MemoryStream stream, byte[] bytes)
        {
            WriteVlqu(stream, (uint)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteBytes(this Stream stream, byte[] bytes, int offset, int length)
        {
            WriteVlqu(stream, (uint)length);
            stream.Write(bytes, offset, length);
        }

        public static void WriteBytes(this MemoryStream stream, byte[] bytes, int offset, int length)
        {
            WriteVlqu(stream, (ulong)length);
            stream.Write(bytes, offset, length);
        }


        public static byte[] ReadBytes(this Stream stream)
        {
            var len = ReadVlqu(stream);
            var data = new byte[len];
            ReadFull(stream, data, 0, data.Length);
            return data;
        }

        public static byte[] ReadBytes(this MemoryStream stream)
        {
            var len = ReadVlqu(stream);

            var data = new byte[len];
            ReadFull(stream, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// The remaining length is written before the copy, so data must be seekable and positioned
        /// at the start of the part to send.
        /// </summary>
        public static void WriteSubStream(this Stream stream, Stream data)
        {
            WriteVlqu(stream, (ulong)(data.Length - data.Position));
            EfficientCopyTo(data, stream);
        }

        public static void WriteSubStream(this MemoryStream stream, MemoryStream data)
        {
            WriteVlqu(stream, (ulong)(data.Length - data.Position));
            data.CopyToMemoryStream(stream);
        }

        /// <summary>
        /// buffer serves both for the prefix bytes and as the copy chunk, so it needs at least one
        /// element. Its size sets the chunk length.
        /// </summary>
        public static void WriteSubStream(this Stream stream, Stream data, byte[] buffer)
        {
            WriteVlqu(stream, (ulong)(data.Length - data.Position), buffer);
            int bytesRead;

            while ((bytesRead = data.Read(buffer, 0, buffer.Length)) != 0)
                stream.Write(buffer, 0, bytesRead);
        }

        public static MemoryStream ReadSubStream(this Stream stream)
        {
            var len = ReadVlqu(stream);
            var data = new byte[len];
            ReadFull(stream, data, 0, data.Length);
            // The MemoryStream constructor is called with writable = true and publiclyVisible =
            // true, so GetBuffer() works on the returned stream.
            return new MemoryStream(data, 0, data.Length, true, true);
        }

        public static MemoryStream ReadSubStream(this MemoryStream stream)
        {
            var len = ReadVlqu(stream);
            var data = new byte[len];
            ReadFull(stream, data, 0, data.Length);
            return new MemoryStream(data, 0, data.Length, true, true);
        }

        public static void ReadSubStream(this Stream stream, Stream result)
        {
            var len = ReadVlqu(stream);
            // The nested block is copied straight into result without an intermediate array.
            EfficientCopyTo(stream, result, (int)len);
        }

        public static void ReadSubStream(this MemoryStream stream, MemoryStream result)
        {
            var len = ReadVlqu(stream);
            CopyToMemoryStream(stream, result, (int)len);
        }

        /// <summary>
        /// These bytes are copied to unmanaged memory. target must hold at least length bytes, and
        /// the source position advances by length.
        /// </summary>
        unsafe public static void ReadBinary(this MemoryStream source, void* target, int length)
        {
            if (length == 0)
                return;

            var position = source.Position;

            if (source.Length - position < length)
                throw new Exception("Source stream too short for a read of " + length + " " + source.Length + " " + position);

            // Seek returns the position after the skip, so subtracting length gives the start of
            // the block.
            var pos = (int)source.Seek(length, SeekOrigin.Current) - length;

            var buf = source.GetBuffer();
            fixed (byte* b = &buf[0])
                MemOps.Copy(b, pos, buf.Length, 1, target, 0, length, 1, length);
        }

        /// <summary>
        /// The stream is grown when needed, length bytes are copied from source at the current
        /// position, and the position is advanced past them.
        /// </summary>
        unsafe public static void WriteBinary(this MemoryStream target, void* source, int length)
        {
            if (length == 0)
                return;

            if (target.Length - target.Position < length)
                target.SetLength(target.Position + length);

            int position = (int)target.Seek(0, SeekOrigin.Current);

            var buf = target.GetBuffer();

            fixed (byte* dst = &buf[0])
                MemOps.Copy(source, 0, length, 1, dst, position, buf.Length, 1, length);

            // target.Position is still at the start of the block here, so this seeks to start +
            // length.
            target.Seek(length + target.Position, SeekOrigin.Begin);
        }

        // NOTE: This ends up filling the target, not just what got written
        // It is more efficient that way (One copy instead of two), but it also means the filled amount is off
        // Make sure you don't use MotherBuffer.Length or stream.Length after this (buffer = stream.buffer, length=stream.length!)
        // Or you will break things (Well, at least data serialized after this.)
        unsafe public static void WriteUtf8StringRaw(this MemoryStream target, string text, int utf8length)
        {
            // utf8length must equal the UTF-8 byte count of text; only that many bytes are
            // reserved and skipped.
            if (target.Length - target.Position < utf8length)
                target.SetLength(target.Position + utf8length);

            int position = (int)target.Seek(0, SeekOrigin.Current);

            Encoding.UTF8.GetBytes(text, 0, text.Length, target.GetBuffer(), position);
            target.Seek(utf8length + target.Position, SeekOrigin.Begin);
        }

        public static void WriteBlob(this Stream stream, Blob value)
        {
            using (var ms = new MemoryStream())
            {
                // The blob is serialized to JSON in memory first, so its length is known for the
                // substream prefix. The position is reset so the whole JSON is copied.
                value.SaveJsonStream(ms);
                ms.Position = 0;
                WriteSubStream(stream, ms);
            }
        }

        public static Blob ReadBlob(this Stream stream)
        {
            var ms = ReadSubStream(stream);
            // The blob is created through BlobAllocator and then filled from the length-prefixed
            // JSON read by ReadSubStream.
            var blob = BlobAllocator.Blob(true);
            blob.LoadJsonStream(ms);
            return blob;
        }

        public static long Remainder(this Stream stream)
        {
            return stream.Length - stream.Position;
        }

        // NOTE: Copies the buffer of the source stream
        public static MemoryStream CloneMemoryStream(this MemoryStream stream)
        {
            int length = (int)stream.Length;

            if (length == 0)
                return new MemoryStream(0);

            // Seek to Begin returns 0, so the copy always covers the whole stream from its start.
            // It also leaves the source stream's position at 0.
            int srcOfs = (int)stream.Seek(0, SeekOrigin.Begin);

            var fromBuffer = stream.GetBuffer();

            var result = new MemoryStream(length);
            // SetLength makes the copied bytes part of the clone's length. The clone's position is
            // left at 0.
            result.SetLength(length);

            var targetBuffer = result.GetBuffer();
            Array.Copy(fromBuffer, srcOfs, targetBuffer, 0, length);

            return result;
        }

        public static void CopyToMemoryStream(this MemoryStream stream, MemoryStream target)
        {
            // A stream cannot be copied onto itself here, because the source and target positions
            // would be moved by the same seeks.
            if (stream == target)
                throw new Exception("Cannot copy a memorystream to itself.");
            // Only the bytes from the current position onward are copied. Both streams' positions
            // advance by that length.
            int length = (int)(stream.Length - stream.Position);
            int srcOfs = (int)stream.Seek(0, SeekOrigin.Current);

            // The target is grown or truncated to end exactly at position + length.
            target.SetLength(target.Position + length);

            int offset = (int)target.Seek(0, SeekOrigin.Current);
            target.Seek(length, SeekOrigin.Current);
            stream.Seek(length, SeekOrigin.Current);

            if (length != 0)
            {
                var targetBuffer = target.GetBuffer();
                var fromBuffer = stream.GetBuffer();

                Array.Copy(fromBuffer, srcOfs, targetBuffer, offset, length);
            }
        }

        /// <summary>
        /// A seekable source is read straight into the target's buffer in a loop, because Read may
        /// return fewer bytes than asked for.
        /// </summary>
        public static void CopyToMemoryStream(this Stream stream, MemoryStream target)
        {
            if (stream.CanSeek)
            {
                var length = (int)(stream.Length - stream.Position);
                if (target.Remainder() < length)
                    target.SetLength(target.Position + length);
                int offset = (int)target.Seek(0, SeekOrigin.Current);
                var targetBuffer = target.GetBuffer();
                while (length > 0)
                {
                    var read = stream.Read(targetBuffer, offset, length);
                    if (read <= 0)
                        throw new EndOfStreamException("Source stream ended before requested number of bytes were read");
                    offset += read;
                    length -= read;
                    target.Position += read;
                }
            }
            else
                stream.CopyTo(target); //.NET 4.0 and above.. Should be pretty fast.
        }

        /// <summary>
        /// Exactly length bytes are read into the target's buffer at its position. The method
        /// throws if the source ends first, and it advances the target's position as it goes.
        /// </summary>
        public static void CopyToMemoryStream(this Stream stream, MemoryStream target, int length)
        {
            var mlength = target.Length;
            var mposition = target.Position;
            if (mlength - mposition < length)
                target.SetLength(mposition + length);

            int offset = (int)target.Seek(0, SeekOrigin.Current);
            var targetBuffer = target.GetBuffer();
            while (length > 0)
            {
                var read = stream.Read(targetBuffer, offset, length);
                if (read <= 0)
                    throw new EndOfStreamException("Source stream ended before requested number of bytes were read");
                offset += read;
                length -= read;
                target.Position += read;
            }
        }

        /// <summary>
        /// The stream is grown so that length bytes fit at the current position. The buffer and
        /// offset are handed to the caller to fill, and the position is advanced past the reserved
        /// bytes before they are filled.
        /// </summary>
        public static void PrepareReadIntoMemoryStream(this MemoryStream stream, int length, out byte[] target, out int offset)
        {
            var mlength = stream.Length;
            var mposition = stream.Position;
            if (mlength - mposition < length)
                try
                {
                    stream.SetLength(mposition + length);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to change memorystream size, length:" + length + " position:" + mposition + " capacity:" + stream.Capacity, e);
                }

            offset = (int)stream.Seek(0, SeekOrigin.Current);
            target = stream.GetBuffer();
            stream.Position += length;
        }

        public static void MemoryStreamCopyTo(this MemoryStream stream, Stream target)
        {
            int length = (int)(stream.Length - stream.Position);
            MemoryStreamCopyTo(stream, target, length);
        }

        /// <summary>
        /// The bytes are written to target straight from the source's buffer, and the source's
        /// position advances by length.
        /// </summary>
        public static void MemoryStreamCopyTo(this MemoryStream stream, Stream target, int length)
        {
            if (length == 0)
                return;
            var position = (int)stream.Seek(0, SeekOrigin.Current);
            stream.Seek(length, SeekOrigin.Current);
            var targetBuffer = stream.GetBuffer();
            target.Write(targetBuffer, position, length);
        }

        /// <summary>
        /// Both streams are read in 64 KB chunks with ReadTillEnd, which only returns a short count
        /// at end of stream, so chunk sizes line up unless the lengths differ.
        /// </summary>
        unsafe public static bool EqualContent(Stream stream1, Stream stream2)
        {
            const int ChunkSize = 64 * 1024;
            var buffer1 = new byte[ChunkSize];
            var buffer2 = new byte[ChunkSize];
            fixed (byte* b1 = buffer1)
            fixed (byte* b2 = buffer2)
                while (true)
                {
                    var read1 = stream1.ReadTillEnd(buffer1, 0, ChunkSize);
                    var read2 = stream2.ReadTillEnd(buffer2, 0, ChunkSize);
                    if (read1 != read2)
                        return false;
                    // Both streams ended at the same point with every chunk equal.
                    if (read1 == 0)
                        return true;

                    if (MemOps.memcmp(b1, b2, read1) != 0)
                        return false;
                }
        }

        /// <summary>
        /// This compares the whole of both buffers from offset 0 over Length. pos1 and pos2 always
        /// come out as 0, and the current positions do not affect the result.
        /// </summary>
        unsafe public static bool EqualContent(MemoryStream a, MemoryStream b)
        {
            var length = a.Length;
            if (length != b.Length)
                return false;

            if (length == 0)
                return true;

            var buf1 = a.GetBuffer();
            var pos1 = a.Seek(0, SeekOrigin.Current) - a.Position;

            var buf2 = b.GetBuffer();
            var pos2 = b.Seek(0, SeekOrigin.Current) - b.Position;

            fixed (byte* ptr1 = &buf1[pos1])
            fixed (byte* ptr2 = &buf2[pos2])
                return MemOps.memcmp(ptr1, ptr2, length) == 0;
        }


        // This should be slightly more efficient than Stream.CopyTo
        public static void EfficientCopyTo(this Stream from, Stream to)
        {
            // The fastest path is chosen by the concrete types: direct buffer copies when either
            // side is a MemoryStream, and a chunked loop otherwise.
            var source = from as MemoryStream;
            var target = to as MemoryStream;

            if (source != null)
            {
                if (target != null)
                {
                    source.CopyToMemoryStream(target);
                    return;
                }
                MemoryStreamCopyTo(source, to);
                return;
            }
            if (target != null)
            {
                CopyToMemoryStream(from, target);
                return;
            }

            var buffer = new byte[_DefaultBufferSize]; // do not shrink (it makes the function slower for small streams) or lower the buffer size
            int bytesRead;
            while ((bytesRead = from.Read(buffer, 0, buffer.Length)) != 0)
                to.Write(buffer, 0, bytesRead);
        }

        /// <summary>
        /// Exactly length bytes are copied. The method throws EndOfStreamException if the source
        /// ends first.
        /// </summary>
        public static void EfficientCopyTo(this Stream from, Stream to, int length)
        {
            var source = from as MemoryStream;
            var target = to as MemoryStream;

            if (source != null)
            {
                if (target != null)
                {
                    CopyToMemoryStream(source, target, length);
                    return;
                }
                MemoryStreamCopyTo(source, to, length);
                return;
            }
            if (target != null)
            {
                CopyToMemoryStream(from, target, length);
                return;
            }

            var buffer = new byte[_DefaultBufferSize]; // do not shrink (it makes the function slower for small streams) or lower the buffer size
            int bytesRead;
            int remaining = length;
            while (remaining > 0)
            {
                var wanted = buffer.Length;
                if (wanted > remaining)
                    wanted = remaining;

                bytesRead = from.Read(buffer, 0, wanted);
                if (bytesRead <= 0)
                    throw new EndOfStreamException();
                to.Write(buffer, 0, bytesRead);
                remaining -= bytesRead;
            }
        }


        /// <summary>
        /// After writing, this turns the stream around for reading: length is cut to the written
        /// amount and position returns to 0. For example, 10 bytes written gives Length 10 and
        /// Position 0.
        /// </summary>
        public static void Flip(this MemoryStream buffer)
        {
            var position = buffer.Position;
            buffer.Position = 0;
            buffer.SetLength(position);
        }
    }
}
