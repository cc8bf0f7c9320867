/*
 * Equality comparer for long keys that compares exact values and hashes by the low 32 bits, so
 * 0x100000005 and 5 share a hash.
 */
using System.Collections.Generic;

namespace Lansatia.Base
{
	public sealed class LongComparer : IEqualityComparer<long>
	{
		public bool Equals(long x, long y)
		{
			return x == y;
		}

		public int GetHashCode(long obj)
		{
			return (int)(obj & -1L);
		}
	}
}
