/*
 * Decodes a chunked stream of LZ4 blocks from a byte range into a MemoryStream. Each chunk starts
 * with varint-encoded fields: the flags, the decoded length and, for compressed chunks only, the
 * encoded length. The payload follows, and it is either copied as is or passed to
 * LZ4Codec.Decode32. Both Decompress overloads end up in the array-based one, which writes
 * straight into the output's underlying buffer. It grows that buffer with SetLength when needed
 * and advances output.Position by each decoded length.
 */
using System;
using System.IO;
using LZ4Net;

namespace Lansatia.Base
{
	public sealed class LZ4ToMemoryDecompressStream
	{
		/// <summary>
		/// Bit 0 marks an LZ4 payload. Only bits 0 and 1 are accepted on a compressed chunk, and
		/// any bit from Passes makes it throw.
		/// </summary>
		[Flags]
		public enum ChunkFlags
		{
			None = 0,
			Compressed = 1,
			HighCompression = 2,
			Passes = 28
		}

		/// <summary>
		/// Reads a little-endian base-128 varint, 7 bits per byte, with the high bit meaning that
		/// more bytes follow. For example, 0xAC 0x02 gives 44 + (2 &lt;&lt; 7) = 300. It stops
		/// after at most 10 bytes. It returns false only when no input remains at the start, and it
		/// throws when input ends partway through a value.
		/// </summary>
		private static bool TryReadVarInt(byte[] source, ref int offset, ref int inputRemainder, out ulong result)
		{
			int shift = 0;
			result = 0uL;
			while (inputRemainder != 0)
			{
				byte current = source[offset];
				offset++;
				inputRemainder--;
				result += (ulong)(current & 127) << shift;
				shift += 7;
				if ((current & 128) == 0 || shift >= 64)
				{
					return true;
				}
			}
			if (shift == 0)
			{
				return false;
			}
			throw new Exception("Invalid state while reading VarInt");
		}

		private static ulong ReadVarInt(byte[] source, ref int offset, ref int inputRemainder)
		{
			ulong result;
			if (!TryReadVarInt(source, ref offset, ref inputRemainder, out result))
			{
				throw new Exception("Failed to read VarInt");
			}
			return result;
		}

		public static void Decompress(MemoryStream input, MemoryStream output)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			// The input stream's position is never moved. Decoding starts at its current position
			// and covers the count reported by Remainder.
			byte[] buffer = input.GetBuffer();
			int inputOrigin = (int)input.Seek(0L, SeekOrigin.Current);
			int inputRemainder = (int)input.Remainder();
			Decompress(buffer, inputOrigin, inputRemainder, output);
		}

		public static void Decompress(byte[] inputBuffer, int inputOrigin, int inputRemainder, MemoryStream output)
		{
			if (inputBuffer == null)
			{
				throw new ArgumentNullException("inputBuffer");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			byte[] buffer = output.GetBuffer();
			// This value is added to output.Position to index the array from GetBuffer. It is
			// recomputed below because SetLength may replace that array.
			long bufferOffset = output.Seek(0L, SeekOrigin.Current) - output.Position;
			ulong header;
			// The loop stops when the input is used up or after a chunk whose decoded length is
			// zero.
			while (TryReadVarInt(inputBuffer, ref inputOrigin, ref inputRemainder, out header))
			{
				ChunkFlags chunkFlags = (ChunkFlags)header;
				bool compressed = (chunkFlags & ChunkFlags.Compressed) == ChunkFlags.Compressed;
				ulong decodedValue = ReadVarInt(inputBuffer, ref inputOrigin, ref inputRemainder);
				if (decodedValue > int.MaxValue)
				{
					throw new Exception("Check failed, block length out of range");
				}
				int decodedLength = (int)decodedValue;
				int encodedLength = decodedLength;
				if (compressed)
				{
					ulong encodedValue = ReadVarInt(inputBuffer, ref inputOrigin, ref inputRemainder);
					if (encodedValue > int.MaxValue)
					{
						throw new Exception("Check failed, block length out of range");
					}
					encodedLength = (int)encodedValue;
				}
				if (encodedLength > inputRemainder)
				{
					throw new Exception("Check failed, block found that is larger than remaining reported size");
				}
				// Buffer indices are int, so the output can't grow past int.MaxValue bytes.
				if (output.Position + decodedLength > int.MaxValue)
				{
					throw new Exception("Check failed, block length out of range");
				}
				if (output.Length - output.Position < decodedLength)
				{
					// This grows the stream so the block fits at Position. The cached buffer must
					// then be reread, or the write would land in the old array.
					output.SetLength(output.Position + decodedLength);
					buffer = output.GetBuffer();
					bufferOffset = output.Seek(0L, SeekOrigin.Current) - output.Position;
				}
				if (!compressed)
				{
					if (encodedLength != decodedLength)
					{
						throw new Exception("Decompression state mismatch, block length incorrect " + encodedLength + " " + decodedLength);
					}
					Buffer.BlockCopy(inputBuffer, inputOrigin, buffer, (int)(output.Position + bufferOffset), encodedLength);
				}
				else
				{
					if (encodedLength > inputRemainder)
					{
						throw new Exception("Check failed, block found that is larger than remaining reported size");
					}
					if ((int)chunkFlags >> 2 != 0)
					{
						throw new NotSupportedException("Problem reading compressed datastream, unexpected flags.");
					}
					LZ4Codec.Decode32(inputBuffer, inputOrigin, encodedLength, buffer, (int)(output.Position + bufferOffset), decodedLength);
				}
				inputOrigin += encodedLength;
				inputRemainder -= encodedLength;
				// Each chunk consumes encodedLength input bytes but produces decodedLength output
				// bytes.
				output.Position += decodedLength;
				if (decodedLength == 0)
				{
					break;
				}
			}
		}
	}
}
