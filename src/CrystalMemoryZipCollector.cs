using System;
using System.IO;
using System.Text;
using System.Drawing;
using ICSharpCode.SharpZipLib.Zip;
using Alletor.Crystal.Tools;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// This class collects zip images in memory
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalMemoryZipCollector : CrystalZipCollector
    {
        public override bool LoadImage(ref CrystalImageItem imageItem)
        {
            // Items must carry their ZipEntry in Tag, as CollectImages sets it; others cannot be
            // loaded.
            if ((imageItem == null) || (imageItem.Tag == null))
                return false;

            // get the image item's zip entry
            ZipEntry entry = (ZipEntry)imageItem.Tag;
            if (entry != null)
            {
                // open the compressed file
                ZipFile zipFile = (ZipFile)this.CompressedFile;
                if (zipFile != null)
                {
                    // load the image from the zip file into memory; Image.FromStream expects its
                    // stream to stay open for the image's lifetime, and that one does
                    MemoryStream imageData = new MemoryStream();
                    using (Stream imageStream = zipFile.GetInputStream(entry))
                    {
                        imageStream.CopyTo(imageData);
                    }
                    imageData.Position = 0;
                    try
                    {
                        imageItem.FullImage = Image.FromStream(imageData);
                    }
                    catch (Exception ex)
                    {
                        // a damaged entry is logged and reported as not loaded
                        CrystalLogger.LogException(String.Format("CrystalMemoryZipCollector::LoadImage; Unable to load image: {0}", entry.Name), ex);
                        return false;
                    }
                    return true;
                }
            }

            return false;
        }

        protected virtual void SetToolTipText(ref CrystalImageItem theImage, ZipEntry entry)
        {
            StringBuilder strToolTip = new StringBuilder();
            strToolTip.Append(theImage.ImageName);
            strToolTip.Append("\n");
            strToolTip.Append(entry.DateTime.ToShortDateString());
            strToolTip.Append("\nType: ");

            // extract the image format from the image extension
            string tempImageFormat = Path.GetExtension(entry.Name);
            // For an entry with no extension the format stays empty and the tooltip reads "Type:
            // Image".
            if (tempImageFormat != string.Empty)
                tempImageFormat = tempImageFormat.Remove(0, 1); // remove the '.'

            theImage.ImageFormatString = tempImageFormat.ToUpper();
            strToolTip.Append(theImage.ImageFormatString);
            strToolTip.Append(" Image");

            strToolTip.Append("\nSize: ");
            // Uses the uncompressed entry size, not the compressed size inside the archive.
            theImage.ImageSize = CrystalTools.FormatFileSizeString(entry.Size);
            strToolTip.Append(theImage.ImageSize);

            // Set the tooltip
            theImage.ToolTipText = strToolTip.ToString();
        }

        /// <summary>
        /// Collects attribute information from the specified ZipEntry to the destination image
        /// </summary>
        /// <param name="theImage"></param>
        /// <param name="entry"></param>
        protected virtual void SetImageAttributes(ref CrystalImageItem theImage, ZipEntry entry)
        {
            theImage.LastWriteTime = entry.DateTime;
            // Zip entries keep one timestamp, so both dates get the same value.
            theImage.CreationTime = entry.DateTime;

            SetImageFormat(ref theImage, Path.GetExtension(entry.Name));
        }

        /// <summary>
        /// Collects all zip file images
        /// </summary>
        /// <returns></returns>
        public override bool CollectImages()
        {
            // if the zip file doesn't exit bail out
            if ((this.CompressedFileName == null) || (this.CompressedFileName == string.Empty) || !File.Exists(this.CompressedFileName))
                return false;

            // make sure we have a grid to send images to
            if (this.GridView == null)
                return false;

            // delete any existing images in the grid
            PurgeImages();

            // release the previous zip file session
            if (_zipFile != null)
                _zipFile = null;

            // start the new zip file session
            _zipFile = (ZipFile)CompressedFile;

            // create a temporary collection to hold zip entries
            List<CrystalImageItem> tempCrystalImages = new List<CrystalImageItem>();

            // iterate through zip entries
            foreach (ZipEntry theEntry in _zipFile)
            {
                AddEntryImage(theEntry, theEntry, tempCrystalImages);
            }

            AddEntryImages(tempCrystalImages);

            return true;
        }

        /// <summary>
        /// Adds an item for an archive entry that is an image file whose name does not start with
        /// '.' and that passes the view's filter. The tag is what LoadImage reads the image from.
        /// </summary>
        protected virtual void AddEntryImage(ZipEntry theEntry, object entryTag, List<CrystalImageItem> tempCrystalImages)
        {
            // add valid images to the temporary collection
            if (!theEntry.IsDirectory)
            {
                // skip file names starting with '.'
                if ((theEntry.Name.Length <= 0) || (theEntry.Name[0] != '.'))
                {
                    // Directories, names starting with '.' and non-image files are skipped, so
                    // the grid shows only image entries.
                    if (CrystalTools.IsFileImage(theEntry.Name))
                    {
                        // create a CrystalImage on the fly
                        CrystalImageItem ci = CreateCrystalImage();
                        ci.ImageLocation = this.ImageLocation;
                        ci.ImageName = theEntry.Name;
                        ci.DisplayName = Path.GetFileNameWithoutExtension(ci.ImageName);
                        // The entry is kept in Tag so LoadImage can later read the image from
                        // the same zip session.
                        ci.Tag = entryTag;

                        // set the tooltip text
                        SetToolTipText(ref ci, theEntry);

                        // collect image attributes
                        SetImageAttributes(ref ci, theEntry);
                        if (!IsInImageFilter(ci))
                        {
                            return;
                        }

                        // set the border color
                        if (this.GridView != null)
                            ci.BorderColor = this.GridView.CellBorderColor;

                        // Thumb locations are adjusted before items reach the grid so the
                        // background thumbnail thread sees them.
                        this.Thumbnailer.AdjustThumbLocation(ci);
                        tempCrystalImages.Add(ci);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the entries' items to the grid sorted by display name and starts the background
        /// thumbnail pass.
        /// </summary>
        protected virtual void AddEntryImages(List<CrystalImageItem> tempCrystalImages)
        {
            // sort the file names by alphanumeric order
            SortCrystalList(CrystalSortType.DisplayName, true, tempCrystalImages);
            // Sorting by display name before adding fixes the grid order by name rather than
            // archive order.
            _gridModel.AddList(tempCrystalImages);

            // calculate new virtual grid layout
            _gridModel.CalculateVirtualGrid();

            // cancel any current collection going for current images
            KillCollectionThread();

            // create a new thread for this specific collection
            _collectThread = new Thread(new ThreadStart(CollectThumbnailImages));
            // The previous collection thread is stopped first, so only one thread fills thumbnails
            // for the current list.
            _collectThread.Start();

            // The layout is refreshed after the thread starts, so thumbnails may arrive while the
            // grid is first drawn.
            UpdateResizeVirtualGrid();
        }
    }
}
