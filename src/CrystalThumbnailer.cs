using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Keeps thumbnails as JPEG files in a cache folder, one folder per image folder or archive.
    /// Files are read and written through streams, since the thumbnail paths join their parts
    /// with a backslash.
    /// </summary>
    public class CrystalThumbnailer : ICrystalThumbnailer
    {
        /// <summary>
        /// The root folder of the thumbnail cache
        /// </summary>
        public string ThumbLocationRoot { get; set; }

        /// <summary>
        /// Points the item's thumbnails at a cache folder of its own image location.
        /// </summary>
        public virtual void AdjustThumbLocation(CrystalImageItem item)
        {
            item.ThumbLocation = Path.Combine(ThumbLocationRoot, CrystalTools.GetSafeFolderName(item.ImageLocation));
        }

        public virtual string GetThumbFullPath(string imageName, string thumbLocation, Size size, ImageFormat format)
        {
            return CrystalTools.GetThumbnailName(imageName, thumbLocation, size, format);
        }

        public virtual string GetThumbFullPath(CrystalImageItem item)
        {
            return GetThumbFullPath(item.ImageName, item.ThumbLocation, item.ImageRect.Size, item.ImageFormat);
        }

        /// <summary>
        /// True when the thumbnail is there and not older than its image.
        /// </summary>
        public virtual bool Exists(string thumbPath, DateTime lastWriteTime)
        {
            return File.Exists(thumbPath) && File.GetLastWriteTime(thumbPath) >= lastWriteTime;
        }

        public virtual Image Load(string thumbPath, DateTime lastWriteTime)
        {
            if (!Exists(thumbPath, lastWriteTime))
            {
                return null;
            }
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(thumbPath)));
        }

        public virtual Image Generate(Image fullImage, Size size)
        {
            return CrystalTools.GenerateThumbnail(fullImage, size);
        }

        /// <summary>
        /// Saves the thumbnail as JPEG, whatever the format of its image. It is written under
        /// another name in the same folder and then moved into place, so Exists and Load never
        /// see a partial file.
        /// </summary>
        public virtual void Store(string thumbPath, Image thumb, DateTime lastWriteTime, ImageFormat format)
        {
            int folderEnd = thumbPath.LastIndexOfAny(new char[] { '\\', '/' });
            if (folderEnd > 0)
            {
                Directory.CreateDirectory(thumbPath.Substring(0, folderEnd));
            }
            string tempPath = thumbPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            using (FileStream stream = File.Create(tempPath))
            {
                thumb.Save(stream, ImageFormat.Jpeg);
            }
            File.Delete(thumbPath);
            File.Move(tempPath, thumbPath);
        }
    }
}
