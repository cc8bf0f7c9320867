/*
 * Struct enumerator over Lyst<T> that reads its Internal array directly, up to CountInternal. A
 * version snapshot makes MoveNext and Remove throw if the list changed after the enumerator was
 * made. Remove is the exception to this: it deletes the current item through the list and takes
 * the new version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Lansatia.Base
{
	public struct LystEnumerator<T> : IEnumerator<T>, IDisposable, IEnumerator
	{
		private readonly Lyst<T> _lyst;

		private int _index;

		private int _version;

		public T Current
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
			get
			{
				// There is no bounds or version check here. The value is valid only after MoveNext
				// has returned true.
				return this._lyst.Internal[this._index];
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}

		internal LystEnumerator(Lyst<T> lyst)
		{
			this._lyst = lyst;
			this._index = -1;
			this._version = lyst._version;
		}

		public void Dispose()
		{
			// A version that no longer matches makes any later MoveNext or Remove throw.
			this._version = int.MinValue;
		}

		private static void ThrowInvalidOperationException()
		{
			throw new InvalidOperationException();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
		public bool MoveNext()
		{
			if (this._version != this._lyst._version)
			{
				ThrowInvalidOperationException();
			}
			bool result;
			// This stops when index + 1 would reach the count. For example, with 3 items and index
			// 2, it returns false.
			if (this._index > this._lyst.CountInternal - 2)
			{
				result = false;
			}
			else
			{
				this._index++;
				result = true;
			}
			return result;
		}

		void IEnumerator.Reset()
		{
			this._index = -1;
		}

		public void Remove()
		{
			if (this._version != this._lyst._version)
			{
				ThrowInvalidOperationException();
			}
			this._lyst.RemoveAt(this._index);
			this._version = this._lyst._version;
			// The index steps back because the next element has shifted into the removed slot, and
			// the next MoveNext must land on it.
			this._index--;
		}
	}
}
