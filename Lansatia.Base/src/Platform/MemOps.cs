using System;
using System.Text;

namespace Lansatia.Base.Platform
{
    /// <summary>Raw memory copies and compares, and UTF-8 encoding into a caller's buffer (managed).</summary>
    public static unsafe class MemOps
    {
        /// <summary>
        /// Copies <paramref name="count"/> bytes from source+sourceOffset to target+targetOffset,
        /// checking both ranges against their lengths (in elements of the given sizes).
        /// </summary>
        public static void Copy(void* source, int sourceOffset, int sourceLength, int sourceElementSize, void* target, int targetOffset, int targetLength, int targetElementSize, int count)
        {
            if (sourceOffset < 0 || count < 0 || sourceOffset + count > (long)sourceLength * sourceElementSize)
                throw new ArgumentOutOfRangeException(nameof(sourceOffset));
            if (targetOffset < 0 || targetOffset + count > (long)targetLength * targetElementSize)
                throw new ArgumentOutOfRangeException(nameof(targetOffset));
            Buffer.MemoryCopy((byte*)source + sourceOffset, (byte*)target + targetOffset, count, count);
        }

        public static void CopyBinary(byte* target, byte* source, int count)
        {
            Buffer.MemoryCopy(source, target, count, count);
        }

        public static int memcmp(byte* a, byte* b, long count)
        {
            for (long i = 0; i < count; i++)
            {
                if (a[i] != b[i])
                    return a[i] < b[i] ? -1 : 1;
            }
            return 0;
        }

        /// <summary>
        /// UTF-8 (code page 65001) encoding of the string into the buffer; 0 when it does not fit,
        /// so the caller falls back to its own encoding.
        /// </summary>
        public static int WideCharToMultiByte(uint codePage, uint flags, string text, int length, byte[] buffer, int bufferLength, IntPtr defaultChar, IntPtr usedDefaultChar)
        {
            if (codePage != 65001u)
                throw new NotSupportedException("Only UTF-8 is supported");
            if (Encoding.UTF8.GetByteCount(text.ToCharArray(), 0, length) > bufferLength)
                return 0;
            return Encoding.UTF8.GetBytes(text, 0, length, buffer, 0);
        }
    }
}
