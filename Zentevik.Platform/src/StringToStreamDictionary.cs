/*
 * Maps strings to streams and, when disposed, closes every stream it still holds; serialization
 * goes straight through to the base dictionary.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

namespace Zentevik.Platform
{
    /// <summary>
    /// <see cref="StringDictionary{V}"/> implementation for Streams.
    /// </summary>
    [Serializable]
    public class StringToStreamDictionary : StringDictionary<Stream>, IDisposable
    {
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool _isDisposed;

        protected virtual void Dispose(bool isCalledByUser)
        {
            if (_isDisposed)
                return;

            // Streams are closed only on an explicit Dispose, but the flag is set either way, so
            // no later call closes them.
            if (isCalledByUser)
                foreach (var stream in Values)
                    stream.Close();

            _isDisposed = true;
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        protected StringToStreamDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public StringToStreamDictionary()
        {
        }

        /// <inheritdoc cref="StringDictionary{V}.GetObjectData" />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Adds nothing to the base serialization.
            base.GetObjectData(info, context);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
