/*
 * Reads resources embedded in an assembly and writes content out to files.
 * GetEmbeddedResourceStream finds a resource by name suffix and returns its open stream,
 * GetFormattedData reads a whole resource into a byte array, and the two Copy methods write to a
 * path only when no file is there, or after deleting it when forceWrite is set.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public sealed class EmbeddedResourceHelper
    {
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            // The first manifest name ending with resourceFileName wins, so "icon.png" can match
            // both "App.Resources.icon.png" and "App.Resources.big_icon.png", whichever is listed
            // first.
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => StringHelper.EndsWith(x, resourceFileName));

            if (!string.IsNullOrEmpty(resourceName))
                return assembly.GetManifestResourceStream(resourceName);

            // Null signals that no resource name matched; callers must check before reading.
            return null;
        }

        /// <summary>
        /// Gets the formatted data.
        /// </summary>
        /// <returns>The formatted data.</returns>
        /// <param name="assembly">Resource Assembly.</param>
        /// <param name="filePath">File path.</param>
        /// <param name="isFullPath">Flag to decide if the provided string is full/partial path</param>
        public static byte[] GetFormattedData(Assembly assembly, string filePath, bool isFullPath = false)
        {
            var resourceFilePath = filePath;
            if (!isFullPath) {
                // A partial path is prefixed with the assembly's simple name and ".Resources.", so
                // assembly "App" and "sounds.wav" give "App.Resources.sounds.wav".
                resourceFilePath = $"{assembly.GetName().Name}.Resources.{filePath}";
            }
            byte[] data = null;
            if (!string.IsNullOrEmpty(resourceFilePath))
            {
                using (var stream = assembly.GetManifestResourceStream(resourceFilePath))
                {
                    var byteCount = 0;
                    var totalBytes = stream.Length;
                    var bytesRemaining = totalBytes;
                    data = new byte[totalBytes];
                    // Read may return fewer bytes than requested, so the loop asks only for the
                    // remainder each pass: a 5000-byte resource read as 4096 bytes first gets a
                    // second request for 904.
                    while (byteCount < totalBytes)
                    {
                        bytesRemaining = totalBytes - byteCount;
                        byteCount += stream.Read(data, byteCount, Convert.ToInt32(bytesRemaining));
                    }
                }
            }
            return data;
        }

        public static void CopyStringContent(string filePath, string fileContent, bool forceWrite)
        {
            if (forceWrite && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            if (!File.Exists(filePath))
            {
                using (var textStream = new StreamWriter(filePath, true))
                {
                    textStream.Write(fileContent);
                }
            }
        }

        public static void CopyStreamContent(string destinationPath, Stream sourceStream, bool forceWrite)
        {
            if (forceWrite)
            {
                // File.Delete does not throw when the file is absent, so no existence check is
                // needed here.
                File.Delete(destinationPath);
            }
            if (!File.Exists(destinationPath))
            {
                // Disposing the BinaryReader closes sourceStream, so the caller's stream is closed
                // after a copy; when the file already exists and is kept, the stream is left open.
                using (var binaryReader = new BinaryReader(sourceStream))
                {
                    using (var fileStream = new FileStream(destinationPath, FileMode.Create))
                    {
                        using (var binaryWriter = new BinaryWriter(fileStream))
                        {
                            // Read bytes from the source stream in 2k chunks
                            var bufferSize = 2048;
                            var buffer = new byte[bufferSize];
                            var bytesRead = 0;
                            while ((bytesRead = binaryReader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                binaryWriter.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
        }
    }
}
