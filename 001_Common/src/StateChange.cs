using System;
using System.Collections.Generic;
using Sellano.Common;

namespace Sellano.Codec
{
	/// <summary>
	/// Remembers the last value seen for each key so that only changes are reported. The StatusCall
	/// path is compared with DiffCallStats instead of Equals.
	/// </summary>
	internal class StateChangeChecker
	{
		private readonly Dictionary<string, object> _state = new Dictionary<string, object>();
		private readonly Dictionary<string, DiffDelegate> _diffDelegateMap = new Dictionary<string, DiffDelegate>();

		/// <summary>
		/// Constructor for StateChangeChecker
		/// </summary>
		public StateChangeChecker()
		{
			// Dictionary.Add throws on a duplicate, so each key can have only one delegate.
			AddDelegate(FeedbackPath.StatusCall, DiffUtil.DiffCallStats);
		}

		/// <summary>
		/// Helper for clearing internal state
		/// </summary>
		public void ClearState()
		{
			lock (_state)
			{
				_state.Clear();
			}
		}

		/// <summary>
		/// Helper for clearing internal state in the given path
		/// </summary>
		public void ClearState(string path)
		{
			lock (_state)
			{
				// Only the first key starting with path is removed. The break is needed, because
				// changing the dictionary while enumerating Keys would throw on the next step.
				foreach (var key in _state.Keys)
				{
					if (key.StartsWith(path))
					{
						_state.Remove(key);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Compares supplied key's value with our internal one, 
		/// if the new value is different from the stored one we return the new value.  
		/// Otherwise the return is null.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="newVal"></param>
		public object FindChange(string key, object newVal)
		{
			// The first value for a key is always stored and returned as a change.
			if (!_state.ContainsKey(key))
			{
				_state[key] = newVal;
				return newVal;
			}

			var oldVal = _state[key];

			object res = null;
			if (newVal != null)
			{
				// Use custom DiffUtil for this status path
				if (_diffDelegateMap.ContainsKey(key))
				{
					// The delegate's result is returned. The new value replaces the stored one
					// whether or not the delegate reports a change.
					res = _diffDelegateMap[key](oldVal, newVal);
				}
				else
				{
					if (newVal is object[] && oldVal is object[])
					{
						var newArr = (object[]) newVal;
						var oldArr = (object[]) oldVal;
						// a changed array is a change, and is stored below like any other value
						if (newArr.Length != oldArr.Length) res = newArr;
						for (int i = 0; res == null && i < newArr.Length; i++)
						{
							var n = newArr[i];
							var o = oldArr[i];
							if(!n.Equals(o)) res = newVal;
						}
						// An unchanged array returns here, keeping the stored array.
						if (res == null) return null;
					}
					else if (!newVal.Equals(oldVal))
					{
						res = newVal;
					}
					else
					{
						return null;
					}
				}
			}
			else
			{
				// A null value is stored, and null is returned just as for no change.
				res = newVal;
			}

			// Synchronize writing back the new value
			lock (_state)
			{
				_state[key] = newVal;
			}
			return res;
		}

		/// <summary>
		/// Adds a diffDelegate against a given FeedbackSpec path
		/// </summary>
		/// <param name="key"></param>
		/// <param name="diffDelegate"></param>
		/// <returns></returns>
		public StateChangeChecker AddDelegate(string key, DiffDelegate diffDelegate)
		{
			// Returns this so that registrations can be chained.
			_diffDelegateMap.Add(key, diffDelegate);
			return this;
		}
	}

	internal class DiffUtil
	{

		/// <summary>
		/// Function to diff CallStats for all the calls
		/// </summary>
		/// <param name="oldVal"></param>
		/// <param name="newVal"></param>
		/// <returns></returns>
		public static object DiffCallStats(object oldVal, object newVal)
		{
			// Returns the new or changed entries, plus the old entry, marked eCallClearOut, of
			// each call that vanished. Returns null when nothing changed. Calls are matched by
			// CallID.
			List<CallStatsEntry> oldset = Cast<CallStatsEntry>(oldVal);
			List<CallStatsEntry> newset = Cast<CallStatsEntry>(newVal);

			List<CallStatsEntry> candidates = new List<CallStatsEntry>(newset);

			foreach (CallStatsEntry o in oldset)
			{
				if (o == null) continue;

				CallStatsEntry n = Find(newset, o);
				if (n == null)
				{
					// The call is no longer reported, so it is forcibly cleared.
					o.Status = eCallStatus.eCallClearOut;
					// This edits the old entry itself, which is the object the checker still holds
					// as state.
					candidates.Add(o);
				}
				else
				{
					if (!DiffCallStatsEntry(o, n))
					{
						candidates.Remove(n);	// If there is no change do not add to candidates
					}
				}

			}

			if(candidates.Count == 0)
			return null;

			return candidates.ToArray();
		}

		/// <summary>
		/// Helper function to find a call entry by id in the given set
		/// </summary>
		/// <param name="list"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		private static CallStatsEntry Find(IEnumerable<CallStatsEntry> list, CallStatsEntry target)
		{
			if (target != null)
				foreach (var e in list)
				{
					if (e != null && e.CallID == target.CallID)
					{
						return e;
					}
				}

			return null;
		}

		/// <summary>
		/// Helper function for DiffCallStats
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private static bool DiffCallStatsEntry(CallStatsEntry a, CallStatsEntry b)
		{
			// Only CallID, Status and RemoteNumberStr count as a change; other fields are ignored.
			return (a.CallID != b.CallID || a.Status != b.Status || !(a.RemoteNumberStr == b.RemoteNumberStr));
		}

		/// <summary>
		/// Helper function to convert to a list of T, and handle the casting issue with arrays and single entries
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="val"></param>
		/// <returns></returns>
		private static List<T> Cast<T>(object val)
		{
			List<T> cast = new List<T>();
			// A single T becomes a one-item list and null an empty one. Any other value must be an
			// object[] of T, or the cast throws InvalidCastException.
			if (val is T)
			{
				cast.Add((T) val);
			}
			else if (val != null)
			{
				foreach (object o in (object[]) val)
				{
					cast.Add((T) o);
				}
			}
			return cast;
		}
	}
}
