/*
 * Builds DataSets and DataTables with invariant culture and binary remoting format. It round-trips
 * tables through XML files or streams, and turns Guid and string lists into single-column tables.
 * Each list converter creates a table through CreateTable, adds one typed column, then fills the
 * rows; the two Guid converters share AddToTable. The stream writers leave a seekable stream
 * trimmed to the written length and rewound to the start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.IO;
using System.Xml;

namespace Zentevik.Platform
{
   /// <summary>
   /// Utility class for serializing DataTables and SmartDataSets.
   /// </summary>
   public static class DbHelper
   {
      /// <summary>
      /// Writes each Guid into column 0, so the table must already have a Guid column in first
      /// position; an empty list leaves the table with no rows.
      /// </summary>
      private static void AddToTable(GuidList list, DataTable table)
      {
         foreach(Guid guid in list)
         {
            DataRow row = table.NewRow();
            row[0] = guid;
            table.Rows.Add(row);
         }
      }
      
      public static DataSet CreateDataSet()
      {
         DataSet retVal = new DataSet();
         // Invariant locale makes comparisons and string conversions in the set behave the same
         // whatever the machine's culture.
         retVal.Locale = CultureInfo.InvariantCulture;
         retVal.RemotingFormat = SerializationFormat.Binary;
         retVal.EnforceConstraints = false;
         return retVal;
      }
      
      public static DataTable CreateTable()
      {
         return CreateTable(string.Empty);
      }
      
      public static DataTable CreateTable(string tableName)
      {
         DataTable retVal = new DataTable(tableName);
         retVal.Locale = CultureInfo.InvariantCulture;
         retVal.RemotingFormat = SerializationFormat.Binary;
         return retVal;
      }

      public static DataTable ReadDataTable(string filePath)
      {
         DataTable table = CreateTable();
         // The default WriteDataTable overloads embed the schema, which is what lets this
         // column-less table get back its columns and types.
         table.ReadXml(filePath);
         return table;
      }

      public static void WriteDataTable(DataTable table, string filePath)
      {
         // OpenOrCreate keeps the bytes of an existing file; the trim in the stream overload cuts
         // off any old tail that is longer than the new XML.
         using (FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
         {
            DbHelper.WriteDataTable(table, stream);
         }
      }

      public static void WriteDataTable(DataTable table, Stream stream)
      {
         WriteDataTable(table, stream, true, true);
      }
      
      public static void WriteDataTable(DataTable table, Stream stream, bool checkCharacters, bool includeSchema)
      {
         XmlWriterSettings settings = new XmlWriterSettings();
         settings.ConformanceLevel = ConformanceLevel.Document;
         settings.Indent = true;
         // The caller's stream stays open after the writer is disposed; the path overload closes
         // its own FileStream through its using block.
         settings.CloseOutput = false;
         settings.CheckCharacters = checkCharacters;
         using (XmlWriter writer = XmlWriter.Create(stream, settings))
         {
            if (includeSchema)
            {
               table.WriteXml(writer, XmlWriteMode.WriteSchema);
            }
            else
            {
               table.WriteXml(writer, XmlWriteMode.IgnoreSchema);
            }
            // Flush so Position covers every byte written; SetLength needs a seekable stream.
            writer.Flush();
            // A stream that cannot seek is left at its end position and is not trimmed.
            if (stream.CanSeek)
            {
               stream.SetLength(stream.Position);
               stream.Seek(0, SeekOrigin.Begin);
            }
         }
      }

      /// <summary>
      /// Convert GuidList to DataTable of Guid (Uniqueidentifier in MS Sql Server)
      /// </summary>
      public static DataTable ToDataTableGuids(GuidList list)
      {
         DataTable table = CreateTable("guidTable");
         table.Columns.Add("GuidColumn", typeof(Guid));
         AddToTable(list, table);
         return table;
      }

      /// <summary>
      /// Convert GuidList to DataTable with an Id column
      /// </summary>
      public static DataTable ToDataTableIds(GuidList ids)
      {
         DataTable table = CreateTable("IdTable");
         table.Columns.Add("Id", typeof(Guid));
         AddToTable(ids, table);
         return table;
      }

      /// <summary>
      /// Convert string list to DataTable of string (nvarchar in MS Sql Server)
      /// </summary>
      public static DataTable ToDataTableStrings(List<string> stringList)
      {
         DataTable table = CreateTable("stringTable");
         table.Columns.Add("StringColumn", typeof(string));

         foreach (string segment in stringList)
         {
            DataRow row = table.NewRow();
            row["StringColumn"] = segment;
            table.Rows.Add(row);
         }
         return table;
      }
   }
}
