/*
 * A serializable list of EventLocationAlias items that accepts plain alias strings. Each string is
 * wrapped in a new item, and duplicates are not checked.
 */
using System;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    [Serializable]
	public class EventLocationAliasList : List<EventLocationAlias>
	{
		public void Add(string alias)
		{
			base.Add(new EventLocationAlias(alias));
		}

		/// <summary>
		/// Correct implementation of List.Contains()
		/// </summary>
		public bool Contains(string alias)
		{
		    // Matches Name by ordinal comparison that ignores case, so "ICU-1" finds "icu-1".
		    int index = FindIndex(r => string.Equals(r.Name, alias, StringComparison.OrdinalIgnoreCase));
			return index >= 0;
		}

		public void AddRange(List<String> aliases)
		{
			foreach (string alias in aliases)
			{
				base.Add(new EventLocationAlias(alias));
			}
		}

		public void AddRange(IEnumerable<string> enumerable)
		{
            // Copying the sequence into a List makes the call below bind to the List<String>
            // overload instead of calling this method again.
            List<string> aliases = new List<string>(enumerable);

            AddRange(aliases);
        }
	}
}
