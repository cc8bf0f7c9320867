/*
 * Bounds a loop by both elapsed milliseconds and iteration count. Prepare must be called before
 * each loop to restart the clock and zero the count.
 */
using System.Diagnostics;

namespace Lansatia.Base
{
	public sealed class LoopLimiter
	{
		private readonly int _limitCycles;

		private readonly int _limitMilliseconds;

		private int _cycles;

		private readonly Stopwatch _stopwatch = new Stopwatch();

		public LoopLimiter(int limitMilliseconds, int limitCycles)
		{
			this._limitMilliseconds = limitMilliseconds;
			this._limitCycles = limitCycles;
		}

		public void Prepare()
		{
			this._stopwatch.Restart();
			this._cycles = 0;
		}

		public bool Check()
		{
			// Because of short-circuiting, the count increments only while the time limit holds.
			// With limitCycles 3, Check returns true three times and then false.
			return this._stopwatch.ElapsedMilliseconds < this._limitMilliseconds && this._cycles++ < this._limitCycles;
		}
	}
}
