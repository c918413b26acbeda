/*
 * Passes stream operations and properties straight through to the SslStream supplied at
 * construction, adding only disposal that runs once. Every member is virtual, so a subclass can
 * replace any of them. Callers can reach the raw stream through SslStream for anything not exposed
 * here.
 */
using System;
using System.Net.Security;

namespace Zentevik.Platform
{
    public class SslStreamWrapper : IDisposable
    {
        private readonly object _lock = new object();

        /// <summary>
        /// The stream is stored as given and owned from then on: Dispose(true) disposes it.
        /// </summary>
        public SslStreamWrapper(SslStream sslStream)
        {
            SslStream = sslStream;
        }

        public virtual SslStream SslStream { get; }

        public virtual bool IsAuthenticated => SslStream.IsAuthenticated;

        public virtual bool IsMutuallyAuthenticated => SslStream.IsMutuallyAuthenticated;

        public virtual bool IsEncrypted => SslStream.IsEncrypted;

        /// <summary>
        /// SslStream does not support seeking, so Position, Seek and SetLength throw
        /// NotSupportedException from the underlying stream.
        /// </summary>
        public virtual long Position { get => SslStream.Position; set => SslStream.Position = value; }

        public virtual int ReadTimeout { get => SslStream.ReadTimeout; set => SslStream.ReadTimeout = value; }

        public virtual bool CanRead => SslStream.CanRead;

        public virtual bool CanWrite => SslStream.CanWrite;

        public virtual int WriteTimeout { get => SslStream.WriteTimeout; set => SslStream.WriteTimeout = value; }

        /// <summary>
        /// EndRead and EndWrite finish operations begun directly on SslStream, since this class
        /// exposes no Begin methods. EndRead returns 0 at end of stream.
        /// </summary>
        public virtual int EndRead(IAsyncResult asyncResult)
        {
            return SslStream.EndRead(asyncResult);
        }

        public virtual void EndWrite(IAsyncResult asyncResult)
        {
            SslStream.EndWrite(asyncResult);
        }

        public virtual void Flush()
        {
            SslStream.Flush();
        }

        public virtual int Read(byte[] buffer, int offset, int count)
        {
            return SslStream.Read(buffer, offset, count);
        }

        public virtual long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return SslStream.Seek(offset, origin);
        }

        public virtual void SetLength(long value)
        {
            SslStream.SetLength(value);
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            SslStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Writes the whole buffer, the same as Write(buffer, 0, buffer.Length).
        /// </summary>
        public virtual void Write(byte[] buffer)
        {
            SslStream.Write(buffer);
        }

        private bool _isDisposed;

        /// <summary>
        /// The lock and flag make the stream be disposed at most once. With isCalledByUser false,
        /// the stream is left alone and only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                if (isCalledByUser)
                {
                    SslStream?.Dispose();
                }

                _isDisposed = true;
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
