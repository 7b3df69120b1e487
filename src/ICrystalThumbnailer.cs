using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Makes, stores and finds the thumbnails a collector shows in the grid.
    /// </summary>
    public interface ICrystalThumbnailer
    {
        /// <summary>
        /// The root folder of the thumbnail cache
        /// </summary>
        string ThumbLocationRoot { get; set; }

        void AdjustThumbLocation(CrystalImageItem item);

        string GetThumbFullPath(string imageName, string thumbLocation, Size size, ImageFormat format);

        string GetThumbFullPath(CrystalImageItem item);

        bool Exists(string thumbPath, DateTime lastWriteTime);

        Image Load(string thumbPath, DateTime lastWriteTime);

        Image Generate(Image fullImage, Size size);

        void Store(string thumbPath, Image thumb, DateTime lastWriteTime, ImageFormat format);
    }
}
