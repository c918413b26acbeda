// Stands in for the Android platform: the Java.Lang, Java.IO, Java.Util and Java.Interop types the app calls.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.Lang
{
    /// <summary>Base of every platform object; disposing only runs Dispose(bool).</summary>
    public class Object : IJavaObject, IJavaPeerable, IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        /// <summary>
        /// Always zero in this stub, as no Java instance stands behind the object; in
        /// Xamarin.Android a live object's handle refers to its Java instance.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
    }

    public class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) { _value = value; }

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is String s && s._value == _value;

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public class ClassLoader : Object
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

}

namespace Java.IO
{
    /// <summary>A path on the host's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string AbsolutePath { get; }

        /// <summary>
        /// Gives the absolute path, unlike Java's getPath, which returns the path as it was passed
        /// in.
        /// </summary>
        public string Path => AbsolutePath;

        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public bool IsDirectory => System.IO.Directory.Exists(AbsolutePath);

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        /// <summary>
        /// Creates missing parent directories too, whereas Java's mkdir returns false when the
        /// parent does not exist.
        /// </summary>
        public bool Mkdir() => Mkdirs();

        public bool Delete()
        {
            if (System.IO.File.Exists(AbsolutePath))
            {
                System.IO.File.Delete(AbsolutePath);
                return true;
            }
            if (System.IO.Directory.Exists(AbsolutePath))
            {
                // A non-empty directory makes Directory.Delete throw IOException here, where
                // Java's delete returns false.
                System.IO.Directory.Delete(AbsolutePath);
                return true;
            }
            return false;
        }

        public File[] ListFiles()
        {
            if (!IsDirectory)
            {
                return null;
            }
            var files = new List<File>();
            foreach (var entry in System.IO.Directory.GetFileSystemEntries(AbsolutePath))
            {
                files.Add(new File(entry));
            }
            return files.ToArray();
        }

        public long Length() => System.IO.File.Exists(AbsolutePath) ? new System.IO.FileInfo(AbsolutePath).Length : 0;

        public override string ToString() => AbsolutePath;
    }

    /// <summary>An open file: the host's stream and the part of it that is meant.</summary>
    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(System.IO.Stream stream) { Stream = stream; }

        public System.IO.Stream Stream { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileInputStream : Java.Lang.Object
    {
        public FileInputStream(File file)
        {
            FD = new FileDescriptor(System.IO.File.OpenRead(file.AbsolutePath));
        }

        public FileDescriptor FD { get; }

        public void Close() => FD.Dispose();
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly System.IO.FileStream _stream;

        public FileOutputStream(File file, bool append)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file.AbsolutePath));
            _stream = new System.IO.FileStream(file.AbsolutePath, append ? System.IO.FileMode.Append : System.IO.FileMode.Create);
        }

        public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        public void Close() => _stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly System.Globalization.CultureInfo _culture;

        public Locale(System.Globalization.CultureInfo culture) { _culture = culture; }

        /// <summary>The host's current culture, as language_COUNTRY.</summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country => _culture.Name.Contains("-") ? _culture.Name.Substring(_culture.Name.IndexOf('-') + 1) : string.Empty;

        public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
    }
}
