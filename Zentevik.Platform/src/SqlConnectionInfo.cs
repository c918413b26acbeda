using System;

namespace Zentevik.Platform
{
   /// <summary>
   /// This is a class that contains the information required to create an SQL Server connection string.
   /// </summary>
   [Serializable]
   public class SqlConnectionInfo
   {
      #region Private Fields
      /// <summary>
      /// Fields start empty rather than null, so unset values format and test as empty strings.
      /// </summary>
      private string _databaseName = String.Empty;
      private string _serverName = String.Empty;
      private string _instanceName = String.Empty;
      private string _userName = String.Empty;
      private string _userPassword = String.Empty;
      private string _offloadedServer = String.Empty;
      #endregion Private Fields
      
      #region Constructors
      /// <summary>
      /// Default constructor. 
      /// Creates an instance of object with 
      /// <see cref="SqlConnectionInfo.DatabaseName"><PropertyReference/></see>, <see cref="SqlConnectionInfo.ServerName"><PropertyReference/></see>, <see cref="SqlConnectionInfo.InstanceName"><PropertyReference/></see> set to their default values.
      /// </summary>
      /// <seealso cref="SqlConnectionInfo.DatabaseName"><PropertyReference/></seealso>
      /// <seealso cref="SqlConnectionInfo.ServerName"><PropertyReference/></seealso>
      /// <seealso cref="SqlConnectionInfo.InstanceName"><PropertyReference/></seealso>
      public SqlConnectionInfo()
      {
      }
      
      public SqlConnectionInfo(string databaseName,
                                string serverName,
                                string instanceName,
                                string userName,
                                string password)
      {
         _databaseName = databaseName;
         _serverName = serverName;
         _instanceName = instanceName;
         _userName = userName;
         _userPassword = password;
      }

      #endregion

      #region Properties
      /// <summary>
      /// Access for UserPassword
      /// </summary>
      /// <value>The Sql server database user's password</value>
      public string UserPassword
      {
         get { return _userPassword; }
         set { _userPassword = value; }
      }

      /// <summary>
      /// Access for UserName
      /// </summary>
      public string UserName
      {
         get { return _userName; }
         set { _userName = value; }
      }
      
      /// <summary>
      /// Access for InstanceName
      /// </summary>
      /// <value>The name of the instance where the database is installed.</value>
      public string InstanceName
      {
         get { return _instanceName; }
         set { _instanceName = value; }
      }
      
      /// <summary>
      /// Access for ServerName
      /// </summary>
      /// <value>The name, or the TCP/IP address of the server where the database is installed.</value>
      public string ServerName
      {
         get { return _serverName; }
         set { _serverName = value; }
      }

      /// <summary>
      /// Access for OffloadedServer
      /// </summary>
      /// <value>The server that contains offloaded PMF/AIMA data.</value>
      public string OffloadedServer 
      {
         get { return _offloadedServer; }
         set { _offloadedServer = value; }
      }
      
      /// <summary>
      /// Access for DatabaseName
      /// </summary>
      /// <value>The name of the database.</value>
      public string DatabaseName
      {
         get { return _databaseName; }
         set { _databaseName = value; }
      }
	
	/// <summary>
      /// Access for IsSqlAuthentication
      /// </summary>
      public bool IsSqlAuthentication
      {
         // Any non-empty user name selects SQL authentication; with an empty one the connection
         // uses integrated security.
         get { return (String.IsNullOrEmpty (UserName) == false); }
      }
      #endregion

      /// <summary>
      /// Returns a string that represents the current object (overrides Object.ToString())
      /// </summary>
      /// <returns>Returns a string that represents the current object (overrides Object.ToString())</returns>      
      public override string ToString()
      {
         // The password and the database are left out of this text, so it can be logged without
         // exposing credentials.
         String retVal = StringHelper.Format("ServerName: {0}. InstanceName: {1}. UserName: {2}."
            , ServerName, InstanceName, UserName);
         return retVal;
      }
   }
}
