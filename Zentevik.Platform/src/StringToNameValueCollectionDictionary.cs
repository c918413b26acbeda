/*
 * Maps strings to NameValueCollections and adds a three-argument Add that creates a key's
 * collection on first use and then appends the name-value pair to it.
 */
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Zentevik.Platform
{
   /// <summary>
   /// bugfix: SerializationInfo need to handle: addValue and getValue
   /// </summary>
   [System.Serializable]
   public class StringToNameValueCollectionDictionary : StringDictionary<NameValueCollection>
   {
      public void Add(string key, string name, string value)
      {
         NameValueCollection dictionary;
         if (!TryGetValue(key, out dictionary))
         {
            dictionary = new NameValueCollection();
            Add(key, dictionary);
         }

         // NameValueCollection.Add appends, so a repeated name keeps both values instead of
         // replacing the first.
         dictionary.Add(name, value);
      }

      public StringToNameValueCollectionDictionary()
      {
      }

      protected StringToNameValueCollectionDictionary(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
      }
   }
}
