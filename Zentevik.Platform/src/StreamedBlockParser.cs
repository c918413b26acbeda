/*
 * Rebuilds length-prefixed blocks from a byte stream that arrives in pieces of any size. AddData
 * appends to one in-memory buffer. Consume walks that buffer from the start, moves each complete
 * header-plus-payload block into the caller's lists, and keeps any trailing partial block for the
 * next call. By default the header's first four bytes hold the total block length, header
 * included; GetPayloadLengthFromHeader can be overridden for other layouts. Neither method takes a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zentevik.Platform
{
    public class StreamedBlockParser : IDisposable
    {
        private MemoryStream _currentBlock = new MemoryStream();

        private readonly int _maxAcceptedMessageSize;
        private readonly int _headerSize;

        /// <summary>
        /// For the default length read, headerSize must be at least 4. maxAcceptedMessageSize
        /// limits the payload length, not the whole block.
        /// </summary>
        public StreamedBlockParser(int headerSize, int maxAcceptedMessageSize)
        {
            _headerSize = headerSize;
            _maxAcceptedMessageSize = maxAcceptedMessageSize;
        }

        public void AddData(byte[] data, int offset, int length)
        {
            if (_isDisposed)
            {
                return;
            }

            // Seeking to the end is needed because Consume can leave the position in the middle of
            // the stream.
            _currentBlock.Seek(0, SeekOrigin.End);
            _currentBlock.Write(data, offset, length);
        }

        public bool Consume(List<byte[]> headers, List<byte[]> payloads)
        {
            if (_isDisposed)
            {
                return false;
            }

            _currentBlock.Seek(0, SeekOrigin.Begin);
            var previousPosition = 0L;

            while (true)
            {
                // Fewer bytes than one header remain, so they are kept until more data arrives.
                if (_currentBlock.Length - _currentBlock.Position < _headerSize)
                {
                    break;
                }

                // leaveOpen true keeps _currentBlock usable after the reader is disposed. The
                // Unicode encoding plays no part because only ReadBytes is called.
                using (var reader = new BinaryReader(_currentBlock, System.Text.Encoding.Unicode, true))
                {
                    var headerBytes = reader.ReadBytes(_headerSize);
                    var payloadLength = GetPayloadLengthFromHeader(headerBytes);

                    // A negative or oversized length makes Consume return false. Blocks parsed
                    // earlier in this call are already in the lists, and the buffer is not
                    // trimmed.
                    if (payloadLength > _maxAcceptedMessageSize || payloadLength < 0)
                    {
                        return false;
                    }

                    // If the payload is incomplete, the loop breaks before previousPosition
                    // advances, so this header is read again on the next Consume.
                    if (_currentBlock.Length - _currentBlock.Position < payloadLength)
                    {
                        break;
                    }

                    var payloadBytes = reader.ReadBytes(payloadLength);
                    headers.Add(headerBytes);
                    payloads.Add(payloadBytes);
                }

                previousPosition = _currentBlock.Position;
            }

            // Consumed bytes are dropped by copying the rest into a new stream. For example, 15
            // buffered bytes with one 10-byte block consumed leave a 5-byte buffer. If nothing was
            // consumed, the buffer stays as it is.
            if (previousPosition != 0)
            {
                _currentBlock.Seek(previousPosition, SeekOrigin.Begin);
                var buffer = new MemoryStream();
                _currentBlock.CopyTo(buffer);
                _currentBlock.Dispose();
                _currentBlock = buffer;
            }

            return true;
        }

        protected virtual int GetPayloadLengthFromHeader(byte[] headerBytes)
        {
            // With headerSize 4 and a header value of 10, the payload length is 6. checked makes a
            // value near int.MinValue throw OverflowException instead of wrapping to a large
            // positive length.
            var payloadLength = checked(BitConverter.ToInt32(headerBytes, 0) - _headerSize);
            return payloadLength;
        }

        private bool _isDisposed;

        /// <summary>
        /// After disposal, AddData ignores its data and Consume returns false.
        /// </summary>
        protected virtual void Dispose(bool isCalledByUser)
        {
            if (_isDisposed)
            {
                return;
            }

            if (isCalledByUser)
            {
                _currentBlock.Dispose();
            }

            _isDisposed = true;
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
