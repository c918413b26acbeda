/*
 * Adds to a NameValueCollection a set of named nested collections, held in Properties, and maps
 * both to XML. Each top-level pair is written as an Element node with one attribute named by the
 * key. Each nested collection follows as an element named by its Properties key, holding its own
 * Element nodes. Reading walks nodes in document order: nodes with attributes feed the current
 * collection, and start elements without attributes open a new nested one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zentevik.Platform
{
   /// <summary>
   /// Dictionary which cousins of NameValueCollection (type: HttpHeaderCollection) have a nested list of NameValueCollection
   /// </summary>
   public class NameValueCollectionDictionary : NameValueCollection, IXmlSerializable
   {
      StringToNameValueCollectionDictionary _properties = new StringToNameValueCollectionDictionary();

      public NameValueCollectionDictionary()
      {
      }

      public StringToNameValueCollectionDictionary Properties
      {
         get
         {
            return _properties;
         }
         set
         {
            _properties = value;
         }
      }

      /// <summary>
      /// Serialize the object content using XmlWriter
      /// </summary>
      public void WriteXml(XmlWriter writer, NameValueCollection nvc)
      {
         foreach (String key in nvc.Keys)
         {
            writer.WriteStartElement("Element");
            string val = nvc[key];
            // The key becomes an attribute name, so it must be a valid XML name; a key with
            // several values is written as NameValueCollection's comma-joined string.
            writer.WriteAttributeString(key, val);
            writer.WriteEndElement();
         }

      }

      /// <summary>
      /// Deserialize the XML content using the XmlReader
      /// </summary>
      public static void ReadXml(XmlReader reader, NameValueCollection nvc)
      {
         var currentCollection = nvc;
         while (reader.Read())
         {
            if (reader.HasAttributes == true)
            {
               // Only the element's first attribute is read, matching the single attribute
               // WriteXml emits per Element.
               reader.MoveToNextAttribute();
               currentCollection.Add(reader.Name, reader.Value);
            }
            else if (reader.IsStartElement(reader.Name) == true)
            {
               var coll = new NameValueCollection();

               var nameValueCollectionDictionary = nvc as NameValueCollectionDictionary;
               // During recursion nvc is a plain collection, so a deeper element without
               // attributes is not registered, and the loop keeps reading its children into the
               // same collection.
               if (nameValueCollectionDictionary != null)
               {
                  nameValueCollectionDictionary.Properties.Add(reader.Name, coll);
                  if (reader.IsEmptyElement == false)
                  {
                     ReadXml(reader, coll);
                  }
               }
            }
            else
            {
               // An end element or any other node type ends this level, leaving the reader on that
               // node for the caller.
               break;
            }
         }
      }
      
      public XmlSchema GetSchema()
      {
         return null;
      }

      public void ReadXml(XmlReader reader)
      {
         if (reader.IsEmptyElement)
         {
            reader.Read();
            return;
         }
         ReadXml(reader, this);
         if (reader.NodeType == XmlNodeType.EndElement)
         {
            reader.ReadEndElement();
         }
      }

      public void WriteXml(XmlWriter writer)
      {
         //Write outmost collection
         WriteXml(writer, this);

         //Write the collection inside
         foreach (KeyValuePair<String, NameValueCollection> prop in Properties)
         {
            writer.WriteStartElement(prop.Key);
            WriteXml(writer, prop.Value);
            writer.WriteEndElement();
         }
      }
   }
}
