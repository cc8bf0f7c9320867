using System.Collections.Generic;

namespace Lansatia.Base
{
	/// <summary> Uint array comparer. </summary>
	public class UIntArrayComparer : IEqualityComparer<uint[]>
	{
		#region Equals / Hash

		/// <summary> Equalses the given x. </summary>
		/// <param name="x"> The uint[] to process. </param>
		/// <param name="y"> The uint[] to process. </param>
		/// <returns> True if both arrays hold the same values, false otherwise. </returns>
		public bool Equals(uint[] x, uint[] y)
		{
			// Both arrays must be non-null. Order matters, so {1,2} and {2,1} are unequal.
			if(x.Length != y.Length)
			{
				return false;
			}
			for(var i = 0; i < x.Length; i++)
			{
				if(x[i] != y[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary> Gets a hash code. </summary>
		/// <param name="obj"> The obj. </param>
		/// <returns> The hash code. </returns>
		public int GetHashCode(uint[] obj)
		{
			unchecked
			{
				// Overflow wraps in unchecked context. {1} hashes to 17*23+1 = 392, and an empty
				// array to 17.
				var result = 17;
				foreach(var v in obj)
				{
					result = result * 23 + (int)v;
				}
				return result;
			}
		}
		#endregion
	}
}
