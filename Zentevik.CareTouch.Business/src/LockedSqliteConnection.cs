using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public class LockedSqliteConnection : IDisposable
    {
        private readonly Microsoft.Data.Sqlite.SqliteConnection _connection;
        private readonly Microsoft.Data.Sqlite.SqliteTransaction _sqliteTransaction;
        private readonly object _lock;
        private bool _isDisposed;

        public LockedSqliteConnection(Microsoft.Data.Sqlite.SqliteConnection connection, object sharedLock, bool singleTransaction = false)
        {
            _lock = sharedLock;
            _connection = connection;

            // Held until Dispose. Monitor locks belong to a thread, so dispose on the thread that
            // constructed this wrapper.
            System.Threading.Monitor.Enter(_lock);

            if (singleTransaction)
            {
                _sqliteTransaction = connection.BeginTransaction();
            }
        }

        public Microsoft.Data.Sqlite.SqliteConnection Connection
        {
            get { return _connection; }
        }

        public Microsoft.Data.Sqlite.SqliteCommand CreateCommand()
        {
            return _connection.CreateCommand();
        }

        /// <summary>
        /// With singleTransaction set, commits all work done through this wrapper. Work not
        /// committed by the time of Dispose is rolled back.
        /// </summary>
        public void Commit()
        {
            _sqliteTransaction.Commit();
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose must not exit the monitor again.
            if (!_isDisposed)
            {
                try
                {
                    if (_sqliteTransaction != null)
                    {
                        // Disposing a transaction that Commit did not complete rolls it back, so
                        // an exception inside the using block leaves none of its work behind.
                        _sqliteTransaction.Dispose();
                    }
                }
                finally
                {
                    _isDisposed = true;
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
