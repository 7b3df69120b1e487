using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using SharpCompress.Archives.Rar;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Collects the images of a .rar/.cbr archive in memory, as CrystalMemoryZipCollector does
    /// for zip archives.
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalRarCollector : CrystalMemoryZipCollector
    {
        /// <summary>
        /// The open archive; CompressedFile opens it on first use.
        /// </summary>
        protected RarArchive _rarArchive = null;

        public override object CompressedFile
        {
            get
            {
                if (_rarArchive == null && File.Exists(CompressedFileName))
                {
                    _rarArchive = RarArchive.Open(CompressedFileName);
                }
                return _rarArchive;
            }
        }

        public override void InitCompressedFile(string path)
        {
            base.InitCompressedFile(path);
            _rarArchive = null;
        }

        /// <summary>
        /// Reads the item's archive entry into its FullImage
        /// </summary>
        public override bool LoadImage(ref CrystalImageItem imageItem)
        {
            RarArchiveEntry entry = (imageItem == null) ? null : imageItem.Tag as RarArchiveEntry;
            if (entry == null)
            {
                return false;
            }
            MemoryStream imageStream = new MemoryStream();
            // the display and the thumbnail thread read the same archive
            lock (this)
            {
                using (Stream entryStream = entry.OpenEntryStream())
                {
                    entryStream.CopyTo(imageStream);
                }
            }
            imageStream.Position = 0;
            try
            {
                imageItem.FullImage = Image.FromStream(imageStream);
            }
            catch (Exception ex)
            {
                // a damaged entry is logged and reported as not loaded
                CrystalLogger.LogException(String.Format("CrystalRarCollector::LoadImage; Unable to load image: {0}", entry.Key), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the archive's image entries into a flat list, without a header item.
        /// </summary>
        public override bool CollectImages()
        {
            if (String.IsNullOrEmpty(CompressedFileName) || !File.Exists(CompressedFileName) || GridView == null)
            {
                return false;
            }
            PurgeImages();
            _rarArchive = null;

            List<CrystalImageItem> tempCrystalImages = new List<CrystalImageItem>();
            foreach (RarArchiveEntry entry in ((RarArchive)CompressedFile).Entries)
            {
                if (!entry.IsDirectory)
                {
                    // the zip collector's item rules read the entry's name, time and size
                    ZipEntry entryInfo = new ZipEntry(entry.Key);
                    entryInfo.DateTime = entry.LastModifiedTime ?? DateTime.Now;
                    entryInfo.Size = entry.Size;
                    AddEntryImage(entryInfo, entry, tempCrystalImages);
                }
            }
            AddEntryImages(tempCrystalImages);
            return true;
        }
    }
}
