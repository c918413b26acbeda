namespace Zentevik.Platform
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// Compress and uncompress byte array data
    /// </summary>
    public static class CompressionHelper
    {
        /// <summary>
        /// Compresss a byte array
        /// </summary>
        /// <param name="input">The byte array to compress</param>
        /// <returns>The compressed data</returns>
        public static byte[] CompressBytes(byte[] input)
        {
            byte[] result;

            using (var stream = new MemoryStream())
            {
                using (var zip = new GZipStream(stream, CompressionMode.Compress))
                {
                    zip.Write(input, 0, input.Length);
                    // The gzip stream must be closed before ToArray so that the final block and
                    // the trailer are written into the memory stream.
                    zip.Close();
                    result = stream.ToArray();
                }

                stream.Close();
            }

            return result;
        }

        /// <summary>
        /// Uncompress a byte array
        /// </summary>
        /// <param name="input">The byte array to uncompress</param>
        /// <returns>The uncompressed data</returns>
        public static byte[] UncompressBytes(byte[] input)
        {
            // Any failure, including null input or data that is not gzip, gives an empty array.
            // Because of this, an empty result cannot be told apart from a failure.
            var resultList = new List<byte>();

            try
            {
                using (var stream = new MemoryStream(input))
                {
                    using (var zip = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        var read = zip.ReadByte();
                        while (read != -1)
                        {
                            resultList.Add((byte)read);
                            read = zip.ReadByte();
                        }
                        zip.Close();
                    }
                    stream.Close();
                }
            }
            catch (Exception)
            {
                return new byte[0];
            }

            return resultList.ToArray();
        }

        /// <summary>
        /// Compresses a MemoryStream
        /// </summary>
        /// <param name="inputStream">The MemoryStream to compress</param>
        /// <returns>a byte[] containing the compressed stream prefixed with the stream length</returns>
        public static byte[] Compress(MemoryStream inputStream)
        {
            // Store length in bytes of input stream and convert to byte array
            var inputBytes = inputStream.ToArray();
            // Output layout: a 4-byte uncompressed length in BitConverter (machine) byte order,
            // followed by the gzip data. For example, 1000 input bytes give the prefix E8 03 00 00
            // on a little-endian machine.
            var swStream = new MemoryStream();

            // leaveOpen is true so swStream is still readable after disposal has flushed the gzip
            // trailer.
            using (var gZipStream = new GZipStream(swStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(inputBytes, 0, inputBytes.Length);
            }

            var bytesTemp = swStream.ToArray();
            var bytes = new byte[bytesTemp.Length + 4];
            Buffer.BlockCopy(bytesTemp, 0, bytes, 4, bytesTemp.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(inputBytes.Length), 0, bytes, 0, 4);

            return bytes;
        }

        /// <summary>
        /// Uncompresses a MemoryStream
        /// </summary>
        /// <param name="compressedData">The byte[] to uncompress</param>
        /// <returns>A MemoryStream containing the decompressed data</returns>
        public static MemoryStream Uncompress(byte[] compressedData)
        {
            // Expects the layout written by Compress, so at least 4 bytes are needed. The prefix
            // alone decides the size of the output.
            var myMemoryStream = new MemoryStream();

            // How we unzip from a byte array
            var myMemoryStream2 = new MemoryStream();

            // Get size of file from buffer
            var myBytes = BitConverter.ToInt32(compressedData, 0);

            myMemoryStream2.Write(compressedData, 4, compressedData.Length - 4);

            // The output is exactly the prefixed length. Shorter data leaves trailing zeros, and
            // longer data is cut off.
            byte[] myFile = new byte[myBytes];

            myMemoryStream2.Position = 0;

            using (var s = new GZipStream(myMemoryStream2, CompressionMode.Decompress))
            {
                int offset = 0;
                int read;
                // Read can return fewer bytes than asked, so it repeats until the buffer is full
                // or the stream ends.
                while (offset < myFile.Length && (read = s.Read(myFile, offset, myFile.Length - offset)) > 0)
                {
                    offset += read;
                }
            }

            myMemoryStream.Write(myFile, 0, myFile.Length);
            // Rewound so the caller reads from the start.
            myMemoryStream.Position = 0;

            return myMemoryStream;
        }
    }
}
