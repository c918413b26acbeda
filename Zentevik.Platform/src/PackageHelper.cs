/*
 * Builds and reads ZIP files through System.IO.Packaging and tracks each stored entry with a
 * package-level relationship of one fixed type. An instance owns one open package from
 * construction until Dispose. The static members open packages briefly, either to list or extract
 * the parts reachable through those relationships or to build a package from loose files and
 * directory trees. Writes go through AddStreamToPackage, which creates a part and its relationship
 * once and overwrites the content on later writes. Readers (ExtractAll, GetDataStreams,
 * GetPackageTitles) see only parts that have such a relationship.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    public class PackageHelper : IDisposable
    {
        private bool _isDisposed;
        /// <summary>
        /// Every part this class creates is linked by this relationship type, and the readers look
        /// parts up by it, so both sides must use the same value.
        /// </summary>
        private const string PackageRelationshipType = @"http://schemas.microsoft.com/opc/2006/sample/document";
        /// <summary>
        /// Static, so writes from all instances and from the static methods that write through an
        /// instance are serialized against each other.
        /// </summary>
        private static readonly object _lock = new object();
        private readonly Package _package;

        /// <summary>
        /// Resolved once when the type is first used and shared by every instance and static
        /// method.
        /// </summary>
        private static readonly DirectoryHelper _directoryHelper = ComponentResolver.Resolve<DirectoryHelper>();
        private static readonly FileHelper _fileHelper = ComponentResolver.Resolve<FileHelper>();
        private static readonly StreamHelper _streamHelper = ComponentResolver.Resolve<StreamHelper>();

        #region Public Methods

        public PackageHelper(string destinationPath)
        {
            // OpenOrCreate with ReadWrite lets the same constructor start a new archive or append
            // to an existing one; the package stays open until Dispose closes it.
            _package = Package.Open(destinationPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        public void AddStreamToZipFile(string key, Stream valueStream, string zipFilePath, CompressionOption compressionOption)
        {
            lock (_lock)
            {
                // Writes into the archive at zipFilePath through a short-lived instance, so the
                // data lands in that file and not in this instance's own package.
                using (var packageHelper = new PackageHelper(zipFilePath))
                {
                    packageHelper.AddStreamToPackage(valueStream, key, compressionOption);
                }
            }
        }

        public void AddStreamsToZipFile(StringToStreamDictionary dataStreams, CompressionOption compressionOption)
        {
            lock (_lock)
            {
                foreach (var pair in dataStreams)
                {
                    AddStreamToPackage(pair.Value, pair.Key, compressionOption);
                }
            }
        }

        /// <summary>
        /// Entry keys are file names relative to baseDirectory. With baseDirectory "C:\in",
        /// "C:\in\x.txt" becomes "x.txt" and "C:\in\sub\x.txt" becomes "sub\x.txt". With no
        /// baseDirectory, only the bare file name is kept.
        /// </summary>
        public static void AddFilesToZipFile(StringList files, string zipFilePath, CompressionOption compressionOption, string baseDirectory = "")
        {
            using (var dataStreams = new StringToStreamDictionary())
            {
                foreach (var fileName in files)
                {
                    var dataStream = _fileHelper.OpenStreamForRead(fileName);
                    if (string.IsNullOrEmpty(baseDirectory) || StringHelper.IsEqual(Path.GetDirectoryName(fileName), baseDirectory))
                    {
                        dataStreams.Add(Path.GetFileName(fileName), dataStream);
                    }
                    else
                    {
                        // Removes the first occurrence of baseDirectory and then the leading
                        // backslashes. If baseDirectory does not occur in fileName, IndexOf
                        // returns -1 and Remove throws.
                        var key = fileName.Remove(fileName.IndexOf(baseDirectory, System.StringComparison.CurrentCulture), baseDirectory.Length)
                                          .TrimStart("\\".ToCharArray());
                        dataStreams.Add(key, dataStream);
                    }
                }
                using (var packageHelper = new PackageHelper(zipFilePath))
                {
                    packageHelper.AddStreamsToZipFile(dataStreams, compressionOption);
                }
            }
        }

        public static void ExtractPackagePart(string zipFilePath, Uri packagePartUri, string targetDirectory)
        {
            // The target directory is recreated before the archive is opened, so anything already
            // in it is replaced even if the part lookup then fails.
            _directoryHelper.Recreate(targetDirectory);
            using (var zipPackage = Package.Open(zipFilePath, FileMode.Open, FileAccess.Read))
            {
                var packagePart = zipPackage.GetPart(packagePartUri);
                ExtractPackagePart(packagePart, targetDirectory);
            }
        }

        public static UriList GetPackageTitles(string zipFilePath)
        {
            var titles = new UriList();
            // Any failure, such as a missing or invalid file, is only traced as a warning. The
            // caller then gets the titles collected so far, possibly an empty list.
            try
            {
                using (Package package = Package.Open(zipFilePath, FileMode.Open, FileAccess.Read))
                {
                    foreach (var relationship in package.GetRelationshipsByType(PackageRelationshipType))
                    {
                        titles.Add(relationship.TargetUri);
                    }
                }
            }
            catch (Exception err)
            {
                TraceHelper.Warn(err.Message);
            }
            return titles;
        }

        public static void ExtractAll(string zipFilePath, string targetDirectory)
        {
            ExtractAll(zipFilePath, targetDirectory, true);
        }

        public static void ExtractAll(string zipFilePath, string targetDirectory, bool recreateDirectory)
        {
            if (recreateDirectory)
            {
                _directoryHelper.Recreate(targetDirectory);
            }

            // FileShare.Read lets other readers open the same archive while extraction runs.
            using (var zipPackage = Package.Open(zipFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                foreach (var relationship in zipPackage.GetRelationshipsByType(PackageRelationshipType))
                {
                    // Relationship targets are relative, so they are resolved against the package
                    // root to get the absolute part URI that GetPart expects.
                    var uri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                    var packagePart = zipPackage.GetPart(uri);

                    ExtractPackagePart(packagePart, targetDirectory);
                }
            }
        }

        public static void Compress(string[] directories, string destinationPath)
        {
            using (var packageHelper = new PackageHelper(destinationPath))
            {
                packageHelper.AddDirectoriesToPackage(directories);
            }
        }

        public static StringList GetCompressedFolderNames(string zipFilePath)
        {
            if (!File.Exists(zipFilePath))
            {
                return new StringList();
            }

            var names = new StringList();
            using (var package = Package.Open(zipFilePath, FileMode.Open, FileAccess.Read))
            {
                foreach (var part in package.GetParts())
                {
                    var namestring = part.Uri.ToString();
                    // Takes the first token of the part URI split on ':' and '/', which for parts
                    // written by Compress is the top-level folder name. Duplicates are skipped, so
                    // each folder appears once.
                    var fileName = StringHelper.Tokenize(namestring, Uri.SchemeDelimiter.ToCharArray())[0];
                    if (!names.Contains(fileName))
                    {
                        names.Add(fileName); 
                    }
                }
            }
            return names;
        }

        #endregion

        #region Private Methods

        private static void ExtractPackagePart(PackagePart packagePart, string targetDirectory)
        {
            // The leading slash is trimmed so Path.Combine appends the part path under
            // targetDirectory instead of treating it as rooted.
            string path = packagePart.Uri.ToString()
                .TrimStart(new[] { '/' });

            // The Uri constructor needs an absolute path here, so targetDirectory must combine to
            // a full path; LocalPath then gives the file-system form used to create the file.
            Uri partUri = new Uri(Path.Combine(targetDirectory, path));
            _directoryHelper.Create(Path.GetDirectoryName(partUri.LocalPath));

            using (var fileStream = new FileStream(partUri.LocalPath, FileMode.Create))
            {
                _streamHelper.Copy(packagePart.GetStream(), fileStream, 10);
            }
        }

        private void AddStreamToPackage(Stream dataStream, string pathInPackage, CompressionOption compressionOption)
        {
            // The key is prefixed with a separator to form a relative path that CreatePartUri can
            // turn into a part URI.
            var pathUri = new Uri($"\\{pathInPackage}", UriKind.Relative);
            var packUri = PackUriHelper.CreatePartUri(pathUri);

            PackagePart packagePart;
            // Reusing an existing part avoids a duplicate relationship; FileMode.Create on its
            // stream replaces the old content.
            if (_package.PartExists(packUri))
            {
                packagePart = _package.GetPart(packUri);
            }
            else
            {
                packagePart = _package.CreatePart(packUri, "text/xml", compressionOption);
                // A relationship of PackageRelationshipType is added when a part is created. ExtractAll and
                // GetDataStreams only find parts through these relationships.
                _package.CreateRelationship(packagePart.Uri, TargetMode.Internal, PackageRelationshipType);
            }
            Copy(dataStream, packagePart.GetStream(FileMode.Create, FileAccess.ReadWrite));

        }

        /// <summary>
        /// Keys are startingDirectory plus the file name, e.g. "Logs" and "a.txt" give
        /// "Logs\a.txt". Only the files directly in directory are opened here; subdirectories are
        /// handled by the caller's recursion.
        /// </summary>
        private static StringToStreamDictionary GetDataStreams(string startingDirectory, string directory)
        {
            var streams = new StringToStreamDictionary();
            var fileInfos = _directoryHelper.GetFileDetails(directory, string.Empty, FileSortOptions.None);
            foreach (var fileInfo in fileInfos)
            {
                var stream = _fileHelper.OpenStreamForRead(fileInfo.FullName);
                streams.Add(Path.Combine(startingDirectory, fileInfo.Name), stream);
            }
            return streams;
        }

        private void AddDirectoriesToPackage(string[] directories)
        {
            foreach (var directory in directories)
            {
                // Only the last path segment is kept, so "C:\data\Logs" stores its entries under
                // "Logs". A trailing separator yields an empty name, and the keys then start at
                // the file names.
                var startingDirectory = Path.GetFileName(directory);
                CompressPackagePart(startingDirectory, directory);
            }
        }

        /// <summary>
        /// Adds this directory's files, then recurses into each subdirectory with the key prefix
        /// extended. For example, "C:\data\Logs\Old" becomes the prefix "Logs\Old".
        /// </summary>
        private void CompressPackagePart(string startingDirectory, string directory)
        {
            var subDirectories = Directory.GetDirectories(directory);
            using (var dataStreams = GetDataStreams(startingDirectory, directory))
            {
                AddStreamsToZipFile(dataStreams, CompressionOption.Normal);
            }
            foreach (var subDirectory in subDirectories)
            {
                var subStartingDirectory = Path.Combine(startingDirectory, Path.GetFileName(subDirectory));
                CompressPackagePart(subStartingDirectory, subDirectory);
            }
        }

        private void Copy(Stream source, Stream destination)
        {
            // Rewinds seekable sources so a stream that has already been read is stored in full.
            // Non-seekable sources are copied from their current position.
            if (source.CanSeek)
            {
                source.Seek(0, SeekOrigin.Begin);
            }
            source.CopyTo(destination);
        }

        #endregion

        /// <summary>
        /// Copies each matching part into a MemoryStream so the result stays usable after the
        /// package is closed; the caller owns the returned streams. Keys have no leading slash and
        /// must match streamsOfInterest in that form.
        /// </summary>
        public static StringToStreamDictionary GetDataStreams(string zipFilePath, StringList streamsOfInterest)
        {
            var dataStreams = new StringToStreamDictionary();
            using (var zipPackage = Package.Open(zipFilePath, FileMode.Open, FileAccess.Read))
            {
                foreach (var relationship in zipPackage.GetRelationshipsByType(PackageRelationshipType))
                {
                    var uri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
                    string key = uri.ToString().TrimStart(new[] { '/' });
                    if (streamsOfInterest.Contains(key))
                    {
                        var packagePart = zipPackage.GetPart(uri);
                        var dataStream = new MemoryStream();
                        _streamHelper.Copy(packagePart.GetStream(), dataStream, 10);
                        dataStreams.Add(key, dataStream);
                    }
                }
            }
            return dataStreams;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="isCalledByUser">True if the method is called by the user; otherwise, false.</param>
        protected virtual void Dispose(bool isCalledByUser)
        {
            // Makes repeated Dispose calls harmless; the package is closed at most once.
            if (!_isDisposed)
            {
                // The package is closed only on an explicit Dispose, not when called with false.
                if (isCalledByUser)
                {
                    _package.Close();
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Releases the resources used by the PackageHelper object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
