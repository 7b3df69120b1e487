using System;
using System.IO;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Collects the images of a .zip/.cbz archive by unpacking it into a temporary folder and
    /// collecting that folder; the base of the collectors that read archives.
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalZipCollector : CrystalFileCollector, ICrystalCompressedCollector
    {
        /// <summary>
        /// The open archive; CompressedFile opens it on first use.
        /// </summary>
        protected ZipFile _zipFile = null;

        public string CompressedFileName { get; protected set; }

        public virtual object CompressedFile
        {
            get
            {
                if (_zipFile == null && File.Exists(CompressedFileName))
                {
                    _zipFile = new ZipFile(CompressedFileName);
                }
                return _zipFile;
            }
        }

        /// <summary>
        /// Sets the archive; ImageLocation becomes its path, so the items and cached thumbnails
        /// of two archives never mix.
        /// </summary>
        public virtual void InitCompressedFile(string path)
        {
            CompressedFileName = path;
            ImageLocation = path;
            _zipFile = null;
        }

        /// <summary>
        /// Empties the unpack folder under the temp path, unpacks the archive into it and collects
        /// that folder.
        /// </summary>
        public override bool CollectImages()
        {
            if (String.IsNullOrEmpty(CompressedFileName) || !File.Exists(CompressedFileName))
            {
                return false;
            }
            string unpackFolder = Path.Combine(Path.GetTempPath(), CrystalTools.GetSafeFolderName(CompressedFileName));
            if (Directory.Exists(unpackFolder))
            {
                Directory.Delete(unpackFolder, true);
            }
            new FastZip().ExtractZip(CompressedFileName, unpackFolder, null);
            ImageLocation = unpackFolder;
            return base.CollectImages();
        }
    }
}
