/*
 * Holds a username and password as SecureString values, each starting empty, and disposes
 * whichever one it holds when that property is replaced or the whole object is disposed.
 */
using System;
using System.Security;

namespace Zentevik.CareTouch.Android.Imprivata
{
    public class ImprivataUserCredentials : IDisposable
    {
        private SecureString _username = new SecureString();
        private SecureString _password = new SecureString();
        private bool disposedValue;

        public SecureString Username
        {
            get => _username;
            set
            {
                // The old value is disposed before the new one is stored, so any reference
                // obtained earlier from the getter becomes unusable.
                _username.Dispose();
                _username = value;
            }
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                _password.Dispose();
                _password = value;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _username.Dispose();
                    _password.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
