using System;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// An image sent with an event, as a Base64 string, with optional overlay images.
    /// ScrollCenter is the horizontal position (0 to 1) a wave image is scrolled to.
    /// </summary>
    [Serializable]
    public class ImageInfo
    {
        public ImageLayoutFormats LayoutFormat { get; set; } = ImageLayoutFormats.NumericImage;

        public float ScrollCenter { get; set; }

        public string ImageString { get; set; } = string.Empty;

        public List<string> OverlayStrings { get; set; } = new List<string>();
    }
}
