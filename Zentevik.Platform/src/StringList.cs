using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{   
   [System.Serializable]
   // slightly custom version of a list, which can sort itself
   public  class StringList : SortableList<string>
   {
      public StringList()
      {
      }      
      public StringList(IEnumerable<string> enumerable) : base(enumerable)
      {
      }

      /// <summary>
      /// Determines whether the StringList contains the specific value
      /// </summary>
      /// <param name="strItem"></param>
      /// <returns></returns>
      public  bool Contains(string strItem)
      {
         foreach (string item in this)
         {            
            // Equality goes through StringHelper.IsEqual instead of the default string comparison
            // of List<string>.
            if (StringHelper.IsEqual(item, strItem))
            {
                return true;    
            }
         }
         return false;
      }
      
      /// <summary>
      /// Removes an item from the StringList
      /// </summary>
      /// <param name="strItem"></param>
      /// <returns></returns>
      public bool Remove(string strItem)
      {
         var index = IndexOf(strItem);
         if (index != -1)
         {
            RemoveAt(index);
         }
         // Returns true only when an item matched and was removed.
         return (index != -1);
      }

      public int IndexOf(string strItem)
      {
         foreach (string item in this)
         {            
            if (StringHelper.IsEqual(item, strItem))
            {
               // base.IndexOf searches again with default equality and returns the first exact
               // match of the found item.
               return base.IndexOf(item);
            }
         }
         return -1;
      }
   }
}
