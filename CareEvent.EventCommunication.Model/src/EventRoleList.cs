/*
 * A serializable list of EventRole items that can be filled from role-name strings and searched by
 * name. Add and AddRange wrap each string in a new EventRole and do not check for duplicates.
 */
using System;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    [Serializable]
	public class EventRoleList : List<EventRole>
	{
		public void Add(string roleName)
		{
			base.Add(new EventRole(roleName));
		}

        /// <summary>
        /// Correct implementation of List.Contains()
        /// </summary>
	    public bool Contains(string roleName)
	    {
            // Uses an ordinal match on Name that ignores case, so "nurse" finds "Nurse".
            int index = FindIndex(r => string.Equals(r.Name, roleName, StringComparison.OrdinalIgnoreCase));
            return index >= 0;
	    }

		public void AddRange(List<String> roleNames)
		{
			foreach (string roleName in roleNames)
			{
				base.Add(new EventRole(roleName));
			}
		}
	}
}
