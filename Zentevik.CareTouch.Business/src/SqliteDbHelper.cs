/*
 * Extension overloads of the three SqliteCommand execute methods that run the command and then, if
 * asked, clear its parameters so the same command can be reused with new values.
 */
using System;
using Microsoft.Data.Sqlite;

namespace Zentevik.CareTouch.Business
{
   public static class SqliteDbHelper
   {

      public static int ExecuteNonQuery(this SqliteCommand cmd, bool clearParameters)
      {
         // If execution throws, the exception propagates and the parameters stay in place.
         int returnValue = cmd.ExecuteNonQuery();
         if (clearParameters)
         {
            cmd.Parameters.Clear();
         }
         return returnValue;
      }

      public static Object ExecuteScalar(this SqliteCommand cmd, bool clearParameters)
      {
         Object returnValue = cmd.ExecuteScalar();
         if (clearParameters)
         {
            cmd.Parameters.Clear();
         }
         return returnValue;
      }

      public static SqliteDataReader ExecuteReader(this SqliteCommand cmd, bool clearParameters)
      {
         // The caller owns the returned reader and must dispose it; clearing parameters does not
         // close it.
         SqliteDataReader returnValue = cmd.ExecuteReader();
         if (clearParameters)
         {
            cmd.Parameters.Clear();
         }
         return returnValue;
      }
   }
}
