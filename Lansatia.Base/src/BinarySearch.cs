using System;

namespace Lansatia.Base
{
	/// <summary> A binary search helper. </summary>
	public class BinarySearch
	{
		/// <summary> Executes the 'linear approximation search' action. </summary>
		/// <param name="start"> The start. </param>
		/// <param name="end"> The end. </param>
		/// <param name="pivot"> The pivot. </param>
		/// <param name="criteria"> The criteria. </param>
		/// <param name="depth"> The depth. </param>
		/// <returns> A T. </returns>
		public static T LinearApproximationSearch<T>(T start, T end, Func<T, T, T> pivot, Func<T, bool> criteria, int depth = 30)
		{
			// Moves start to pivots that pass criteria and end to those that fail. Start is
			// returned after depth steps even if criteria never held, and depth 0 returns it
			// unchanged.
			for(var i = 0; i < depth; i++)
			{
				var phi = pivot(start, end);
				if(criteria(phi))
				{
					start = phi;
				}
				else
				{
					end = phi;
				}
			}
			return start;
		}
	}
}
