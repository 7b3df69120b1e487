using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Alletor.Tools;
using Alletor.Crystal.Tools;
using Phydeaux.Utilities;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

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
                System.EventArgs updateArgs = new System.EventArgs();
                EventNotifier.UpdateSubscribers(ThumbnailComplete, updateArgs, this);
            }
        }

        protected virtual void UpdateResizeVirtualGrid()
        {
            if (VirtualGridUpdated != null)
            {
                System.EventArgs updateArgs = new System.EventArgs();
                EventNotifier.UpdateSubscribers(VirtualGridUpdated, updateArgs, this);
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
                    String tipStr = modifyImage.ToolTipText;
                    // The old name in the tooltip is replaced with the new one, keeping any other
                    // text. The file on disk is never renamed, whatever bRenameFileNow is.
                    modifyImage.ToolTipText = tipStr.Replace(oldName, imageName);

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
            if (LoadImage(ref crystalImage))
            {
                // LoadImage must fill FullImage; the bitmap is placed without copying, so it must
                // stay alive.
                System.Windows.Forms.Clipboard.SetDataObject(crystalImage.FullImage);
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
                    GridView.Invoke(
                    (MethodInvoker)(() => { GridView.Invalidate(); }),
                    (object[])null);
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

namespace Alletor.Crystal.Controls {
	/// <summary>
	/// A custom image list for Crystal ListView.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalImageGridModel : IEnumerable<CrystalImageItem>, IDisposable {
		// Virtual gridview size for auto scrollbar derivation
		private Size _virtualSize;

		public CrystalImageItem this[int index] {
			get {
				return this.CrystalImageList[index];
			}
		}
		public int Count {
			get {
				if (CrystalImageList != null) {
					return CrystalImageList.Count;
				}
				return 0;
			}
		}
		public Size VirtualSize {
			get {
				return _virtualSize;
			}
			set {
				_virtualSize = value;
			}
		}
		public CrystalImageGridView View { get; set; }
		public List<CrystalImageItem> CrystalImageList { get; private set; }
		protected List<CrystalImageItem> GetCrystalList() {
            if (CrystalImageList == null) {
				CrystalImageList = new List<CrystalImageItem>();
			}
			return CrystalImageList;
		}
			public void AddList(List<CrystalImageItem> newCrystalList) {
			List<CrystalImageItem> theList = GetCrystalList();
			if (theList != null && newCrystalList != null) {
					foreach (CrystalImageItem newImage in newCrystalList) {
						theList.Add(newImage);
					}
				
			}
		}

		public void AddItem(CrystalImageItem item) {
			List<CrystalImageItem> theList = GetCrystalList();
			if (theList != null && item != null) {
				theList.Add(item);
				// A group header is added first and its children are then added right after it,
				// recursively. This keeps the list flat, so a header's images follow it in order.
				if (item is CrystalGroupItem) {
					CrystalGroupItem theParent = (CrystalGroupItem)item;
					foreach (CrystalImageItem p in theParent.CrystalImageList) {
						AddItem(p);
					}
				}
			}
		}
		#region IEnumerable Members

		public IEnumerator<CrystalImageItem> GetEnumerator() {
			return new CrystalImageEnum(CrystalImageList);
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion
		
		public virtual void CalculateCellRects(CrystalImageItem theImage, int borderWidth, int textMargin, int textHeight, bool showText) {
			int imageHeight;
			if (showText) {
				// The image height leaves room for the border and, when text is shown, for the
				// text margin and caption below it.
				imageHeight = theImage.CellRect.Height - borderWidth - textHeight - textMargin;
			} else {
				imageHeight = theImage.CellRect.Height - borderWidth;
			}
			theImage.ImageRect = new Rectangle(theImage.CellRect.X + borderWidth, theImage.CellRect.Y + borderWidth, theImage.CellRect.Width - borderWidth, imageHeight);
			// The border rect is the image rect moved back by borderWidth, so it starts at the
			// cell's own corner.
			theImage.BorderRect = new Rectangle(theImage.ImageRect.X - borderWidth, theImage.ImageRect.Y - borderWidth, theImage.ImageRect.Width + borderWidth, theImage.ImageRect.Height + borderWidth);
			// text rect is directly underneath border rect
			theImage.TextRect = new Rectangle(theImage.BorderRect.X, theImage.BorderRect.Y + theImage.BorderRect.Height + textMargin, theImage.BorderRect.Width, textHeight);
		}

		#region Protected Image Calcs
		public virtual void CalculateVirtualGrid() {
			if (CrystalImageList == null || View == null) {
				return;
			}
			int origX = View.GridMargin;
			int origY = View.GridMargin;
			int numImagesWidth = 0;
			CalculateVirtualGridFromList(CrystalImageList, ref origX, ref origY, ref numImagesWidth);
		}
		
		// Recursive method to return all images within a heirarchical list
		protected void CalculateVirtualGridFromList(List<CrystalImageItem> crystalList, ref int xOffset, ref int yOffset, ref int numImagesWidth) {
			foreach (CrystalImageItem theImage in crystalList) {
				if (theImage is CrystalGroupItem) {
					CalculateGroupCell(ref xOffset, ref yOffset, (CrystalGroupItem) theImage, ref numImagesWidth);
				} else {
					CalculateImageCell(ref xOffset, ref yOffset, theImage, ref numImagesWidth);
				}
			}
			// In horizontal layout the virtual width is the final xOffset and the height is one
			// cell. In vertical layout the height adds one CellHeight, because the last row is
			// left open.
			if (View.Orientation == Orientation.Horizontal) {
				_virtualSize = View.CellSize;
				_virtualSize.Width = xOffset;
			} else {
				_virtualSize = new Size(View.DisplayCellsHoriz*View.CellSize.Width, yOffset+View.CellHeight);
			}
		}

			
			// set the image and border rectangles for use by the draw method
		protected virtual void CalculateImageCell(ref int xOffset, ref int yOffset, CrystalImageItem theImage, ref int numImagesWidth) {

			// Images in a collapsed group take no cell and leave the offsets unchanged, so the
			// images after them move up to fill the gap.
			if (theImage.Parent != null && theImage.Parent.Collapsed) {
				return;
			}

			Rectangle cellRect = new Rectangle(xOffset, yOffset, View.CellSize.Width, View.CellSize.Height);
			
			// this part sets cell rect unzoomed!
			theImage.CellRect = cellRect;
			CalculateCellRects(theImage, View.BorderWidth, View.TextMargin, View.TextHeight, View.ShowText);
			
			// calculate the next offset
			numImagesWidth++;
			if (View.Orientation == Orientation.Horizontal) {
				// Set the xOffset
				xOffset += View.CellWidth;
				// Dont do anything to the yOffset
			} else {
				// Vertical layout wraps to a new row after DisplayCellsHoriz images, e.g. with 3
				// across the 4th image starts again at GridMargin on the next row.
				if (numImagesWidth >= View.DisplayCellsHoriz) {
					xOffset = View.GridMargin;
					yOffset += View.CellHeight;
					numImagesWidth = 0;
				} else {
					xOffset += View.CellWidth;
				}
			}
		}

		protected virtual void CalculateGroupCell(ref int xOffset, ref int yOffset, CrystalGroupItem theGroupHeader, ref int numImagesWidth) {
			if (View.Orientation == Orientation.Vertical && View.ShowHeaders) {
				// Dont do anything if a group header was just rendered
				if (xOffset != View.GridMargin) {
					xOffset = View.GridMargin;
					yOffset += View.CellHeight;
				}
				// The header cell spans the full client width and takes HeaderSize.Height instead
				// of a cell height. The image after it then starts on a fresh row with its count
				// reset.
				theGroupHeader.CellRect = new Rectangle(xOffset, yOffset, View.ClientRectangle.Width, View.HeaderStyle.HeaderSize.Height);
				int tempOffset = theGroupHeader.CellRect.X;
				int iconSize = 16;
				// Toggle Collapse button
				theGroupHeader.ToggleRect = new Rectangle(tempOffset, theGroupHeader.CellRect.Y, iconSize, iconSize);
				// Header layout from left to right is toggle box, GridMargin, icon, GridMargin,
				// text. With a GridMargin of 4 the icon starts at x+20 and the text at x+40.
				tempOffset += iconSize + View.GridMargin;
				// The group icon symbol
				theGroupHeader.ImageRect = new Rectangle(tempOffset, theGroupHeader.CellRect.Y, iconSize, iconSize);
				tempOffset += iconSize+View.GridMargin;
				// Set the main text rect
				theGroupHeader.TextRect = new Rectangle(tempOffset, theGroupHeader.CellRect.Y, View.ClientRectangle.Width, View.HeaderStyle.HeaderSize.Height);
				

				// Set the normal xOffset for the next image cell
				xOffset = View.GridMargin;
				yOffset += View.HeaderStyle.HeaderSize.Height;
				numImagesWidth = 0;
			}
		}

		/// <summary>
		/// Works like CalculateCellRects but uses the unscaled text height. This gives the image
		/// area before zoom, independent of any item.
		/// </summary>
		public virtual Size GetUnscaledImageSize() {
			Rectangle cellRect = new Rectangle(0, 0, View.CellSize.Width, View.CellSize.Height);
			int imageHeight;
			if (View.ShowText) {
				imageHeight = cellRect.Height - View.BorderWidth - View.GetUnscaledTextHeight() - View.TextMargin;
			} else {
				imageHeight = cellRect.Height - View.BorderWidth;
			}
			return new Size(cellRect.Width - View.BorderWidth, imageHeight);
		}

		#endregion

		// margin is usually the grid margin
		public int PointToIndex(Point location, int margin) {
			if (CrystalImageList == null) {
				return -1;
			}
			// The absolute value is taken, so a negative scroll offset maps the same way as a
			// positive one.
			int absX = Math.Abs(location.X);
			int absY = Math.Abs(location.Y);
			int xIndex = 0;
			int yIndex = 0;
			if (absX != 0) {
				xIndex = absX/Convert.ToInt32(View.CellWidth*View.ZoomFactor);
			}
			if (absY != 0) {
				yIndex = absY/Convert.ToInt32(View.CellHeight*View.ZoomFactor);
			}
			// Row-major index, e.g. the point (250, 130) with a 100x100 zoomed cell and 4 cells
			// across gives 2 + 1*4 = 6.
			int actualIndex = xIndex + yIndex * View.DisplayCellsHoriz;
			// Automatically set the index to be the top image item
			if (View.ShowHeaders) {
				actualIndex = 0;
			}
			// Under ShowHeaders the start index is always 0, so the search below runs from the
			// first item over the whole list.
			if (actualIndex > -1 && actualIndex < CrystalImageList.Count) {
				// Loop within a certain range to find the appropriate cell first index
				// optimizes actual index, starting from certain index
				Point origPoint = new Point(absX, absY);
				// just cap it to the max rectangle
				int maxIndex = View.ShowHeaders ? CrystalImageList.Count : actualIndex + View.DisplayCellsHoriz * View.DisplayCellsVert;
				if (maxIndex >= CrystalImageList.Count) {
					maxIndex = CrystalImageList.Count - 1;
				}
				// The loop stops before maxIndex, so the item at maxIndex is never tested; it is
				// returned by default when nothing earlier contains the point.
				for (int i = actualIndex; i < maxIndex; i++) {
					CrystalImageItem theImage = CrystalImageList[i];
					if (theImage.Parent == null || !theImage.Parent.Collapsed) {
						Rectangle testRect = View.GetZoomedRect(theImage.CellRect);
						if (margin > 0) {
							testRect.Inflate(margin, margin);
						}
						if (testRect.Contains(origPoint)) {
							return i;
						}
					}
				}
				// return end of looping to ensure that all offset of cell rect is returned
				return maxIndex;
			}
			return -1;
		}

		protected int GetScrollIndex(Point scrollPos) {
			return this.PointToIndex(scrollPos, View.GetZoomedGridMargin());
		}

		public int GetImageIndex(CrystalImageItem theImage) {
			if (theImage == null) {
				return -1;
			}
			// Matching is by ImageName and not by reference. Items with an empty name never match,
			// and the first item with an equal name wins.
			return this.CrystalImageList.FindIndex(imageItem => !string.IsNullOrEmpty(imageItem.ImageName) && imageItem.ImageName == theImage.ImageName);
		}

		public bool ImageVisible(Point scrollPos, CrystalImageItem theImage, bool bothCorners) {
			int imageIndex = PointToIndex(scrollPos, View.GetZoomedGridMargin());
			// The visible window is the client rectangle placed at the first cell under the scroll
			// position. The far corner of the tested image is measured with the reference cell's
			// zoomed size.
			if (imageIndex > -1 && imageIndex < CrystalImageList.Count) {
				CrystalImageItem refImage = CrystalImageList[imageIndex];
				Rectangle refRect = View.GetZoomedRect(refImage.CellRect);
				Rectangle testRect = View.ClientRectangle;
				testRect.Location = refRect.Location;
				Point loc1 = View.GetZoomedLocation(theImage);
				Point loc2 = View.GetZoomedLocation(theImage);
				loc2.X += refRect.Width - 1;
				loc2.Y += refRect.Height - 1;
				if (bothCorners) {
					return testRect.Contains(loc1) && testRect.Contains(loc2);
				} else {
					return testRect.Contains(loc1) || testRect.Contains(loc2);
				}
			}

			return false;
		}
		// test whether specified image is currently visible in test
		public bool ImageVisible(Point scrollPos, CrystalImageItem theImage) {
			return ImageVisible(scrollPos, theImage, true);
		}
		
		public List<CrystalImageItem> GetImages(Point scrollPos, int numImages) {
			if (CrystalImageList == null) {
				return null;
			}
			int imageOffset = GetScrollIndex(scrollPos);
			if (imageOffset > -1) {
				List<CrystalImageItem> crystalList = new List<CrystalImageItem>();
				int count = 0;
				// Images hidden by a collapsed group are not counted toward numImages.
				for (int i = imageOffset; i < CrystalImageList.Count; i++) {
					CrystalImageItem theImage = CrystalImageList[i];
					// Just assume that this is only for grid views anyway
					if (theImage.Parent == null || !theImage.Parent.Collapsed) {
						crystalList.Add(theImage);
						count++;
						if (count >= numImages) {
							break;
						}
					}
				}
				return crystalList;
			}
			return null;
		}

		// Gets an image depending on the location on the scroll
		public CrystalImageItem GetImage(Point selectLocation) {
			if (CrystalImageList == null) {
				return null;
			}
			int index = PointToIndex(selectLocation, 0);
			if (index > -1 && index < CrystalImageList.Count) {
				CrystalImageItem imageToSelect = CrystalImageList[index];
				if (imageToSelect == null) {
					return null;
				}
				return imageToSelect;
			} else {
				return null;
			}
		}
		#region CrystalImage Search
		public List<CrystalImageItem> GetSelectedImageList() {
			if (CrystalImageList == null) {
				return null;
			}
			List<CrystalImageItem> theList = new List<CrystalImageItem>();
			foreach (CrystalImageItem p in CrystalImageList) {
				if (p.Selected) {
					theList.Add(p);
				}
			}
			return theList;
		}
		public List<CrystalImageItem> GetModifiedImageList() {
			if (CrystalImageList == null) {
				return null;
			}
			List<CrystalImageItem> theList = new List<CrystalImageItem>();
			foreach (CrystalImageItem p in CrystalImageList) {
				if (p.Modified) {
					theList.Add(p);
				}
			}
			return theList;
		}
		#endregion

		#region Selection Handling
		// Clears all selected images from the image list
		public void ClearSelectedImageList() {
			if (CrystalImageList == null) {
				return;
			}
			foreach (CrystalImageItem p in CrystalImageList) {
				p.Focused = false;
				p.Selected = false;
			}
		}
		public void SelectAllImages() {
			if (CrystalImageList == null) {
				return;
			}
			foreach (CrystalImageItem p in CrystalImageList) {
				p.Selected = true;
			}
		}
		// Multi select
		// Do not clear the list, just add the images in
		public void SelectImages(int startIndex, int endIndex) {
			if (CrystalImageList == null) {
				return;
			}
			// The range is inclusive at both ends. Indexes at or beyond Count are skipped, and a
			// negative startIndex would throw.
			for (int i = startIndex; i <= endIndex; i++) {
				if (i < CrystalImageList.Count) {
					CrystalImageList[i].Selected = true;
				}
			}
		}
		#endregion
				
		// Search for a crystal image based on the string given
		public virtual CrystalImageItem FindImage(string imageName, bool bIgnoreCase, bool bPartialSearch) {
			if (CrystalImageList == null) {
				return null;
			}
			CrystalImageItem thePhoto = null;
			if (bIgnoreCase) {
				// imageName must not be null; ToLower and Contains are called on it without a
				// check.
				imageName = imageName.ToLower();
			}
			if (bPartialSearch) {
				thePhoto = CrystalImageList.Find(p => {
					if (!string.IsNullOrEmpty(p.ImageName)) {
						string currentName;
						if (bIgnoreCase) {
							currentName = p.ImageName.ToLower();
						} else {
							currentName = p.ImageName;
						}
						// A partial match is true when the item's name contains the searched
						// string.
						return currentName.Contains(imageName);
					}
					return false;
				});
			} else {
				thePhoto = CrystalImageList.Find(p => !string.IsNullOrEmpty(p.ImageName) && (!bIgnoreCase ? p.ImageName == imageName : p.ImageName.ToLower() == imageName));
			}
			return thePhoto;
		}
		public virtual int FirstNonHeaderIndex() {
			return this.NextNonHeaderIndex(0);
		}
		public virtual int LastNonHeaderIndex() {
			if (this.CrystalImageList != null) {
				return PrevNonHeaderIndex(this.CrystalImageList.Count - 1);
			}
			return -1;
		}
		/// <summary>
		/// Walks backwards and skips group headers and corrupted images. It returns -1 when none is
		/// found, when the list is null, or when the start index is out of range.
		/// </summary>
		public virtual int PrevNonHeaderIndex(int startingIndex) {
			if (this.CrystalImageList != null && startingIndex < this.CrystalImageList.Count) {
				for (int i = startingIndex; i > - 1; i--) {
					if (!(this[i] is CrystalGroupItem) && !this[i].ImageCorrupted) {
						return i;
					}
				}
			}
			return -1;
		}
		public virtual int NextNonHeaderIndex(int startingIndex) {
			// Walks forward and skips group headers and corrupted images. It returns -1 when none
			// is found or when startingIndex is at or beyond Count.
			if (this.CrystalImageList != null && this.CrystalImageList.Count > startingIndex) {
				for (int i = startingIndex; i < this.CrystalImageList.Count; i++) {
					if (!(this[i] is CrystalGroupItem) && !this[i].ImageCorrupted) {
						return i;
					}
				}
			}
			return -1;
		}

		public virtual void ClearModel() {
			if (CrystalImageList != null) {
				CrystalLogger.LogEvent("CrystalImageGridModel clearing all data.");
				// Every item is disposed before the list is dropped. After this the list is null,
				// so Count returns 0 and most queries return null or -1.
				foreach(CrystalImageItem image in CrystalImageList) {
					image.Dispose();
				}
				CrystalImageList.Clear();
				CrystalImageList = null;
				if (View != null) {
                    // Clears the view's selection, so it keeps no reference to a disposed item.
                    View.SelectImage((CrystalImageItem)null);
				}
			}
		}

		// Important implementation of IDisposable
		public virtual void Dispose() {
			ClearModel();
			CrystalLogger.LogEvent("CrystalImageGridModel getting disposed.");
			GC.SuppressFinalize(this);
		}
	}
	[ToolboxItem(false)]
	public class CrystalImageEnum : IEnumerator<CrystalImageItem> {
		public List<CrystalImageItem> _crystalList;
		bool disposed = false;
		int _position = -1;
		public CrystalImageEnum(List<CrystalImageItem> crystalList) {
			this._crystalList = crystalList;
		}
		public bool MoveNext() {
			_position++;
			// A null list yields no items, so enumerating a cleared model is empty.
			return (_crystalList != null && _position < _crystalList.Count);
		}
		public void Reset() {
			_position = -1;
		}
		
		#region IEnumerator Members
		public CrystalImageItem Current {
			get {
				return _crystalList[_position];
			}
		}
		object IEnumerator.Current {
			get {
				return Current;
			}
		}
		#endregion
		#region IDisposable Members
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					// dispose of the managed resources
					this._crystalList = null;
				}
				disposed = true;
			}
		}
		#endregion
	}

	/// <summary>
	/// Event argument to be fired when an image is selected.
	/// </summary>
	[DesignerCategory("code"), ToolboxItem(false)]
	public class CrystalImageSelectEventArgs : EventArgs {
		public bool MultiSelect;
		public CrystalImageItem selectedImage;
		/// <summary>
		/// -1 means no range was given.
		/// </summary>
		public int EndIndex = -1;
		public int StartIndex = -1;
		public CrystalImageSelectEventArgs(CrystalImageItem theImage) {
			selectedImage = theImage;
		}
	}
	[DesignerCategory("code"), ToolboxItem(false)]
	public class CrystalSelectionChangedEventArgs : EventArgs {
		public int NumItemsSelected;
		public List<CrystalImageItem> ListSelectedImageItems;
		public CrystalSelectionChangedEventArgs(List<CrystalImageItem> selectedImageItems) {
			ListSelectedImageItems = selectedImageItems;
			// A null list counts as zero selected items.
			if (ListSelectedImageItems != null) {
				NumItemsSelected = ListSelectedImageItems.Count;
			} else {
				NumItemsSelected = 0;
			}
		}
	}
}
