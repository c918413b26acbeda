using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Zentevik.Platform
{
    /// <summary>
    /// Wraps an enhanced metafile that is recorded into memory.
    /// </summary>
    public partial class MetafileEx : System.IDisposable
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

        [DllImport("gdi32.dll")]
        private static extern int DeleteEnhMetaFile(IntPtr hemf);

        [DllImport("gdi32")]
        private static extern uint
            GetEnhMetaFileBits(IntPtr hemf, uint cbBuffer, byte[] lpbBuffer);

        private readonly MemoryStream _memoryStream;
        private bool _metafileLiberated;
        private bool _disposed;

        /// <summary>
        /// Initialization MetafileEx.
        /// </summary>
        /// <param name="imageSize"> Image size.</param>
        public MetafileEx(Size imageSize)
        {

            _memoryStream = new MemoryStream();

            // A Graphics for a zero window handle gives a reference device context that sets the
            // recording resolution.
            using (Graphics gr = Graphics.FromHwndInternal(IntPtr.Zero))
            {
                IntPtr refHdc = gr.GetHdc();

                _metafile = new Metafile(_memoryStream, refHdc,
                    new RectangleF(0, 0, imageSize.Width, imageSize.Height),
                    MetafileFrameUnit.Pixel, EmfType.EmfPlusOnly);

                // The reference context is only needed while the Metafile is constructed.
                gr.ReleaseHdc();
            }
        }


        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor for Metafile
        /// </summary>
        ~MetafileEx()
        {
            Dispose(false);
        }

        /// <summary>
        ///  Dispose the object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Later calls, including the finalizer's, do nothing.
            if (_disposed)
                return;

            _memoryStream.Dispose();

            if (!_metafileLiberated)
            {
                _metafile.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// Save the metafile.
        /// </summary>
        /// <param name="filename"> File name.</param>
        public void Save(string filename)
        {
            // Taking the handle leaves _metafile unusable, so after Save this wrapper can no
            // longer draw on, save or export it.
            IntPtr hEmf = _metafile.GetHenhmetafile();

            IntPtr hCopy = CopyEnhMetaFile(hEmf, filename);
            DeleteEnhMetaFile(hCopy);

            // The handle taken above belongs to this method, so it is deleted once the file copy
            // has been made.
            DeleteEnhMetaFile(hEmf);
        }

        /// <summary>
        /// Releases the Metafile.
        /// </summary>
        /// <returns></returns>
        public Metafile LiberateMetafile()
        {
            // From here the caller owns the metafile, and Dispose leaves it alone.
            _metafileLiberated = true;
            return _metafile;
        }

        /// <summary>
        /// Creates the Graphics.
        /// </summary>
        /// <returns></returns>
        public Graphics CreateGraphics()
        {
            Graphics g = Graphics.FromImage(_metafile);

            // The scale is the metafile DPI over the surface DPI, e.g. 96 / 120 = 0.8 per axis.
            MetafileHeader header = _metafile.GetMetafileHeader();

            //set unit to pixels
            g.ScaleTransform(header.DpiX / g.DpiX, header.DpiY / g.DpiY);
            g.PageUnit = GraphicsUnit.Pixel;

            return g;
        }

        /// <summary>
        /// Converts metafile to byte array .
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray()
        {
            return ToArray(_metafile);
        }

        /// <summary>
        /// Converts metafile to byte array .
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray(Metafile metafile)
        {
            // As in Save, this leaves the passed metafile unusable, so each metafile can be
            // exported only once.
            var hEmf = metafile.GetHenhmetafile();

            try
            {
                // Calculate the size of the enhanced metafile.
                var bufferSize = GetEnhMetaFileBits(hEmf, 0, null);

                // Create a buffer.
                var buffer = new byte[bufferSize];

                // Get the enhanced metafile.
                if (GetEnhMetaFileBits(hEmf, bufferSize, buffer) <= 0)
                    throw new ExceptionEx("GetEnhMetaFileBits failed");

                using (var ms = new MemoryStream())
                {
                    // The checked cast throws if the size exceeds int.MaxValue instead of wrapping to
                    // a negative count.
                    ms.Write(buffer, 0, checked((int)bufferSize));
                    return ms.ToArray();
                }
            }
            finally
            {
                DeleteEnhMetaFile(hEmf);
            }
        }
    }
}
