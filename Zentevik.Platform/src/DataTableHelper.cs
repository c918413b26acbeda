using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Zentevik.Platform
{
   /// <summary>
   /// DataTable helper methods specific to SQL
   /// </summary>
   public static class DataTableHelper
   {
      public static IEnumerable<IGrouping<T, DataRow>> GroupBy<T>(this DataTable dt, String columnName)
      {
         return dt.AsEnumerable().GroupBy(r => r.Field<T>(columnName)); 
      }

      public static IEnumerable<DataRow> FilterBy<T>(this DataTable dt, String columnName, T value) where T : struct
      {
         // Compares as a nullable, so rows with DBNull never match and the column can hold nulls
         // without throwing.
         return dt.AsEnumerable().Where(r => r.Field<T?>(columnName).Equals(value)); 
      }
      
      public static DateTime GetDateTime (this DataTable dt, Int32 row, String colName, DateTimeKind dateTimeKind)
      {
         DateTime retVal = dt.Get<DateTime>(row, colName);
         // Only the Kind is changed; the clock value itself is not converted.
         return DateTime.SpecifyKind(retVal, dateTimeKind);
      }
   	      

      /// <summary>
      /// Accessor to get DataRow data with possible null value
      /// </summary>
      public static T Get<T>(this DataTable dt, Int32 row, String colName)
      {
         // DBNull maps to default(T); otherwise an unboxing cast, so T must match the stored
         // column type exactly.
         return dt.Rows[row].IsNull(colName) ? default(T) : (T)(dt.Rows[row][colName]);
      }
      
      /// <summary>
      /// Accessor to get DataRow data with possible null value
      /// </summary>      
      public static T Get<T>(this DataRow dr, String colName)
      {
         return dr.IsNull(colName) ? default(T) : (T)(dr[colName]);
      }
   }
}
