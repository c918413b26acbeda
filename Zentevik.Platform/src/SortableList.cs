using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{
   /// <summary>
   /// Slightly custom version of a list, which can sort itself
   /// </summary>
   [System.Serializable]
   public class SortableList<T> : List<T>
   {
      public SortableList()
      {
      }      
      public SortableList(IEnumerable<T> enumerable) : base(enumerable)
      {
      }

      /// <summary>
      /// Sorts the elements in the entire list using an alphanumeric comparer.
      /// </summary>
      public new void Sort()
      {
         // Replaces List.Sort with the alphanumeric comparer; the hiding is bypassed when called
         // through a List<T> reference.
         Sort(new AlphaNumericComparer<T>(true));
      }
   }
}
