using System.Drawing;
using System.ComponentModel;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Display attributes for the current displayed image
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalImageDisplayInfo
    {
        // placement of displayed image
        public Image DisplayImage;            // current full-sized image
        /// <summary>
        /// Starts empty until a zoomed size is computed for the displayed image.
        /// </summary>
        public Rectangle imageRect = new Rectangle(0, 0, 0, 0); // zoomed size rectangle
        /// <summary>
        /// A scale of 1.0 means the image is shown at its natural size.
        /// </summary>
        public float zoomScale = 1.0f;
        public string imageTitle = string.Empty;

        public CrystalImageDisplayInfo()
        {
            this.DisplayImage = null;
            this.imageTitle = string.Empty;
        }

        /// <summary>
        /// The caption is stored as the title; zoom and rectangle keep their defaults.
        /// </summary>
        public CrystalImageDisplayInfo(Image displayImage, string imageCaption)
        {
            this.DisplayImage = displayImage;
            this.imageTitle = imageCaption;
        }
    }
}
