using System;
using System.IO;

namespace Zentevik.Platform
{
    /// <summary>
    /// This class provide an ability to watch a folder(s) and provide high level event notification when anything chnaged in the folders.
    /// Currently support only file creation.
    /// </summary>
    /// <exclude />
    public class FileSystemWatcherEx : IDisposable
    {
       private readonly FileSystemWatcher _fileSystemWatcher;

        public FileSystemWatcherEx(string path, string fileFilter) :
            this(new FileSystemWatcher(path, fileFilter))
        {
        }

        /// <summary>
        /// Configures the watcher passed in and takes ownership of it: disposing this instance
        /// disposes it. Events are only raised after Start.
        /// </summary>
        public FileSystemWatcherEx(FileSystemWatcher fileSystemWatcher)
        {
            _fileSystemWatcher = fileSystemWatcher;
            // Replaces any NotifyFilter already set on the supplied watcher.
            _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastAccess | NotifyFilters.LastWrite;
            _fileSystemWatcher.Error += new System.IO.ErrorEventHandler(OnError);
            _fileSystemWatcher.Created += new System.IO.FileSystemEventHandler(OnCreated);
        }

        public virtual event System.EventHandler<System.IO.FileSystemEventArgs> FileCreated;
        
        /// <summary>
        /// There is no finalizer here, so only the user-called path does work.
        /// </summary>
        protected void Dispose(bool isCalledByUser)
        {
            // Dispose managed objects
            if (isCalledByUser == false)
                return;

            _fileSystemWatcher.Dispose();
        }

        /// <summary>
        /// Turning raising off and on again restarts monitoring after an error while the folder is
        /// reachable, so later file creations are still reported. Changes missed before the error are not replayed.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            _fileSystemWatcher.EnableRaisingEvents = false;
            try
            {
                _fileSystemWatcher.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
                // The folder cannot be watched now; leave monitoring off rather than end the process.
            }
        }
        
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            // Runs on the watcher's callback thread, not on the thread that called Start.
            DelegateHelper.Fire(FileCreated, this, e);
        }

        public virtual void Start() => _fileSystemWatcher.EnableRaisingEvents = true;

        public virtual void Stop() => _fileSystemWatcher.EnableRaisingEvents = false;

        #region IDisposable Members
        // Do not change or add overloaded Dispose methods.   
        /// <summary>
        /// Disposes all the resources used by this object.
        /// </summary>
        /// <remarks>You should call Dispose when you are finished using the object.</remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion //IDisposable Members
    }
}
