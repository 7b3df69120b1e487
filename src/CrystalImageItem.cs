using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Represents an individual image in a group
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalImageItem : IDisposable
    {

        #region Image and Image Name Member Variables

        private Image _fullImage;
        private Image _thumbnailImage;
        private string _imageName;
        private string _imageLocation;
        private string _thumbLocation;
        private string _displayName = string.Empty;

        /// <summary>
        /// Gets or sets the Image object associated with this CrystalImage
        /// </summary>
        public virtual Image FullImage
        {
            get { return _fullImage; }
            set { _fullImage = value; }
        }

        /// <summary>
        /// Gets or sets the thumbnail Image object associated with this CrystalImage
        /// </summary>
        public virtual Image ThumbnailImage
        {
            get { return _thumbnailImage; }
            set { _thumbnailImage = value; }
        }

        /// <summary>
        /// Gets or sets the name of the image
        /// </summary>
        public virtual string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        /// <summary>
        /// Gets or sets the location of the image
        /// </summary>
        public virtual string ImageLocation
        {
            get { return _imageLocation; }
            set { _imageLocation = value; }
        }

        /// <summary>
        /// Gets or sets the cached thumbnail location
        /// </summary>
        public virtual string ThumbLocation
        {
            get { return _thumbLocation; }
            set { _thumbLocation = value; }
        }

        /// <summary>
        /// Gets the full path of the image
        /// </summary>
        public virtual string ImageFullPath
        {
            get
            {
                // An item with no name or location yields an empty path, which makes Equals treat
                // all such items as equal to each other.
                if (this.ImageLocation != null && this.ImageName != null)
                    return Path.Combine(this.ImageLocation, this.ImageName);
                else
                    return string.Empty;
            }
        }

        #endregion

        #region Miscellaneous Member Variables

        private Rectangle _cellRect;   // The area where the image will be drawn
        private Rectangle _imageRect;  // Cell area offset by a small value
        private Rectangle _textRect;   // Area where text is displayed
        private Rectangle _borderRect; // Highlight area around the text
        private bool _modified = false;

        /// <summary>
        /// Gets or sets the cell area where the image will be drawn
        /// </summary>
        public Rectangle CellRect
        {
            get { return _cellRect; }
            set { _cellRect = value; }
        }

        /// <summary>
        /// Gets or sets the area cell offset by a small value
        /// </summary>
        public Rectangle ImageRect
        {
            get { return _imageRect; }
            set { _imageRect = value; }
        }

        /// <summary>
        /// Gets or sets the area where the border is displayed
        /// </summary>
        public Rectangle BorderRect
        {
            get { return _borderRect; }
            set { _borderRect = value; }
        }

        /// <summary>
        /// Gets or sets the area where text is displayed
        /// </summary>
        public Rectangle TextRect
        {
            get { return _textRect; }
            set { _textRect = value; }
        }

        /// <summary>
        /// Gets or sets whether this image is selected or not
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets whether this image has keyboard focus or not
        /// </summary>
        public bool Focused { get; set; }

        /// <summary>
        /// Gets or sets the image border color
        /// </summary>
        public Color BorderColor { get; set; }

        /// <summary>
        /// Gets or sets the custom data for this image
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// Gets or sets the image's filesystem format
        /// </summary>
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Jpeg;

        /// <summary>
        /// Gets or sets the image's filesystem format in a string
        /// format
        /// </summary>
        public string ImageFormatString { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the tooltip text
        /// </summary>
        public string ToolTipText { get; set; }

        /// <summary>
        /// Gets or sets the date when this image was last modified
        /// </summary>
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Gets or sets the date when this image was created
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets whether this image has been modified or not
        /// </summary>
        public virtual bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        /// <summary>
        /// Gets or sets this image's file size in bytes formatted
        /// as a readable string
        /// </summary>
        public string ImageSize { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets this image's dimension as a string
        /// </summary>
        public string ImageDimension { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets this image's parent group item
        /// </summary>
        public CrystalGroupItem Parent { get; set; }

        /// <summary>
        /// Gets or sets the optional thumbnail for this image
        /// </summary>
        public Image OptThumbnailImage { get; set; }

        /// <summary>
        /// Gets or sets the display name for this image
        /// </summary>
        public string DisplayName
        {
            get {
                // Falls back to ImageName only when no display name was set, so clearing
                // DisplayName to empty restores the file name.
                if (string.IsNullOrEmpty(_displayName))
                    return this.ImageName;
                else
                    return _displayName;
            }
            set { _displayName = value; }
        }

        /// <summary>
        /// Gets the lowercase display name for this image
        /// </summary>
        public string DisplayNameLower
        {
            get {
                // Goes through DisplayName so the fallback to ImageName also applies here; a null
                // name becomes an empty string rather than throwing.
                string name = this.DisplayName;
                if (!string.IsNullOrEmpty(name))
                    return name.ToLower();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets whether this image is corrupt or not
        /// </summary>
        public bool ImageCorrupted { get; set; } = false;

        #endregion

        #region Constructors

        public CrystalImageItem() { }

        /// <summary>
        /// Creates a copy of another CrystalImage
        /// </summary>
        /// <param name="copyImageItem"></param>
        public CrystalImageItem(CrystalImageItem copyImageItem)
        {
            // The copy shares the Tag object but not the images, DisplayName, ImageFormatString,
            // ThumbLocation, selection, focus, Parent or Modified state; a copy starts with no
            // bitmaps to dispose.
            this.BorderRect = copyImageItem.BorderRect;
            this.CellRect = copyImageItem.CellRect;
            this.ImageLocation = copyImageItem.ImageLocation;
            this.ImageName = copyImageItem.ImageName;
            this.ImageRect = copyImageItem.ImageRect;
            this.TextRect = copyImageItem.TextRect;
            this.ImageFormat = copyImageItem.ImageFormat;
            this.ToolTipText = copyImageItem.ToolTipText;
            this.Tag = copyImageItem.Tag;
            this.BorderColor = copyImageItem.BorderColor;
            this.LastWriteTime = copyImageItem.LastWriteTime;
            this.CreationTime = copyImageItem.CreationTime;
            this.ImageSize = copyImageItem.ImageSize;
            this.ImageDimension = copyImageItem.ImageDimension;
        }

        #endregion

        #region Miscellaneous Implementation

        /// <summary>
        /// Splits the passed image path string and populates the appropriate members
        /// </summary>
        /// <param name="fullPath"></param>
        public virtual void SplitImagePath(string fullPath)
        {
            // DisplayName is set to the name without extension, so for "C:\pics\cat.jpg" ImageName
            // is "cat.jpg", ImageLocation "C:\pics" and DisplayName "cat".
            this.ImageName = Path.GetFileName(fullPath);
            this.ImageLocation = Path.GetDirectoryName(fullPath);
            this.DisplayName = Path.GetFileNameWithoutExtension(fullPath);
        }

        /// <summary>
        /// Returns the display name for this image
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// Compares two image items
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            // Equality is by full path only; passing an object that is not a CrystalImageItem
            // throws InvalidCastException, and null throws NullReferenceException.
            return ((CrystalImageItem)obj).ImageFullPath.Equals(this.ImageFullPath);
        }

        /// <summary>
        /// Gets this image's hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Items with an empty path fall back to the reference hash, so two equal empty-path
            // items can hash differently; items hashed by path change hash if the name or location
            // changes while stored in a hashed collection.
            if (this.ImageFullPath.Length > 0)
                return this.ImageFullPath.GetHashCode();
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// Performs application-defined tasks associated with 
        /// freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // free the full image (if any)
            if (this.FullImage != null)
            {
                // Each image is nulled after disposal so a second Dispose call does not dispose it
                // twice and readers see no disposed bitmap.
                this.FullImage.Dispose();
                this.FullImage = null;
            }

            // free the cached/DB thumbnail (if any)
            if (this.ThumbnailImage != null)
            {
                this.ThumbnailImage.Dispose();
                this.ThumbnailImage = null;
            }

            // free the optional thumbnail (if any)
            if (this.OptThumbnailImage != null)
            {
                this.OptThumbnailImage.Dispose();
                this.OptThumbnailImage = null;
            }

            // There is no finalizer here, so this only affects derived types that add one.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
