using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// CrystalFileCollector is an image collector for Win32 Forms that collects
    /// image thumbnails (and 'full' images, for preview in some control applications) from 
    /// the file system
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalFileCollector : CrystalCollector
    {
        /// <summary>
        /// Only one background thumbnail pass runs at a time; every collection start aborts the
        /// previous thread before assigning a new one here.
        /// </summary>
        protected Thread _collectThread = null;

        /// <summary>
        /// Default constructor which sets defaults for the required fields ImageLocation, ImageFilter and
        /// Thumbnailer of the CrystalFileCollector
        /// </summary>
        public CrystalFileCollector()
            : base ()
        {
            // The default collection folder is the user's Pictures folder, so CollectImages works
            // without any setup call.
            ImageLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            // Comma separated wildcard list that is handed to CrystalTools.GetFileList together
            // with the folder path.
            ImageFilter = "*.bmp,*.jpg,*.jpeg,*.gif,*.png,*.exif,*.tiff";
            Thumbnailer = new CrystalThumbnailer();
            // The default thumbnail cache lives under the per-user application data path, so every
            // collector built this way shares one thumbnail root.
            Thumbnailer.ThumbLocationRoot = System.Windows.Forms.Application.UserAppDataPath;
        }

        /// <summary>
        /// Constructor allows additional parameters for thumbnail root and image file filter.
        /// ThumbRoot is the location from which all CrystalImageItems will searh for thumbnails,
        /// even in a grouped gridview.  Therefore this value must be the same for all gridmodel
        /// objects contained in a same -grid.  IEnumerable/Item can have different thumb roots.
        /// </summary>
        /// <param name="ThumbnailRoot"></param>
        /// <param name="imageFilter"></param>
        public CrystalFileCollector(string ThumbnailRoot, String imageFilter)
            : base()
        {
            // The thumbnail root must match across every collector feeding the same grid, because
            // each image item looks up its thumbnail relative to that root.
            ImageLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            ImageFilter = imageFilter;
            Thumbnailer = new CrystalThumbnailer();
            Thumbnailer.ThumbLocationRoot = ThumbnailRoot;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CrystalFileCollector()
        {
            // Aborts any thumbnail thread still running when the collector is finalized without
            // Dispose having been called.
            KillCollectionThread();
        }

        #region CrystalCollector overridden methods
        /// <summary>
        /// Loads image from disk
        /// </summary>
        /// <param name="ImageFullPath"></param>
        /// <returns></returns>
        public override Image LoadImage(string ImageFullPath)
        {
            try
            {
                // ReadAllBytes opens the file read-only, so images on read-only media or in
                // read-only folders still load. GDI+ may read pixel data lazily from the stream,
                // so the image keeps a stream of the file's bytes; the file itself is closed.
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(ImageFullPath)));
            }
            catch (Exception ex)
            {
                // Failures are logged and turned into a null result, so callers only need to check
                // for null and never catch here.
                CrystalLogger.LogException(String.Format("CrystalFileCollector::LoadImage; Unable to load image from disk: {0}", ImageFullPath), ex);                
            }
            return null;
        }


        /// <summary>
        /// Sets full image to specified image item
        /// </summary>
        /// <param name="imageItem"></param>
        public override bool LoadImage(ref CrystalImageItem imageItem)
        {
            if (imageItem == null)
            {
                return false;
            }
            // FullImage is always overwritten, with null when loading fails, so the return value
            // and the property always agree.
            imageItem.FullImage = LoadImage(imageItem.ImageFullPath);
            return (imageItem.FullImage != null);
       }

        /// <summary>
        /// Sets thumbnail image to specified image item
        /// </summary>
        /// <param name="imageItem"></param>
        public override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
        {
            if (imageItem == null)
            {
                return false;
            }
            // The thumbnail path depends on the unscaled cell size and the image format, so
            // changing the grid size points at a different cached thumbnail.
            String fullThumb = Thumbnailer.GetThumbFullPath(imageItem.ImageName, imageItem.ThumbLocation, GridModel.GetUnscaledImageSize(), imageItem.ImageFormat);
            // The last write time is passed so that a cached thumbnail older than the source file
            // is not used.
            Image thumbImage = Thumbnailer.Load(fullThumb, imageItem.LastWriteTime);
            if (thumbImage != null)
            {
                imageItem.ThumbnailImage = thumbImage;
                return true;
            }
            // A false result means no cached thumbnail exists yet; the caller has to generate one.
            return false;
        }

        /// <summary>
        /// Adds a single image file to the model and creates its thumbnail
        /// if it does not exist yet.
        /// </summary>
        /// <returns></returns>
        public override bool AddNewModelImage(String imageFileName)
        {
            // Null, empty and nonexistent paths all return false without touching the model.
            if (String.IsNullOrEmpty(imageFileName) )
            {
                return false;
            }
            if (File.Exists(imageFileName))
            {
                FileInfo imageFileInfo = new FileInfo(imageFileName);

                CrystalImageItem currImage = CreateCrystalImage();
                currImage.SplitImagePath(imageFileInfo.FullName);
                SetToolTipText(ref currImage, imageFileInfo);
                SetImageAttributes(ref currImage, imageFileInfo);

                if (GridView != null)
                {
                    currImage.BorderColor = GridView.CellBorderColor;
                }
                Thumbnailer.AdjustThumbLocation(currImage);
                // The item is added and the grid recalculated before the full image loads, so an
                // unreadable file still appears in the grid even though the method returns false.
                AddImageItem(currImage);
                GridModel.CalculateVirtualGrid();

                Image fullImage;
                if (LoadImage(ref currImage))
                {
                    fullImage = currImage.FullImage;
                }
                else
                {
                    return false;
                }

                AppendImageInfoToolTipText(ref currImage, fullImage);
                String fullThumb = Thumbnailer.GetThumbFullPath(currImage.ImageName, currImage.ThumbLocation, GridModel.GetUnscaledImageSize(), currImage.ImageFormat);
                // A thumbnail is generated only when no cached one is newer than the file, and
                // only stored when PersistThumbnails is set. The generated image is assigned to
                // the item.
                if (!Thumbnailer.Exists(fullThumb, currImage.LastWriteTime))
                {
                    Image genThumb = Thumbnailer.Generate(fullImage, GridModel.GetUnscaledImageSize());
                    if ((genThumb != null) && (PersistThumbnails))
                    {
                        Thumbnailer.Store(fullThumb, genThumb, currImage.LastWriteTime, fullImage.RawFormat);
                    }
                    currImage.ThumbnailImage = genThumb;
                }
                if (fullImage != null)
                {
                    // The full image is cleared from the item before it is disposed, so no item
                    // keeps a reference to a disposed bitmap.
                    currImage.FullImage = null;
                    fullImage.Dispose();
                }

                UpdateResizeVirtualGrid();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills one group from its folder, adds the group to the model, then restarts the
        /// background thumbnail pass. Returns false for a null group or when no file list comes
        /// back.
        /// </summary>
        protected virtual bool CollectModelImages(CrystalGroupItem groupItem)
        {
            if (groupItem == null)
            {
                return false;
            }

            FileInfo[] afileInfo = CrystalTools.GetFileList(groupItem.ImageLocation, ImageFilter);
            if (afileInfo != null)
            {
                foreach (FileInfo fInfo in afileInfo)
                {
                    // Skip hidden files
                    if ((fInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        CrystalImageItem currImage = CreateCrystalImage();
                        currImage.SplitImagePath(fInfo.FullName);
                        SetToolTipText(ref currImage, fInfo);
                        SetImageAttributes(ref currImage, fInfo);
                        if (!IsInImageFilter(currImage))
                        {
                            continue;
                        }

                        if (GridView != null)
                        {
                            currImage.BorderColor = GridView.CellBorderColor;
                        }
                        Thumbnailer.AdjustThumbLocation(currImage);

                        // The item's parent is set before it joins the group list, so grouped
                        // views can resolve which header an item belongs to.
                        currImage.Parent = groupItem;
                        groupItem.CrystalImageList.Add(currImage);
                    }
                }
                // Items are sorted by display name, ascending, before the group is added, so grid
                // order does not depend on the order the file system returned them.
                SortCrystalList(CrystalSortType.DisplayName, true, groupItem.CrystalImageList);
                GridModel.AddItem(groupItem);
            }
            else
            {
                return false;
            }

            GridModel.CalculateVirtualGrid();

            // Start collection thread
            KillCollectionThread();
            // Thumbnails load off the UI thread; each finished item is reported through
            // UpdateSubscribers.
            _collectThread = new Thread(new ThreadStart(CollectThumbnailImages));
            _collectThread.Start();
            UpdateResizeVirtualGrid();

            return true;
        }
        public override bool CollectImages()
        {
            CrystalLogger.LogEvent("CollectImages in CrystalFileCollector starting.");
            if (GridView == null)
            {
                return false;
            }

            // The model is purged before the null and empty checks below, so a call that returns
            // false here has still emptied the grid.
            PurgeImages();

            if (GridModel == null)
            {
                return false;
            }
            if ((ImageLocation == null) || (ImageLocation.Length < 1))
            {
                return false;
            }

            CrystalGroupItem groupItem = CreateGroupItem();
            groupItem.ImageLocation = ImageLocation;

            return CollectModelImages(groupItem);
        } // CollectImages()

        /// <summary>
        /// CollectImages implementation that required a unique Group Item for which
        /// to collect items for.
        /// </summary>
        /// <param name="groupItem"></param>
        /// <returns></returns>
        public override bool CollectImages(CrystalGroupItem groupItem)
        {
            CrystalLogger.LogEvent("CollectImages for Group item in CrystalFileCollector starting.");

            if ((GridView == null) || (GridModel == null))
            {
                return false;
            }

            return CollectModelImages(groupItem);
        }

        /// <summary>
        /// Same as Clear, although this belongs to the ICrystalCollector interface
        /// </summary>
        public override void PurgeImages()
        {
            KillCollectionThread();
            ClearModel();
            // A forced collection reclaims the many large full-size bitmaps the purged items held.
            System.GC.Collect();
        }

        public override void StopCollection()
        {
            KillCollectionThread();
        }

        protected virtual void AppendImageInfoToolTipText(ref CrystalImageItem theImage, System.Drawing.Image fullImage)
        {
            if ((theImage == null) || (fullImage == null))
            {
                return;
            }
            // Records the decoded format, replacing the guess made from the file extension.
            theImage.ImageFormat = fullImage.RawFormat; // informational
            StringBuilder sb = new StringBuilder(theImage.ToolTipText);
            sb.Append("\nDimensions: ");
            StringBuilder sbDim = new StringBuilder();
            sbDim.Append(fullImage.Width.ToString());
            sbDim.Append(" x ");
            sbDim.Append(fullImage.Height.ToString());
            // Saved as text like "1920 x 1080" and also appended on its own line in the tooltip.
            theImage.ImageDimension = sbDim.ToString();
            sb.Append(sbDim);
            theImage.ToolTipText = sb.ToString();
        }


        protected virtual void SetToolTipText(ref CrystalImageItem theImage, FileInfo imageFileInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(theImage.ImageName);
            sb.Append("\n");
            sb.Append(imageFileInfo.LastWriteTime.ToShortDateString());
            sb.Append("\nType: ");
            // Drops the leading dot of the extension; an extensionless file has an empty type.
            string tmpType = imageFileInfo.Extension.TrimStart('.');
            theImage.ImageFormatString = tmpType.ToUpper();
            sb.Append(theImage.ImageFormatString);
            sb.Append(" Image");
            sb.Append("\nSize: ");
            theImage.ImageSize = CrystalTools.FormatFileSizeString(imageFileInfo.Length);
            sb.Append(theImage.ImageSize);


            theImage.ToolTipText = sb.ToString();
        }

        /// <summary>
        /// Sets image format enum based on extension
        /// </summary>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        protected virtual void SetImageFormat(ref CrystalImageItem theImage, String fileExt)
        {
            if ((fileExt == null) || (fileExt == string.Empty))
            {
                return;
            }

            // Any dot in the extension makes the first character be removed, on the assumption
            // that the dot is leading.
            if (fileExt.IndexOf('.') > -1)
            {
                fileExt = fileExt.Remove(0, 1); // remove leading '.' (dot)
            }

            fileExt = fileExt.ToLower();

            // Only jpg, jpeg, png, bmp and gif map to a format. Other extensions leave ImageFormat
            // unchanged.
            if ((fileExt == "jpg") || (fileExt == "jpeg"))
            {
                theImage.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (fileExt == "png")
            {
                theImage.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
            }
            else if (fileExt == "bmp")
            {
                theImage.ImageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
            }
            else if (fileExt == "gif")
            {
                theImage.ImageFormat = System.Drawing.Imaging.ImageFormat.Gif;
            }
        } // SetImageFormat

        protected virtual void SetImageAttributes(ref CrystalImageItem theImage, FileInfo imageFileInfo)
        {
            theImage.CreationTime = imageFileInfo.CreationTime;
            theImage.LastWriteTime = imageFileInfo.LastWriteTime;
            SetImageFormat(ref theImage, imageFileInfo.Extension);
        }

        public override bool RenameImage(int index, String imageName, bool bRenameFileNow, IntPtr ownerWindow)
        {
            if ((_gridModel != null) && (index >= 0) && 
                (index < _gridModel.Count))
            {
                CrystalImageItem theImage = _gridModel[index];
                if (theImage == null)
                {
                    return false;
                }
                bool bRenamed = false;
                String oldName = theImage.ImageName;
                String fullFromPath = theImage.ImageFullPath;
                if (!File.Exists(fullFromPath))
                {
                    return false;
                }
                // Assigning ImageName rebuilds ImageFullPath, so the source path must be captured
                // before this point to be used as the rename source.
                theImage.ImageName = imageName; // side effect reformats fullpath name
                theImage.DisplayName = Path.GetFileNameWithoutExtension(imageName);

                // When bRenameFileNow is false, or the file is not renamed, the item gets its old
                // name back, the method returns false and subscribers are not notified.
                if (bRenameFileNow)
                {
                    ShellLib.ShellFileOperation shFileOp = new ShellLib.ShellFileOperation();
                    shFileOp.Operation = ShellLib.ShellFileOperation.FileOperations.FO_RENAME;
                    shFileOp.OwnerWindow = ownerWindow;
                    shFileOp.SourceFiles = new String[1] { fullFromPath };
                    shFileOp.DestFiles = new String[1] { theImage.ImageFullPath };
                    bRenamed = shFileOp.DoOperation();
                }

                if (bRenamed)
                {
                    // if we are here then the store and rename are successful
                    // so lets also update the tooltip text                    
                    // Replaces every occurrence of the old name in the tooltip, including in other
                    // lines that contain the same text.
                    theImage.ToolTipText = theImage.ToolTipText.Replace(oldName, imageName);

                    UpdateSubscribers(theImage, index);                    
                    return true;
                }
                else
                {
                    // the file keeps its name, so the item does too
                    theImage.ImageName = oldName;
                    theImage.DisplayName = Path.GetFileNameWithoutExtension(oldName);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public virtual bool FileOperateImages(
            List<CrystalImageItem> crystalImageList, 
            String folderDestination, 
            ShellLib.ShellFileOperation.FileOperations fileOp, 
            IntPtr ownerWindow)
        {
            if (GridModel == null)
            {
                return false;
            }

            // Check for folder destination existance
            if (!String.IsNullOrEmpty(folderDestination))
            {
                if (!Directory.Exists(folderDestination))
                {
                    Directory.CreateDirectory(folderDestination);
                }
                // The destination ends up with a trailing backslash so that file names can be
                // appended directly. An empty destination stays empty.
                if (folderDestination[folderDestination.Length - 1] != '\\')
                {
                    folderDestination += "\\";
                }
            }

            // Prepare file operation params; run file operation
            
            bool fileOpSuccess;
            // Arrays stay index-aligned with the list. For delete, toPaths keeps null entries and
            // is never passed on.
            String[] fromPaths = new String[crystalImageList.Count];
            String[] toPaths = new String[crystalImageList.Count];

            int i = 0;
            foreach (CrystalImageItem theItem in crystalImageList)
            {
                String fileName = folderDestination;
                fileName += theItem.ImageName;

                switch (fileOp)
                {
                    case ShellLib.ShellFileOperation.FileOperations.FO_COPY:
                        fromPaths[i] = theItem.ImageFullPath;
                        toPaths[i] = fileName;
                        break;
                    case ShellLib.ShellFileOperation.FileOperations.FO_DELETE:
                        fromPaths[i] = theItem.ImageFullPath;
                        break;
                    case ShellLib.ShellFileOperation.FileOperations.FO_MOVE:
                        fromPaths[i] = theItem.ImageFullPath;
                        toPaths[i] = fileName;
                        break;
                    default:
                        break;
                }

                i++;
            }

            ShellLib.ShellFileOperation shFileOp = new ShellLib.ShellFileOperation();
            shFileOp.Operation = fileOp;
            shFileOp.OwnerWindow = ownerWindow;
            shFileOp.SourceFiles = fromPaths;
            if (fileOp != ShellLib.ShellFileOperation.FileOperations.FO_DELETE)
            {
                shFileOp.DestFiles = toPaths;
            }
            fileOpSuccess = shFileOp.DoOperation();

            // Move and delete take the items out of the model only when the shell operation
            // reports success; copy leaves the model unchanged.
            if ((fileOp != ShellLib.ShellFileOperation.FileOperations.FO_COPY) && 
                (fileOpSuccess))
            {
                // Move and delete take the items out of the library, so remove the images only
                // if the operation also completes succesfully.
                RemoveImages(crystalImageList);
            }

            // Finally return the result of the operation
            return fileOpSuccess;
        }

        /// <summary>
        /// Overrides the interface RemoveSelectedImages method and deletes the selected images
        /// from the disk
        /// </summary>
        /// <param name="ownerWindow"></param>
        /// <returns></returns>
        public override bool RemoveSelectedImages(IntPtr ownerWindow)
        {
            if (GridModel == null)
            {
                return false;
            }
            return FileOperateImages(GridModel.GetSelectedImageList(), String.Empty, ShellLib.ShellFileOperation.FileOperations.FO_DELETE, ownerWindow);
        }

        /// <summary>
        /// Moves the selected images to the destination folder on disk
        /// </summary>
        /// <param name="folderDestination"></param>
        /// <returns></returns>
        public virtual bool MoveSelectedImages(String folderDestination, IntPtr ownerWindow)
        {
            if (GridModel == null)
            {
                return false;
            }
            return FileOperateImages(GridModel.GetSelectedImageList(), folderDestination, ShellLib.ShellFileOperation.FileOperations.FO_MOVE, ownerWindow);
        }

        /// <summary>
        /// Copies the selected images to the destination folder on disk
        /// </summary>
        /// <param name="folderDestination"></param>
        /// <returns></returns>
        public virtual bool CopySelectedImages(String folderDestination, IntPtr ownerWindow)
        {
            if (GridModel == null)
            {
                return false;
            }
            return FileOperateImages(GridModel.GetSelectedImageList(), folderDestination, ShellLib.ShellFileOperation.FileOperations.FO_COPY, ownerWindow);
        }

        /// <summary>
        /// Interruptes the image collection thread
        /// </summary>
        protected virtual void KillCollectionThread()
        {
            if (_collectThread != null)
            {
                // Thread.Abort can interrupt the pass in the middle of any image; the thumbnailer
                // moves a thumbnail into place only once it is written.
                _collectThread.Abort();
                _collectThread = null;
            }
        }

        /// <summary>
        /// Creates a thumbnail saves it to the correct location.
        /// </summary>
        /// <param name="crystalImage"></param>
        /// <param name="overwriteExisting"></param>
        /// <returns></returns>
        public override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting)
        {
            if (crystalImage == null)
            {
                // Unlike the other entry points, this one throws on null instead of returning
                // false.
                throw new ArgumentNullException("crystalImage", "CrystalImageItem argument is null");
            }

            Image originalImage;

            if (LoadImage(ref crystalImage))
            {
                originalImage = crystalImage.FullImage;
                // The item does not keep its full image; the loaded bitmap is held only in the
                // local variable until the thumbnail is made.
                crystalImage.FullImage = null;
            }
            else
            {
                // Any load failure marks the item corrupted so that it can be drawn differently.
                crystalImage.ImageCorrupted = true;
                return false;
            }

            String fullThumbName = Thumbnailer.GetThumbFullPath(crystalImage.ImageName, crystalImage.ThumbLocation, GridModel.GetUnscaledImageSize(), crystalImage.ImageFormat);

            bool doesThumbExist = Thumbnailer.Exists(fullThumbName, crystalImage.LastWriteTime);

            if (originalImage == null)
            {
                return false;
            }
            else if ((doesThumbExist) && (!overwriteExisting))
            {
                originalImage.Dispose();
                return false;
            }


            Image genThumb = Thumbnailer.Generate(originalImage, GridModel.GetUnscaledImageSize());

            if (genThumb != null)
            {
                if (PersistThumbnails)
                {
                    Thumbnailer.Store(fullThumbName, genThumb, crystalImage.LastWriteTime, originalImage.RawFormat);
                }
                originalImage.Dispose();
                // As in the background pass, the new thumbnail is assigned to the item.
                crystalImage.ThumbnailImage = genThumb;                             
                return true;
            }

            originalImage.Dispose();
            return false;
        } // CollectThumbnailImage

        /// <summary>
        /// Generates missing thumbnails for all images in the model
        /// </summary>
        protected virtual void CollectThumbnailImages()
        {
            try
            {
                _thumbnailThreadRunning = true;
                // A copy of the model's list is iterated, so images added while this thread
                // runs do not break it; collection calls abort this thread first.
                List<CrystalImageItem> imageList = new List<CrystalImageItem>(_gridModel.CrystalImageList);
                int currIndex = -1;
                foreach (CrystalImageItem ci in imageList)
                {
                    // Group headers are counted too, so currIndex is the item's index in the model.
                    currIndex++;
                    if (ci is CrystalGroupItem)
                    {
                        continue;
                    }
                    CrystalImageItem currImage = ci; // temp.
                    Image fullImage;
                    // the display loads into the same item; the lock keeps this load's bitmap
                    lock (ci)
                    {
                        if (LoadImage(ref currImage))
                        {
                            fullImage = currImage.FullImage;
                            currImage.FullImage = null;
                        }
                        else
                        {
                            currImage.ImageCorrupted = true;
                            continue; // skip next code
                        }
                    }
                    AppendImageInfoToolTipText(ref currImage, fullImage);
                    String fullThumbName = Thumbnailer.GetThumbFullPath(ci.ImageName, ci.ThumbLocation, GridModel.GetUnscaledImageSize(), ci.ImageFormat);
                    bool doesThumbExist = Thumbnailer.Exists(fullThumbName, ci.LastWriteTime);
                    // Subscribers are notified both when a cached thumbnail already exists and
                    // when a new one is generated; a generated one is given to the item, a cached
                    // one they load themselves.
                    if ((fullImage == null) || (doesThumbExist))
                    {
                        // notify who ever is subscribed
                        UpdateSubscribers(ci, currIndex);
                    }
                    else
                    {
                        Image genThumb = Thumbnailer.Generate(fullImage, GridModel.GetUnscaledImageSize());
                        if (genThumb != null)
                        {
                            if (PersistThumbnails)
                            {
                                Thumbnailer.Store(fullThumbName, genThumb, ci.LastWriteTime, fullImage.RawFormat);
                            }
                            ci.ThumbnailImage = genThumb;
                            // notify who ever is subscribed
                            UpdateSubscribers(ci, currIndex);
                        }
                    } // else
                    if (fullImage != null)
                    {
                        // the full-size image was only needed for the thumbnail
                        fullImage.Dispose();
                    }
                } // foreach CrystalImageItem
                UpdateThumbnailComplete();
            }
            finally
            {
                // Clears the running flag even when the thread is aborted or an exception occurs,
                // so the flag never stays set.
                _thumbnailThreadRunning = false;
            } // finally
        } // CollectThumbnailImages

        public override void Dispose()
        {
            KillCollectionThread();
            base.Dispose();
        }
        #endregion  // CrystalCollector overrides

    } // CrystalFileCollector
} // Alletor.Crystal.Controls
