using System.IO;
using System.Data;
using System.Text;
using System.Collections.Generic;


namespace Zentevik.Platform
{
    /// <summary>
    /// Exports DataTable to CSV.
    /// </summary>
    public class CsvWriter
    {
        /// <summary>
        /// Quotes a cell only when it holds a comma, quote, CR or LF, and doubles any inner quotes,
        /// e.g. a"b becomes "a""b". Null is returned as null.
        /// </summary>
        private string GetCellValue(string str)
        {
            bool requireQuote = str != null && (str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"));

            if (!requireQuote)
            {
                return str;
            }

            StringBuilder sb = new StringBuilder();

            sb.Append('"');
            
            foreach (char c in str)
            {
                sb.Append(c);
                if (c == '"')
                {
                    sb.Append('"');
                }
            }

            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Exports DataTable to csv file. The file is encoded in utf8.
        /// </summary>
        /// <param name="table">The DataTable to transform to csv.</param>
        /// <param name="filePath">The file path to csv file.</param>
        /// <returns>True if file was exported successfully.</returns>
        public bool Export(DataTable table, string filePath)
        {
            return Export(table, filePath, Encoding.UTF8);
        }

        /// <summary>
        /// Exports DataTable to csv file. 
        /// </summary>
        /// <param name="table">The DataTable to transform to csv.</param>
        /// <param name="filePath">The file path to csv file.</param>
        /// <param name="encoding">Specified encoding of the text in csv file.</param>
        /// <returns>True if file was exported successfully.</returns>
        public bool Export(DataTable table, string filePath, Encoding encoding)
        {
            try
            {
                // FileMode.Create truncates an existing file of the same name.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var writer = new StreamWriter(stream, encoding))
                    {
                        Export(table, writer);
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                Log.Platform.Err("Exception thrown exporting csv file to: {0}  Exception:{1}.", filePath, e);
                return false;
            }
        }

        /// <summary>
        /// Exports DataTable to csv TextWriter. TextWriter is not closed after the execution of this method.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="writer"></param>
        public void Export(DataTable table, TextWriter writer)
        {
            // A table with no columns gets no header line, but its rows are still written.
            if (table.Columns.Count > 0)
            {
                List<DataColumn> columns = new List<DataColumn>();
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    columns.Add(table.Columns[i]);
                }
                // The header row uses each column's Caption, which can differ from its ColumnName.
                string header = StringHelper.Join(",", columns, x => GetCellValue(x.Caption));
                writer.WriteLine(header);
            }

            foreach (DataRow row in table.Rows)
            {
                // Each row value is converted with ToString, so DBNull becomes an empty cell and
                // dates and numbers use the current culture's format.
                string line = StringHelper.Join(",", false, row.ItemArray, x => GetCellValue(x.ToString()));
                writer.WriteLine(line);
            }
        }

    }
}
