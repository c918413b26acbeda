using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    public class DirectoryHelper : IComponentResolvable
    {
        public virtual void Create(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the directory with its contents, if it exists, and creates it empty.
        /// </summary>
        public virtual void Recreate(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The files directly in the directory; an empty pattern matches all files.
        /// </summary>
        public virtual List<FileInfo> GetFileDetails(string path, string searchPattern, FileSortOptions sortOptions)
        {
            var files = new DirectoryInfo(path).GetFiles(string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern);
            switch (sortOptions)
            {
                case FileSortOptions.Name:
                    return files.OrderBy(x => x.Name, System.StringComparer.OrdinalIgnoreCase).ToList();
                case FileSortOptions.LastWriteTime:
                    return files.OrderBy(x => x.LastWriteTimeUtc).ToList();
                default:
                    return files.ToList();
            }
        }
    }

    public class FileHelper : IComponentResolvable
    {
        public virtual Stream OpenStreamForRead(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }

    public class StreamHelper : IComponentResolvable
    {
        /// <summary>
        /// Copies from the source's current position to its end, in chunks of bufferSizeInKb.
        /// </summary>
        public virtual void Copy(Stream source, Stream destination, int bufferSizeInKb)
        {
            source.CopyTo(destination, bufferSizeInKb * 1024);
        }
    }
}
