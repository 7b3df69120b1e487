using System.Collections.Generic;
using System.Reflection;
using Alletor.Crystal.Tools;
using Alletor.Crystal.Controls;
using System.ComponentModel;
namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// A sample collector used for testing the View Layout. Used when VS Design Mode is running.
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalDesignCollector : CrystalCollector
    {
        /// <summary>
        /// The number of sample items the design grid shows.
        /// </summary>
        private const int _designCount = 30;

        #region Abstract Implementation
        
        /// <summary>
        /// Loads the image for the path location
        /// </summary>
        /// <param name="ImageFullPath"></param>
        /// <returns></returns>
        public override System.Drawing.Image LoadImage(string ImageFullPath)
        {
            // No file is ever read in design mode.
            return null;
        }

        /// <summary>
        /// Load Image at location of imageItem obj. Does not overwrite if FullImage is not null
        /// </summary>
        /// <param name="imageItem"></param>
        /// <returns></returns>
        public override bool LoadImage(ref CrystalImageItem imageItem)
        {
            // Reports success only for images that CollectImages already assigned. Nothing is ever
            // loaded here.
            if (imageItem.FullImage != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads the thumb image at location of imageItem obj. Does not overwrite if ThumbnailImage is not null
        /// </summary>
        /// <param name="imageItem"></param>
        /// <returns></returns>
        public override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
        {
            if (imageItem.ThumbnailImage != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the images - creates sample images for testing the layout of the app and controls.
        /// </summary>
        /// <returns></returns>
        public override bool CollectImages()
        {
            // Without a grid view nothing is created and false is returned.
            if (GridView == null) { return (false); }
            List<CrystalImageItem> tmpList = new List<CrystalImageItem>();

            for (int i = 0; i < _designCount; i++)
            {
                CrystalImageItem newImageItem = CreateCrystalImage();
                newImageItem.ImageName = "Crystal Image ";
                newImageItem.ImageName += i.ToString();
                // Even indexes are selected, which is 15 of the 30 items.
                if ((i % 2) == 0)
                {
                    newImageItem.Selected = true;
                }
                if (GridView != null)
                {
                    newImageItem.BorderColor = GridView.CellBorderColor;
                }
                tmpList.Add(newImageItem);
            }
            // The grid is calculated before images are assigned. Each thumbnail is then built from
            // the item's ImageRect.
            _gridModel.AddList(tmpList);
            _gridModel.CalculateVirtualGrid();

            foreach (CrystalImageItem item in _gridModel)
            {
                item.ThumbnailImage = CrystalTools.GetDefaultThumbnail(Assembly.GetAssembly(typeof(CrystalDesignCollector)),
                    item.ImageRect);
                // Every item shares the same assembly default image as its full image.
                item.FullImage = CrystalTools.GetAssemblyDefaultImage(Assembly.GetAssembly(typeof(CrystalDesignCollector)));
            }
            if (GridView != null)
            {
                // The grid is redrawn once, after all items have their images.
                GridView.DrawGrid();
            }
            return true;
        }

        /// <summary>
        /// Collects the images based on group
        /// </summary>
        /// <param name="groupItem"></param>
        /// <returns></returns>
        public override bool CollectImages(CrystalGroupItem groupItem)
        {
            // Grouped collection is not provided, so it always reports false.
            return false;
        }

        /// <summary>
        /// Remove all images
        /// </summary>
        public override void PurgeImages()
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void StopCollection()
        {
        }

        /// <summary>
        /// Saves thumb image IF not already there.
        /// </summary>
        /// <param name="crystalImage">The imageItem</param>
        /// <param name="overwriteExisting">Execute even if thumbnail image exists</param>
        /// <returns></returns>
        public override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting)
        {
            // Never creates a thumbnail. The thumbnails come from CollectImages.
            return false;
        }
        #endregion
    }
}
