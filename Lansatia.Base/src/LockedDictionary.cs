/*
 * A Dictionary behind a spin lock that is held only for a single lookup, add or store, never while
 * caller code runs.
 */
using System.Collections.Generic;
using System.Threading;

namespace Lansatia.Base {
	public class LockedDictionary<K, V> {
		/// <summary>
		/// Not readonly: SpinLock is a mutable struct, and Enter on a readonly field would lock a
		/// copy.
		/// </summary>
		private SpinLock _lock = new SpinLock(false);
		private readonly Dictionary<K, V> _map = new Dictionary<K, V>();

		public bool TryGetValue(K key, out V value) {
			bool taken = false;
			_lock.Enter(ref taken);
			bool returnValue = _map.TryGetValue(key, out value);
			_lock.Exit();
			return returnValue;
		}

		public bool TryAdd(K key, V value) {
			bool taken = false;
			_lock.Enter(ref taken);
			bool returnValue = !_map.ContainsKey(key);
			if (returnValue) {
				_map.Add(key, value);
			}
			_lock.Exit();
			return returnValue;
		}

		public void Set(K key, V value) {
			bool taken = false;
			_lock.Enter(ref taken);
			_map[key] = value;
			_lock.Exit();
		}
	}
}
