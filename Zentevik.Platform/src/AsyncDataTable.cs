/*
 * Buffers a table that one thread loads while another reads it. A loader registers columns and
 * properties, then pushes rows into a blocking queue, and readers wait for a metadata signal
 * before building a DataTable or streaming XML. The first AddRow or FinishedLoading releases
 * readers, so columns and properties should be in place before either. Reading goes through
 * ForEachRow, which removes rows from the queue and blocks until FinishedLoading marks adding
 * complete, so each row can be read only once. ToXml writes the schema with an empty table, then
 * appends one element per row and the closing root tag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;

namespace Zentevik.Platform
{
    /// <summary>
    /// Owns the row queue and the wait handle, and Dispose releases both, so no call that reads
    /// rows or waits for metadata may follow it.
    /// </summary>
    public class AsyncDataTable : IDisposable
    {
        /// <summary>
        /// Contains the column definitions.
        /// </summary>
        private readonly List<DataColumn> _columns = new List<DataColumn>();

        /// <summary>
        /// Contains the data rows.
        /// </summary>
        private readonly BlockingCollection<object[]> _rows  = new BlockingCollection<object[]>();

        /// <summary>
        /// Used as the element name of each row written by WriteRows and as the name passed to
        /// DbHelper.CreateTable.
        /// </summary>
        private string _tableName = string.Empty;

        private readonly StringToStringDictionary _extendedProperties = new StringToStringDictionary();

        /// <summary>
        /// Keyed by position in _columns; ToDataTable copies an entry's pairs onto the column at
        /// that index and skips indexes with no entry.
        /// </summary>
        private readonly Dictionary<int, StringToStringDictionary> _columnExtendedProperties = new Dictionary<int, StringToStringDictionary>();

        /// <summary>
        /// Starts unsignaled and stays signaled once set, so waits made after the first row or
        /// FinishedLoading return at once.
        /// </summary>
        private readonly ManualResetEvent _metadataLoaded = new ManualResetEvent(false);

        /// <summary>
        /// Only lets AddRow skip repeated Set calls after the first row; FinishedLoading sets the
        /// event without touching this flag.
        /// </summary>
        private bool _isMetadataLoaded = false;

        protected virtual void Dispose(bool isCalledByUser)
        {
            // Handles are released only on an explicit Dispose; with false nothing is done.
            if (isCalledByUser)
            {
                _rows.Dispose();
                _metadataLoaded.Dispose();
            }
        }

        /// <param name="sw">An <see cref="XmlWriter"/> instance. Only XML rows are written, no begin or end tags are added.</param>
        private void WriteRows(XmlWriter sw)
        {
            // ForEachRow consumes the queue, so rows written here are gone for any later reader,
            // and the loop ends only after FinishedLoading.
            ForEachRow(
                currentRow => // Note that this call is blocking until metadata is available.
                {
                    // Indentation and the newline after each row are written by hand, giving one
                    // row element per line.
                    sw.WriteWhitespace("  ");

                    sw.WriteStartElement(TableName);

                    // Values are read by column position, so each row array must hold at least as
                    // many items as there are columns; extra items are ignored.
                    for (int columnNumber = 0; columnNumber < _columns.Count; columnNumber++)
                    {
                        // Null and DBNull produce no attribute at all, so an absent attribute is
                        // how an empty value appears.
                        if ((currentRow[columnNumber] != null) && (currentRow[columnNumber] != DBNull.Value))
                        {
                            // ToString is the fallback for any type not tested below; the tested
                            // types get XmlConvert, Base64 or invariant-culture text instead.
                            string serialized = currentRow[columnNumber].ToString();
                            if (currentRow[columnNumber] is DateTime)
                            {
                                // Local mode writes the value as local time together with its UTC
                                // offset.
                                serialized = XmlConvert.ToString((DateTime)currentRow[columnNumber], XmlDateTimeSerializationMode.Local);
                            }
                            else if (currentRow[columnNumber] is Boolean)
                            {
                                serialized = XmlConvert.ToString((Boolean)currentRow[columnNumber]);
                            }
                            else if (currentRow[columnNumber] is byte[])
                            {
                                // For example, the bytes 1, 2, 3 become the text AQID.
                                serialized = Convert.ToBase64String((byte[])currentRow[columnNumber]);
                            }
                            else if (currentRow[columnNumber] is TimeSpan)
                            {
                                // XmlConvert writes a duration, so 90 minutes becomes PT1H30M.
                                serialized = XmlConvert.ToString((TimeSpan)currentRow[columnNumber]);
                            }
                            else if (currentRow[columnNumber] is Double)
                            {
                                serialized = Convert.ToDouble(currentRow[columnNumber]).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (currentRow[columnNumber] is Decimal)
                            {
                                serialized = XmlConvert.ToString((Decimal)currentRow[columnNumber]);
                            }
                            else if (currentRow[columnNumber] is Single)
                            {
                                serialized = XmlConvert.ToString((Single)currentRow[columnNumber]);
                            }

                            // The attribute name is the column name, matching the Attribute
                            // mapping that ToDataTable gives every column.
                            sw.WriteAttributeString(_columns[columnNumber].ColumnName, serialized);
                        }
                    }

                    sw.WriteEndElement();
                    sw.WriteWhitespace(Environment.NewLine);
                }
            );
        }

        public void AddColumn(DataColumn dc)
        {
            _columns.Add(dc);
        }

        public void AddRow(object[] row)
        {
            // Adding never waits; the first row also releases readers blocked on metadata, so
            // columns must already be added by then.
            _rows.Add(row);
            if (_isMetadataLoaded)
            {
                return;
            }

            _isMetadataLoaded = true;
            _metadataLoaded.Set();
        }

        public string TableName
        {
            get => _tableName;
            set => _tableName = value;
        }

        public StringToStringDictionary ExtendedProperties => _extendedProperties;

        public Dictionary<int, StringToStringDictionary> ColumnExtendedProperties => _columnExtendedProperties;

        public void FinishedLoading()
        {
            // Make sure metadata is available.
            _metadataLoaded.Set();
            // This indication is used to determine if the calling query has finished.
            _rows.CompleteAdding();
        }
        
        public bool HasData()
        {
            return _rows.Count > 0;
        }

        /// <summary>
        /// Becomes true after FinishedLoading even while queued rows are still unread.
        /// </summary>
        public bool IsFinishedLoading => _rows.IsAddingCompleted;

        public DataTable ToDataTable(bool includeData)
        {
            // Returns after the first row or FinishedLoading; if neither ever happens, this blocks
            // indefinitely.
            _metadataLoaded.WaitOne();

            DataTable dt = DbHelper.CreateTable(TableName);

            foreach (KeyValuePair<string, string> extendedProperty in ExtendedProperties)
            {
                dt.ExtendedProperties.Add(extendedProperty.Key, extendedProperty.Value);
            }

            for (int columnNumber = 0; columnNumber < _columns.Count; columnNumber++)
            {
                var dataColumn = _columns[columnNumber];
                // The stored DataColumn objects themselves are changed and added to the new table,
                // not copies of them.
                dataColumn.ColumnMapping = MappingType.Attribute;
                if (ColumnExtendedProperties.ContainsKey(columnNumber))
                {
                    foreach (KeyValuePair<string, string> columnExtendedProperty in ColumnExtendedProperties[columnNumber])
                    {
                        dataColumn.ExtendedProperties.Add(columnExtendedProperty.Key, columnExtendedProperty.Value);
                    }
                }
                dt.Columns.Add(dataColumn);
            }

            // With false only the schema is built and the row queue is left untouched.
            if (includeData)
                ForEachRow(
                    row =>
                    {
                        // OverwriteChanges sets both current and original values, so each loaded
                        // row is unchanged.
                        dt.LoadDataRow(row, LoadOption.OverwriteChanges);
                    }
                );

            return dt;
        }

        public void ForEachRow(Action<object[]> action)
        {
            // Each row is removed as it is returned, and the loop waits for more until adding is
            // complete and the queue is empty.
            foreach (object[] row in _rows.GetConsumingEnumerable())
            {
                action(row);
            }
        }

        public void ToXml(Stream destination)
        {
            var writerSettings = XmlHelper.DocumentWriterSettings;
            writerSettings.Indent = true;
            writerSettings.NewLineOnAttributes = false;
            // Leaving the output open lets the row writer below continue in the same destination.
            writerSettings.CloseOutput = false;

            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(ms, writerSettings))
                using (DataTable dt = ToDataTable(false)) // ToDataTable makes sure meta data is available.
                {
                    // The table holds no rows here, so this writes the schema and an empty body.
                    dt.WriteXml(writer, XmlWriteMode.WriteSchema);
                }
                // Cuts the 13-byte closing root tag from the end so rows can be written before it;
                // this expects that tag to be the last bytes produced.
                ms.SetLength(ms.Length - "</NewDataSet>".Length);
                // GetBuffer can be larger than the data, so only Length bytes are copied.
                ms.Position = 0;
                // Copy the resulting buffer to target stream. By doing separate writes we can prevent a DataTable with many rows from consuming
                // a lot of memory.

                destination.Write(
                    ms.GetBuffer(), 
                    0, 
                    (int)ms.Length
                );
            }
            destination.Flush(); // Make sure meta data is committed.

            // A second writer continues the same stream after the header and schema.
            var bodyWriterSettings = XmlHelper.FragmentWriterSettings;
            bodyWriterSettings.Indent = true;
            bodyWriterSettings.NewLineOnAttributes = false;
            bodyWriterSettings.CloseOutput = false;
            using (XmlWriter bodyWriter = XmlWriter.Create(destination, bodyWriterSettings))
            {
                WriteRows(bodyWriter);
                // Restores the closing root tag cut from the header, after the last row.
                bodyWriter.WriteRaw("</NewDataSet>");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
