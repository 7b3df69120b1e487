using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Alletor.Tools;
using Alletor.Crystal.Tools;
using Phydeaux.Utilities;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Base for all image sources. It owns a lazily created grid model, and subclasses supply the
    /// loading, collecting and thumbnail logic.
    /// </summary>
    [ToolboxItem(false)]
    public abstract class CrystalCollector : IDisposable
    {
        protected CrystalImageGridModel _gridModel = null;
        protected bool _thumbnailThreadRunning = false;

        public String ImageLocation { get; set; }
        public String ImageFilter { get; set; }

        public ICrystalThumbnailer Thumbnailer { get; set; }

        public bool ThumbnailThreadRunning { get { return _thumbnailThreadRunning; } }

        /// <summary>
        /// Reading GridModel creates an empty model on first use, so it is never null. GridView
        /// reads the field instead and gives null before any model exists.
        /// </summary>
        public virtual CrystalImageGridModel GridModel
        {
            get
            {
                if (_gridModel == null)
                {
                    _gridModel = new CrystalImageGridModel();
                }
                return _gridModel;
            }
        }

        public CrystalImageGridView GridView
        {
            get
            {
                if (_gridModel == null)
                {
                    return null;
                }
                return _gridModel.View;
            }
        }

        public bool PersistThumbnails { get; set; } = true;

        public event System.EventHandler ImageUpdated;

        public event System.EventHandler ThumbnailComplete;

        public event System.EventHandler VirtualGridUpdated;

        /// <summary>
        /// Main constructor is protected so you can't instantiate the plugin, due to this
        /// being a base class for all plugins.
        /// </summary>
        protected CrystalCollector()
        {
        }

        public abstract bool LoadImage(ref CrystalImageItem imageItem);

        public abstract Image LoadImage(String ImageFullPath);

        public abstract bool LoadThumbnailImage(ref CrystalImageItem imageItem);

        /// <summary>
        /// Collects or discovers a thumbnail based on the Crystal Image item
        /// </summary>
        /// <param name="crystalImage">Crystal image item, including the path and other metadata.</param>
        /// <param name="overwriteExisting">True to bypass the internal cache and replace the cached thumbnail.</param>
        /// <returns></returns>
        public abstract bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting);

        public abstract bool CollectImages();

        public abstract bool CollectImages(CrystalGroupItem groupItem);

        public abstract void StopCollection();

        public abstract void PurgeImages();

        public virtual CrystalImageItem CreateCrystalImage()
        {
            return new CrystalImageItem();
        }

        public virtual CrystalGroupItem CreateGroupItem()
        {
            return new CrystalGroupItem();
        }

        protected virtual void UpdateSubscribers(CrystalImageItem crystalImage)
        {
            if (ImageUpdated != null)
            {
                CrystalImageUpdateEventArgs updateArgs = new CrystalImageUpdateEventArgs(crystalImage);
                // ImageUpdated gets CrystalImageUpdateEventArgs even though it is declared with a
                // plain EventHandler; handlers must cast the args.
                EventNotifier.UpdateSubscribers(ImageUpdated, updateArgs, this);
            }
        }

        protected virtual void UpdateSubscribers(CrystalImageItem crystalImage, int imageIndex)
        {
            if (ImageUpdated != null)
            {
                CrystalImageUpdateEventArgs updateArgs = new CrystalImageUpdateEventArgs(crystalImage);
                // Index and count keep -1 unless they are set here, so handlers can tell when no
                // position is known.
                updateArgs.imageIndex = imageIndex;
                if (GridModel != null)
                {
                    updateArgs.imageCount = GridModel.Count;
                }
                EventNotifier.UpdateSubscribers(ImageUpdated, updateArgs, this);
            }
        }

        protected virtual void UpdateThumbnailComplete()
        {
            CrystalLogger.LogEvent("Thumbnail thread has finished");
            if (ThumbnailComplete != null)
            {
                EventNotifier.UpdateSubscribers(ThumbnailComplete, new System.EventArgs(), this);
            }
        }

        protected virtual void UpdateResizeVirtualGrid()
        {
            if (VirtualGridUpdated != null)
            {
                EventNotifier.UpdateSubscribers(VirtualGridUpdated, new System.EventArgs(), this);
            }
        }

        public virtual void SetupView(CrystalImageGridView imageGridView)
        {
            GridModel.View = imageGridView;
            imageGridView.GridController = this;
        }

        public virtual void ApplyBorderColor(Color borderColor)
        {
            if (GridModel == null)
            {
                return;
            }
            foreach (CrystalImageItem imageItem in GridModel)
            {
                imageItem.BorderColor = borderColor;
            }
        }

        /// <summary>
        /// Both images are needed; a missing one means nothing is added and null is returned.
        /// </summary>
        public virtual CrystalImageItem AddImage(Image fullImage, Image thumbImage, String imageName)
        {
            if (fullImage == null || thumbImage == null)
            {
                return null;
            }
            CrystalImageItem tempImageItem = this.CreateCrystalImage();
            tempImageItem.FullImage = fullImage;
            tempImageItem.ThumbnailImage = thumbImage;
            tempImageItem.ImageName = imageName;
            tempImageItem.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);
            tempImageItem.ToolTipText = imageName;
            AddImageItem(tempImageItem);
            return tempImageItem;
        }

        public virtual void AddImageItem(CrystalImageItem imageItem)
        {
            // GridModel never returns null, so this branch does not run; reading it has already
            // created _gridModel.
            if (GridModel == null)
            {
                _gridModel = new CrystalImageGridModel();
            }
            _gridModel.AddItem(imageItem);
        }

        public void UpdateGrid()
        {
            if ((GridModel != null) && (GridModel.View != null))
            {
                _gridModel.CalculateVirtualGrid();
                UpdateResizeVirtualGrid();
            }
        }

        public void ReplaceGrid(CrystalImageGridModel newGridModel)
        {
            if (newGridModel != null)
            {
                _gridModel = newGridModel;
                UpdateGrid();
            }
        }

        /// <summary>
        /// Allows for inserting new images to the model, without reload the whole model.
        /// </summary>
        public virtual bool AddNewModelImage(String imageFileName)
        {
            if (String.IsNullOrEmpty(imageFileName))
                return false;

            if (System.IO.File.Exists(imageFileName))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(imageFileName);
                CrystalImageItem newImageItem = this.CreateCrystalImage();

                // get a handler to path info for managing
                newImageItem.SplitImagePath(fileInfo.FullName);

                if (this.GridView != null)
                    newImageItem.BorderColor = GridView.CellBorderColor;

                // make sure the thumbnail belongs to the Image
                Thumbnailer.AdjustThumbLocation(newImageItem);

                // The item is in the grid before the image loads, so a failed load returns false
                // but leaves the item in the model.
                this.AddImageItem(newImageItem);
                GridModel.CalculateVirtualGrid();

                // this load CAN throw exception from corrupt image
                Image img = null;
                if (LoadImage(ref newImageItem))
                {
                    img = newImageItem.FullImage;
                }
                else
                {
                    return false;
                }

                String thumbImageName = Thumbnailer.GetThumbFullPath(newImageItem);
                // An existing thumbnail is compared against the file's write time, so an edited
                // image gets a new thumb.
                if (!Thumbnailer.Exists(thumbImageName, newImageItem.LastWriteTime))
                {
                    Image tmbImg = Thumbnailer.Generate(img, newImageItem.ImageRect.Size);
                    // dont bother to save it for next round if set to not.
                    if (tmbImg != null && PersistThumbnails == true)
                    {
                        Thumbnailer.Store(thumbImageName, tmbImg, newImageItem.LastWriteTime, img.RawFormat);
                    }
                    newImageItem.ThumbnailImage = tmbImg;
                }

                //Free the memory now, since it may be a slow process.
                if (img != null)
                {
                    // The item's reference is cleared before disposing, so the item never holds a
                    // disposed image.
                    newImageItem.FullImage = null;
                    img.Dispose();
                }

                UpdateResizeVirtualGrid();
                return true;
            }
            return false;
        }

        protected virtual void SortCrystalList(String orderBy, bool ascendingOrder, List<CrystalImageItem> crystalList)
        {
            // A model is needed even though a separate list is passed in, so nothing is sorted
            // before a model exists.
            if (_gridModel == null || crystalList == null) return;

            if (ascendingOrder)
            {
                // DynamicComparer takes a property name and a direction, as in "ImageName ASC".
                orderBy += " ASC";
            }
            else
            {
                orderBy += " DESC";
            }

            DynamicComparer<CrystalImageItem> dc = new DynamicComparer<CrystalImageItem>(orderBy);
            crystalList.Sort(new Comparison<CrystalImageItem>(dc.Compare));
        }

        protected virtual void SortCrystalList(CrystalSortType sortType, bool ascendingOrder, List<CrystalImageItem> crystalList)
        {
            // A sort type not in the switch leaves orderBy empty, and only " ASC" or " DESC"
            // reaches the comparer.
            String orderBy = String.Empty;

            switch (sortType)
            {
                case CrystalSortType.ImageName:
                    orderBy = "ImageName";
                    break;
                case CrystalSortType.ImageType:
                    orderBy = "ImageFormatString";
                    break;
                case CrystalSortType.CreationTime:
                    orderBy = "CreationTime";
                    break;
                case CrystalSortType.LastWriteTime:
                    orderBy = "LastWriteTime";
                    break;
                case CrystalSortType.DisplayName:
                    // DisplayName sorts through its lowercase form so that case does not change
                    // the order.
                    orderBy = "DisplayNameLower";
                    break;
            }
            SortCrystalList(orderBy, ascendingOrder, crystalList);
        }

        public virtual void SortCrystalList(CrystalSortType sortType, bool ascendingOrder, bool reDrawGrid)
        {
            if (_gridModel == null)
            {
                return;
            }
            SortCrystalList(sortType, ascendingOrder, _gridModel.CrystalImageList);

            _gridModel.CalculateVirtualGrid();

            if (reDrawGrid)
                this.UpdateResizeVirtualGrid();
        }

        /// <summary>
        /// Selects a image at a given index
        /// </summary>
        /// <param name="imageIndex">Index of an image to directly select.</param>
        public virtual void SelectImage(int imageIndex)
        {
            if (GridModel.Count > 0)
            {
                int maxIndex = GridModel.Count - 1;
                // An index past the end picks the last image. A negative index is not clamped and
                // goes straight to the indexer.
                if (maxIndex < imageIndex)
                {
                    imageIndex = maxIndex;
                }
                CrystalImageItem imageItem = GridModel[imageIndex];
                if (imageItem != null && GridView != null)
                {
                    GridView.SelectImage(imageItem);
                }
            }
        }

        public virtual bool SelectImage(String imageName)
        {
            if (GridModel == null)
            {
                return false;
            }
            CrystalImageItem imageItem = GridModel.FindImage(imageName, false, false);
            if (imageItem != null && GridView != null)
            {
                GridView.SelectImage(imageItem);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes a list of images and returns a count of removed images.
        /// </summary>
        public virtual int RemoveImages(List<CrystalImageItem> crystalImageList)
        {
            int rCount = 0;
            if (GridModel == null || crystalImageList == null || crystalImageList.Count == 0)
            {
                return rCount;
            }

            // The index of the first removed item is taken before removal, so that the next
            // selection lands near where the removed images were.
            int SelectIndex = GridModel.GetImageIndex(crystalImageList[0]);

            // The list is walked backwards, so removing from GridModel is safe even when the
            // caller passes the model's own list.
            for (int counter = crystalImageList.Count - 1; counter >= 0; counter--)
            {
                CrystalImageItem rItem = crystalImageList[counter];
                if (rItem != null)
                {
                    GridModel.CrystalImageList.Remove(rItem);
                    rCount++;
                }
            }
            _gridModel.CalculateVirtualGrid();
            if (GridView != null)
            {
                this.UpdateResizeVirtualGrid();
                SelectImage(SelectIndex);
            }

            return rCount;
        }

        /// <summary>
        /// Removes images from the model that are currently selected.
        /// </summary>
        public virtual bool RemoveSelectedImages(IntPtr ownerWindow)
        {
            if (GridModel == null)
            {
                return false;
            }

            return (RemoveImages(GridModel.GetSelectedImageList()) > 0);
        }

        /// <summary>
        /// Allows the controlling host to request that the collector renames an
        /// image displayed by the collector.
        /// </summary>
        /// <param name="index">index of image of interest</param>
        /// <param name="imageName">new image name to replace for display.</param>
        /// <param name="bRenameFileNow">if true rename the local item immediately, if not may perform other work before.</param>
        /// <param name="ownerWindow">pointer to caller's window handle for coupled dialogs</param>
        /// <returns>returns a bool indicating whether the action was handles or not. if false, the controller
        /// may want to handle renaming and updates on behalf for the collector.</returns>
        public virtual bool RenameImage(int index, String imageName, bool bRenameFileNow, IntPtr ownerWindow)
        {
            if (_gridModel != null)
            {
                if (index >= 0 && index < _gridModel.Count)
                {
                    CrystalImageItem modifyImage = _gridModel[index];
                    if (modifyImage == null)
                    {
                        return false;
                    }

                    String oldName = modifyImage.ImageName;

                    modifyImage.ImageName = imageName;
                    modifyImage.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);
                    // The old name in the tooltip is replaced with the new one, keeping any other
                    // text. The file on disk is never renamed, whatever bRenameFileNow is.
                    modifyImage.ToolTipText = modifyImage.ToolTipText.Replace(oldName, imageName);

                    this.UpdateSubscribers(modifyImage, index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Allows the controlling host to request that the collector copies an image to the clipboard
        /// </summary>
        /// <param name="crystalImage">image to be copied to the clip board.</param>
        public virtual void CopyToClipboard(CrystalImageItem crystalImage)
        {
            if (crystalImage == null) return;
            // the thumbnail pass loads into the same item; the lock keeps this load's bitmap
            lock (crystalImage)
            {
                if (LoadImage(ref crystalImage))
                {
                    // LoadImage must fill FullImage; the bitmap is placed without copying, so it must
                    // stay alive.
                    System.Windows.Forms.Clipboard.SetDataObject(crystalImage.FullImage);
                }
            }
        }

        /// <summary>
        /// Allows the controlling host to request that the collector filters out images based on a filter constant.
        /// </summary>
        /// <param name="crystalImageFilter">enumerated type to filter result set with</param>
        /// <param name="imageGridView">instance of the control to run the filter</param> 
        public virtual void ApplyImageFilter(CrystalFilterType crystalImageFilter, CrystalImageGridView imageGridView)
        {
            if (imageGridView != null)
            {
                imageGridView.ImageItemFilter = crystalImageFilter;
                // Changing the filter only takes effect through a full re-collect of images.
                this.CollectImages();
            }
        }

        /// <summary>
        /// True when the item's format passes the view's ImageItemFilter; None passes every item.
        /// </summary>
        protected virtual bool IsInImageFilter(CrystalImageItem imageItem)
        {
            return GridView == null || GridView.ImageItemFilter == CrystalFilterType.None
                || imageItem.ImageFormat.ToString() == GridView.ImageItemFilter.ToString();
        }

        /// <summary>
        /// Allows the controlling host to request that the collector release any thumbnails it may have cached
        /// or is currently keeping in memory and return them to a recylable state.
        /// </summary>
        public virtual void ClearThumbnailImages()
        {
            if (GridModel == null)
            {
                return;
            }

            // Reading GridModel in the check above creates the model, so _gridModel is set by now.
            foreach (CrystalImageItem imageItem in _gridModel)
            {
                imageItem.ThumbnailImage = null;
                imageItem.OptThumbnailImage = null;
            }
        }

        /// <summary>
        /// Allows the controlling host to request that the collector release any optimized thumbnails it may have cached
        /// or is currently keeping in memory and return them to a recylable state.
        /// </summary>
        public virtual void ClearOptimizedThumbnailImages()
        {
            if (GridModel == null)
            {
                return;
            }

            foreach (CrystalImageItem imageItem in _gridModel)
            {
                imageItem.OptThumbnailImage = null;
            }
        }

        /// <summary>
        /// The Optimized image has been generated, it is used for large resolution in the viewer.
        /// </summary>
        /// <param name="imageItem"></param>
        /// <returns></returns>
        public virtual Image GetOptimizedThumbnailImage(ref CrystalImageItem imageItem)
        {
            if (imageItem == null) return null;
            // A cached optimized thumbnail is returned as is, even if ImageRect has changed since;
            // ClearOptimizedThumbnailImages resets it.
            if (imageItem.OptThumbnailImage != null) return imageItem.OptThumbnailImage;
            if (imageItem.ThumbnailImage == null) LoadThumbnailImage(ref imageItem);

            if (imageItem.ThumbnailImage != null)
            {
                Image tImage = imageItem.ThumbnailImage;
                if (tImage.Width > imageItem.ImageRect.Width
                   || tImage.Height > imageItem.ImageRect.Height)
                {
                    // The thumb is shrunk to fit ImageRect; if it already fits, the same instance
                    // is shared between both properties.
                    tImage = CrystalTools.GenerateThumbnail(tImage, imageItem.ImageRect);
                }

                imageItem.OptThumbnailImage = tImage;
                return imageItem.OptThumbnailImage;
            }
            return null;
        }

        /// <summary>
        /// A mechanism for other collectors to invoke the view to update.
        /// </summary>
        public virtual void InvalidateImageGridViews()
        {
            if (GridView != null)
            {
                if (GridView.InvokeRequired)
                {
                    // Invalidate must run on the UI thread, so calls from other threads are
                    // marshalled with Invoke, which waits for them.
                    GridView.Invoke((MethodInvoker)(() => { GridView.Invalidate(); }));
                }
                else
                {
                    GridView.Invalidate();
                }
            }
        }

        public virtual void ClearModel()
        {
            if (_gridModel != null)
            {
                _gridModel.ClearModel();
            }
        }

        /// <summary>
        /// Free any managed or unmanaged objects held by the collector.
        /// </summary>
        public virtual void Dispose()
        {
            if (_gridModel != null)
            {
                _gridModel.Dispose();
            }
            CrystalLogger.LogEvent("CrystalCollector getting disposed.");
            // There is no finalizer here; this stops one from running in a subclass once disposed.
            GC.SuppressFinalize(this);
        }
    }

    public class CrystalCollectorFactory
    {
        static public CrystalCollectorFactory DefaultFactory { get; set; } = new CrystalCollectorFactory();

        public virtual CrystalCollector CreateCollector(String sourcePath)
        {
            CrystalCollector collector = null;

            if (!String.IsNullOrEmpty(sourcePath))
            {
                String ext = System.IO.Path.GetExtension(sourcePath);
                ext = ext.ToLower();
                // Archive types are matched only by extension, ignoring case; everything else,
                // including an empty path, goes to the file collector.
                if (ext == ".cbz" || ext == ".zip")
                {
                    collector = CreateCollector(CrystalCollectorType.CrystalMemoryZipCollector);
                }
                else if (ext == ".cbr" || ext == ".rar")
                {
                    collector = CreateCollector(CrystalCollectorType.CrystalRarCollector);
                }
            }

            if (collector == null)
            {
                collector = CreateCollector(CrystalCollectorType.CrystalFileCollector);
            }

            InitCollectorSource(sourcePath, collector);

            return collector;
        }

        public virtual CrystalCollector CreateCollector(CrystalCollectorType collectorType)
        {
            CrystalLogger.LogEvent(String.Format("Factory creating a collector for type: {0}",
                                            collectorType));
            switch (collectorType)
            {
                case CrystalCollectorType.CrystalZipCollector:
                    return new CrystalZipCollector();
                case CrystalCollectorType.CrystalMemoryZipCollector:
                    return new CrystalMemoryZipCollector();
                case CrystalCollectorType.CrystalRarCollector:
                    return new CrystalRarCollector();
                case CrystalCollectorType.CrystalDesignCollector:
                    return new CrystalDesignCollector();
                case CrystalCollectorType.CrystalMemoryCollector:
                    return new CrystalMemoryCollector();
                default:
                    return new CrystalFileCollector();
            }
        }

        public virtual void InitCollectorSource(String sourcePath, CrystalCollector collector)
        {
            if (!String.IsNullOrEmpty(sourcePath))
            {
                CrystalLogger.LogEvent(String.Format(
                    "Factory initializing {0} for source: {1}",
                    collector.GetType(),
                    sourcePath));
            }
            else
            {
                CrystalLogger.LogEvent(String.Format(
                    "Factory initializing {0} for null source: {1}",
                    collector.GetType(),
                    "default is My Pictures folder."));
            }

            // Compressed collectors get the path even when it is null or empty. Other collectors
            // keep their own ImageLocation unless a path is given.
            if (collector is ICrystalCompressedCollector)
            {
                ((ICrystalCompressedCollector)collector).InitCompressedFile(sourcePath);
            }
            else
            {
                if (!String.IsNullOrEmpty(sourcePath))
                {
                    collector.ImageLocation = sourcePath;
                }
            }
        }
    }

    public class CrystalImageUpdateEventArgs : EventArgs
    {
        public CrystalImageItem updatedImage;
        /// <summary>
        /// -1 marks an index or count that was not supplied.
        /// </summary>
        public Int32 imageIndex = -1;
        public Int32 imageCount = -1;

        public CrystalImageUpdateEventArgs(CrystalImageItem theImage)
        {
            updatedImage = theImage;
        }
    }
}
