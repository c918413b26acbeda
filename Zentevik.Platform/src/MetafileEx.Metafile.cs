using System.Drawing.Imaging;

namespace Zentevik.Platform
{
    public partial class MetafileEx
    {
        /// <summary>
        /// The metafile recorded into _memoryStream.
        /// </summary>
        private Metafile _metafile;
    }
}
