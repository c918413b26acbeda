/*
 * Implements IDictionary on a KeyedCollection, which keeps entries in a list in the order they
 * were added or inserted and also allows lookup by key. Entries can be reached by key or by
 * position, and enumeration, Keys and Values follow list order. Replacing a value through the key
 * indexer moves the key to the end, while UpdateItem keeps its position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zentevik.Platform
{
   /// <summary>
   /// An ordered Dictionary it preserves the order in which Add() occurs
   /// </summary>
   public class OrderedDictionary<TKey,TValue> : IDictionary<TKey,TValue>
   {
      /// <summary>
      /// Adding a key that is already present makes the KeyedCollection throw ArgumentException, in
      /// both Add and Insert.
      /// </summary>
      private readonly KeyedValuePairCollection<TKey,TValue> _keyValuePairs = new KeyedValuePairCollection<TKey, TValue>();	
      IEnumerator IEnumerable.GetEnumerator()
      {
         return _keyValuePairs.GetEnumerator();
      }      
      public bool ContainsKey(TKey key)
      {
         return _keyValuePairs.Contains (key);
      }
 
      public void Add(TKey key, TValue value)
      {
         _keyValuePairs.Add (new KeyValuePair<TKey, TValue> (key, value));
      }
      
      public void Insert (int index, TKey key, TValue value)
      {
         _keyValuePairs.Insert (index, new KeyValuePair<TKey, TValue> (key, value));
      }
      
      public bool Remove(TKey key)
      {
	      bool status = false;
	      if (_keyValuePairs.Contains (key))
	      {
	         _keyValuePairs.Remove (key);
		 status = true;
	      }
	      return status;
      }
 
      public bool TryGetValue(TKey key, out TValue value)
      {
         bool status = false;
	 if (_keyValuePairs.Contains(key))
	 {	
	    value = _keyValuePairs[key].Value;
	    status = true;
	 }           
 
         else
	 {
            value = default(TValue);
	    status = false;
	 }
	 return status;
      }
      
      /// <summary>
      /// Linear scan comparing keys with Equals; returns the first matching position or -1.
      /// </summary>
      public  int FindIndexOf (TKey key)
      {
	   int count = 0;
      	   int index = -1;
           while ( count < _keyValuePairs.Count )
           {
               if (_keyValuePairs[count].Key.Equals(key))
               {
        	   index = count;
        	   break;
               }
               count ++;
           }
           return index;
      }
      
      /// <summary>
      /// Example: with keys a, b, c, UpdateItem(b, x) returns 1 and the order stays a, b, c; an
      /// absent key returns -1 and adds nothing.
      /// </summary>
      public int UpdateItem (TKey key, TValue value)
      {
      	   int index = FindIndexOf (key);
           if (index != -1)
           {
               _keyValuePairs.RemoveAt (index);
               _keyValuePairs.Insert (index, new KeyValuePair<TKey, TValue> (key, value));
           }
           return index;
      }	
 
      public TValue this[TKey key]
      {
         get 
         {
	   // A missing key yields default(TValue) instead of throwing, so a stored default value and
	   // an absent key look the same here; use TryGetValue or ContainsKey to tell them apart.
	   TValue retval = default(TValue);
           if (_keyValuePairs.Contains (key))
	   {	    
		   KeyValuePair<TKey, TValue> keyValuePair = _keyValuePairs[key];
		   retval = keyValuePair.Value;
	   }
	   return retval;
         }
         set 
         {
        	    // Removing first avoids the duplicate-key exception, but the re-added pair goes to
        	    // the end: with keys a, b, c, setting b gives a, c, b.
        	    if (_keyValuePairs.Contains (key))
        	    {
        		 Remove(key);
        	    }
#pragma warning disable 252, 253
		Add(key, value);
#pragma warning restore 252, 253
         }
      }
      
      public KeyValuePair<TKey,TValue> this[int index] {
         get 
	 {
                KeyValuePair<TKey, TValue> keyValuePair = _keyValuePairs[index];
                return keyValuePair;
	 }
      }
 
      public ICollection<TKey> Keys
      {
         get 
	 {
            // Keys and Values are copied into new lists on each call, so changing the returned
            // collections does not affect the dictionary.
            ICollection<TKey> keys = new List<TKey>();
            foreach (KeyValuePair<TKey, TValue> keyValuePair in _keyValuePairs)
            {
               keys.Add(keyValuePair.Key);
            }
            return keys;
	 }
      }
 
      public ICollection<TValue> Values
      {
         get 
	 {
	    ICollection<TValue> values = new List<TValue>();
            foreach (KeyValuePair<TKey, TValue> keyValuePair in _keyValuePairs)
            {
               values.Add(keyValuePair.Value);
            }
            return values;
	 }
      }
      public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
      {
	     return _keyValuePairs.GetEnumerator();
      }

      public void Add(KeyValuePair<TKey, TValue> item)
      {
	     _keyValuePairs.Add(item);
      }

      public void Clear()
      {
	     _keyValuePairs.Clear();
      }

      /// <summary>
      /// Matches the whole pair, key and value, unlike ContainsKey.
      /// </summary>
      public bool Contains(KeyValuePair<TKey, TValue> item)
      {
         return _keyValuePairs.Contains(item);
      }

      public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
      {
         _keyValuePairs.CopyTo(array, arrayIndex);
      }

      public bool Remove(KeyValuePair<TKey, TValue> item)
      {
	     return _keyValuePairs.Remove(item);
      }

      public void RemoveAt(int index)
      {
         _keyValuePairs.RemoveAt(index);
      }

      public int Count
      {
         get { return _keyValuePairs.Count; }
      }

      public bool IsReadOnly
      {
         get { return false; }
      }
   }

   /// <summary>
   /// Supplies each pair's Key as the lookup key, which is what lets the base collection find and
   /// index entries by key.
   /// </summary>
   internal class KeyedValuePairCollection<TKey,TValue> : KeyedCollection<TKey, KeyValuePair<TKey, TValue>>
   {
       protected override TKey GetKeyForItem(KeyValuePair<TKey, TValue> item)
       {
           return item.Key; 
       }
   }
}
