namespace Zentevik.Platform
{
 
   /// <summary>
   /// identity of the table in the entire server
   /// </summary>
   public   class DbTableIdentity : System.IComparable<DbTableIdentity>
   {
      private readonly  string _databaseName = string.Empty;
      private readonly  string _schemaName   = string.Empty;
      private readonly  string _tableName    = string.Empty;

      public DbTableIdentity(string tableName, string schemaName, string databaseName)
      {
         _tableName    = tableName;
         _schemaName   = schemaName;
         _databaseName = databaseName;
      }

      public DbTableIdentity(string tableName, string schemaName) : this(tableName, schemaName, string.Empty)
      {         
      }

      /// <summary>
	  /// CompareTo
      /// </summary>
      /// <param name="other"></param>
      /// <returns></returns>
      public  int CompareTo(DbTableIdentity other)
      {
         // Ordered by database, then schema, then table; other is passed first, so the order is
         // reversed from this instance's view, and a null other throws.
         var result = StringHelper.Compare(other.DatabaseName, _databaseName);
         if (result == 0)
         {
            result = StringHelper.Compare(other.SchemaName, _schemaName);
            if (result == 0)
            {
               result = StringHelper.Compare(other.TableName, _tableName);
            }
         }
         return result;
      }

	public string DatabaseName
      {
         get { return _databaseName; }
      }

      public string SchemaName
      {
         get { return _schemaName; }
      }

      public string TableName
      {
         get { return _tableName; }
      }

	/// <summary>
	/// Returns a string that represents the current object (overrides Object.ToString())
	/// </summary>
	/// <returns>Returns a string that represents the current object (overrides Object.ToString())</returns>
      public override string ToString()
      {
         // Empty parts drop their dot, e.g. database "", schema "dbo", table "Patient" gives
         // "dbo.Patient".
         string    fullyQualifiedName = StringHelper.Format("{0}{1}{2}{3}{4}", _databaseName, string.IsNullOrEmpty(_databaseName) ? string.Empty : ".", _schemaName, string.IsNullOrEmpty(_schemaName) ? string.Empty : ".", _tableName);
         return fullyQualifiedName;
      }
   }
}
