using System;
using System.Drawing;
using System.ComponentModel;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Represents a collector that collects images in memory
    /// (images aren't saved as they're added to the grid)
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalMemoryCollector : CrystalCollector
    {
        /// <summary>
        /// Loading images in the memory collector
        /// should do nothing
        /// </summary>
        /// <param name="ImageFullPath"></param>
        /// <returns></returns>
        public override Image LoadImage(string ImageFullPath)
        {
            // Returns null for any path, since images in this collector exist only in memory.
            return null;
        }

        /// <summary>
        /// Loading images in the memory collector
        /// should do nothing
        /// </summary>
        /// <param name="imageItem"></param>
        /// <returns></returns>
        public override bool LoadImage(ref CrystalImageItem imageItem)
        {
            // Nothing is loaded; success just means the item already holds its full image.
            return imageItem.FullImage != null;
        }

        /// <summary>
        /// Loads a thumbnail image (memory collector will return
        /// a scaled image of FullImage instead)
        /// </summary>
        /// <param name="imageItem"></param>
        /// <returns></returns>
        public override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
        {
            if (imageItem == null)
                return false;

            // An existing thumbnail is kept and never regenerated here.
            if (imageItem.ThumbnailImage != null)
                return true;

            if (imageItem.FullImage == null)
                return false;

            // there was no precreated thumbnail -
            // let's create one
            Image thumb = Thumbnailer.Generate(imageItem.FullImage, imageItem.ImageRect.Size);
            if (thumb != null)
            {
                // The generated thumbnail is sized to ImageRect, so the item must be laid out
                // before this is called or the size may be empty.
                imageItem.ThumbnailImage = thumb;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the grid with the in-memory images
        /// </summary>
        /// <returns>true always</returns>
        public override bool CollectImages()
        {
            // Without a grid model there is nothing to push to the grid, yet the call still
            // reports success.
            if (this.GridModel != null)
                UpdateGrid();

            return true;
        }

        /// <summary>
        /// Collecting a group is not supported by the memory collector
        /// </summary>
        /// <param name="groupItem"></param>
        /// <returns>false always</returns>
        public override bool CollectImages(CrystalGroupItem groupItem)
        {
            return false;
        }

        /// <summary>
        /// Removes the grid contents
        /// </summary>
        public override void PurgeImages()
        {
            // Dropping the model releases the in-memory images to the garbage collector; the
            // forced collection below reclaims them at once. The new model keeps the view.
            CrystalImageGridView view = this.GridView;
            _gridModel = null;
            GridModel.View = view;

            if (this.GridView != null)
                UpdateResizeVirtualGrid();

            // force garbage collect
            GC.Collect();
        }

        /// <summary>
        /// Stops collection of thumbnails in a different thread if any
        /// is running
        /// </summary>
        public override void StopCollection() { }

        /// <summary>
        /// Thumbnails are not collected by the memory collector
        /// </summary>
        /// <param name="crystalImage"></param>
        /// <param name="overwriteExisting"></param>
        /// <returns>false always</returns>
        public override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting)
        {
            return false;
        }

        #region Constructors And Destructors

        public CrystalMemoryCollector()
        {
            // The thumbnail root is set even though this collector never collects thumbnails to
            // disk.
            this.Thumbnailer = new CrystalThumbnailer();
            // use the user app data path for storing thumbnails
            this.Thumbnailer.ThumbLocationRoot = System.Windows.Forms.Application.UserAppDataPath;
        }

        #endregion

    }
}
