/*
 * Hands out read, write and upgradeable-read locks on one shared ReaderWriterLockSlim as
 * disposable tokens for using blocks. Each Get call builds a ReadWriteLock, whose constructor
 * blocks until the requested mode is entered and records that mode. Disposing the token exits the
 * same mode. Disposing the owner disposes the shared lock and clears the field.
 */
using System;
using System.Threading;

namespace Zentevik.Platform
{
    public class ReaderWriterLockSlimEx : IDisposable
    {
        ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _rwLock != null)
            {
                _rwLock.Dispose();
                _rwLock = null;
            }
        }

        public IDisposable GetReadLock()
        {
            // ReaderWriterLockSlim ties each held lock to the thread that entered it, so the token
            // must be disposed on that thread.
            return new ReadWriteLock(_rwLock, LockTypes.Read);
        }

        public IDisposable GetWriteLock()
        {
            return new ReadWriteLock(_rwLock, LockTypes.Write);
        }

        public IDisposable GetUpgradableReadLock()
        {
            return new ReadWriteLock(_rwLock, LockTypes.Upgradable);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class ReadWriteLock : IDisposable
    {
        private readonly ReaderWriterLockSlim _rwLock;
        /// <summary>
        /// This is set only after the Enter call returns, so ExitLock leaves exactly the mode that
        /// was entered.
        /// </summary>
        private LockTypes _currentLockType;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ExitLock();
            }
        }

        public ReadWriteLock(ReaderWriterLockSlim rwLock, LockTypes type)
        {
            _rwLock = rwLock;
            EnterLock(type);
        }

        public void EnterLock(LockTypes type)
        {
            // With a null lock nothing is entered and no mode is recorded.
            if (_rwLock == null)
                return;
            switch (type)
            {
                case LockTypes.Read:
                    _rwLock.EnterReadLock();
                    break;
                case LockTypes.Write:
                    _rwLock.EnterWriteLock();
                    break;
                case LockTypes.Upgradable:
                    _rwLock.EnterUpgradeableReadLock();
                    break;
            }
            _currentLockType = type;
        }

        public void ExitLock()
        {
            switch (_currentLockType)
            {
                case LockTypes.Read:
                    _rwLock.ExitReadLock();
                    // Resetting the mode after each exit makes a second ExitLock or Dispose skip
                    // the exit instead of releasing again.
                    _currentLockType = LockTypes.None;
                    break;
                case LockTypes.Write:
                    _rwLock.ExitWriteLock();
                    _currentLockType = LockTypes.None;
                    break;
                case LockTypes.Upgradable:
                    _rwLock.ExitUpgradeableReadLock();
                    _currentLockType = LockTypes.None;
                    break;
            }
            return;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
