using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Text;

namespace Alletor.Crystal.Tools
{
    /// <summary>
    /// CrystalTools contains helper functions and constants
    /// for other crystal tools classes. It contains static/shared
    /// methods and constants.
    /// </summary>
    public static class CrystalTools
    {
        /* Embedded Image Tools */

        private static Image _defaultThumbnailImage = null;
        public static string DefaultImageName = "CrystalToolkit.Resources.DefaultImage.bmp";
        public static string ThumbImageName = "CrystalToolkit.Resources.thumbNormal.bmp";
        public static string ToolstripThumbImageName = "CrystalToolkit.Resources.thumbToolstrip.bmp";
        public static string ThumbHotImageName = "CrystalToolkit.Resources.thumbNormalHot.bmp";
        public static string ToolstripThumbHotImageName = "CrystalToolkit.Resources.thumbToolstripHot.bmp";
        public static string ThumbWarmImageName = "CrystalToolkit.Resources.thumbNormalWarm.bmp";
        public static string ToolstripThumbWarmImageName = "CrystalToolkit.Resources.thumbToolstripWarm.bmp";
        public static string ThumbDisabledImageName = "CrystalToolkit.Resources.thumbDisabled.bmp";
        public static string ToolstripThumbDisabledImageName = "CrystalToolkit.Resources.thumbToolstripDisabled.bmp";
        public static string CollapsedImageName = "CrystalToolkit.Resources.collapsed.png";
        public static string ExpandedImageName = "CrystalToolkit.Resources.expanded.png";
        public static string FolderImageName = "CrystalToolkit.Resources.folder.png";
        public static Bitmap DefaultImage { get; set; } = null;

        // Provides external access to an external method from Win32 user32.dll
        [DllImport("user32.dll", EntryPoint = "LoadCursorFromFileW", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadCursorFromFile(String fileName);
        /// <summary>
        ///     Gets an embedded Image from the given assembly
        /// </summary>
        /// <param name="theAssembly">The assembly.</param>
        /// <param name="imageResourceName">Name of the thumbnail resource.</param>
        /// <returns></returns>
        public static System.Drawing.Image GetAssemblyImage(
            Assembly theAssembly,
            String imageResourceName)
        {
            if (theAssembly != null)
            {
                // GetManifestResourceStream yields null when the name is not embedded, so a wrong
                // resource name fails here rather than returning null from this method.
                return new Bitmap(theAssembly.GetManifestResourceStream(imageResourceName));
            }
            // A null assembly gives null instead of an exception; callers must check before using
            // the image.
            return null;
        }

        /// <summary>
        /// Loads the default image once and caches it in DefaultImage; later calls ignore the
        /// assembly argument and return the same shared instance.
        /// </summary>
        public static Image GetAssemblyDefaultImage(Assembly theAssembly)
        {
            if (DefaultImage == null)
            {
                DefaultImage = (Bitmap)GetAssemblyImage(theAssembly, DefaultImageName);
                // Fuchsia pixels in the resource act as the transparency key, so they vanish when
                // drawn.
                DefaultImage.MakeTransparent(Color.Fuchsia);
            }
            return DefaultImage;
        }

        public static void DumpManifestResourceNames(Assembly theAssembly)
        {
            if (theAssembly != null)
            {
                foreach (String rName in theAssembly.GetManifestResourceNames())
                {
                    Console.WriteLine(rName);
                }
            }
        }

        /// <summary>
        /// Win32 can only build this cursor from a file, so the resource bytes are copied to a temp
        /// file, loaded, and the file is then deleted.
        /// </summary>
        public static Cursor CreateCursorFromFile(Assembly theAssembly, String cursorResourceName)
        {
            if (theAssembly == null)
            {
                throw new ArgumentNullException("theAssembly");
            }
            // Create an input stream.
            Stream myStream = theAssembly.GetManifestResourceStream(cursorResourceName);

            // The whole resource is read into memory at once, so Length must be known; manifest
            // resource streams report it.
            byte[] b = new Byte[myStream.Length];
            myStream.Read(b, 0, b.Length);
            myStream.Close();

            // Create the file.
            String tempFile = Path.GetTempFileName();

            FileInfo f = new FileInfo(tempFile);
            FileStream s = f.Create();

            s.Write(b, 0, b.Length);
            s.Close();

            // Create cursor
            Cursor cursor = new Cursor(LoadCursorFromFile(tempFile));
            // The temp file is deleted only after LoadCursorFromFile has read it into a handle, so
            // the Cursor stays valid.
            f.Delete();
            return cursor;
        }

        /// <summary>
        /// Always eight hex digits after "0x": 255 gives "0x000000ff".
        /// </summary>
        public static string ConvertToHexString(UInt32 value)
        {
            StringBuilder uintString = new StringBuilder("0x");
            uintString.Append(Convert.ToString(value, 16).PadLeft(8, '0'));
            return uintString.ToString();
        }

        //
        // File IO Tools
        //

        public static readonly Int32 MAX_PATH = 255;

        /// <summary>
        /// ext is a comma-separated list of search patterns such as "*.jpg,*.png". The result keeps
        /// pattern order, and a file matching two patterns appears twice. Null input or a missing
        /// folder gives null, not an empty array.
        /// </summary>
        public static FileInfo[] GetFileList(string dirPath, string ext)
        {
            if (dirPath == null || ext == null)
                return null;

            DirectoryInfo dir = new DirectoryInfo(dirPath);
            if (!dir.Exists)
                return null;

            string[] exts = ext.Split(',');
            FileInfo[][] mulFiles = new FileInfo[exts.Length][];
            int i = 0;
            foreach (string ex in exts)
                mulFiles[i++] = dir.GetFiles(ex);

            // The matches are counted first so the merged array can be sized exactly once.
            int total = 0;
            for (i = 0; i < mulFiles.Length; i++)
                total += mulFiles[i].Length;

            FileInfo[] mergeFiles = new FileInfo[total];

            int x = 0;
            for (i = 0; i < mulFiles.Length; i++)
                for (int j = 0; j < mulFiles[i].Length; j++)
                    mergeFiles[x++] = mulFiles[i][j];
            return mergeFiles;
        }

        //
        // Image Tools
        //


        /// <summary>
        /// Takes in the required measurement output and the input measurement and
        /// ratio and calculates the output using the units to be reprsented in
        /// </summary>
        /// <param name="desiredMeasurement">The desired measurement of the output</param>
        /// <param name="actualMeasurement">The actual measurement of the input</param>
        /// <param name="unitsForConversion">The output units that is to be represented in</param>
        /// <returns>The correct scaled value to be used - in any measurement</returns>
        public static int GetImageUnitsByRatio(int desiredMeasurement, int actualMeasurement, int unitsForConversion)
        {
            // Float math keeps the fraction until the end: desired 100, actual 400, units 60 gives
            // 15. An actual of zero makes the float result infinite before the cast.
            return (int)((float)desiredMeasurement / (float)actualMeasurement * unitsForConversion);
        }

        /// <summary>
        /// Calculates maximum scaled width and height of image that keeps
        /// image ratio and fits inside given bounds
        /// </summary>
        /// <param name="desiredWidth"></param>
        /// <param name="desiredHeight"></param>
        /// <param name="originalWidth"></param>
        /// <param name="originalHeight"></param>
        /// <param name="scaledWidth"></param>
        /// <param name="scaledHeight"></param>
        public static void GetImageRatio(
            Int32 desiredWidth,
            Int32 desiredHeight,
            Int32 originalWidth,
            Int32 originalHeight,
            ref Int32 scaledWidth,
            ref Int32 scaledHeight)
        {
            // Ratios are width over height, so values above 1 are landscape: 800x600 gives about
            // 1.33.
            float desiredRatio = (float)desiredWidth / (float)desiredHeight;
            float originalRatio = (float)originalWidth / (float)originalHeight;

            // image is smaller than desired size
            if ((desiredWidth >= originalWidth) && (desiredHeight >= originalHeight))
            {
                scaledWidth = originalWidth;
                scaledHeight = originalHeight;
            }
            // width > desired, height < desired
            else if ((desiredWidth > originalWidth) && (desiredHeight < originalHeight))
            {
                scaledHeight = desiredHeight;
                scaledWidth = (int)(desiredHeight * originalRatio);
            }
            // width < desired, height > desired
            else if ((desiredWidth < originalWidth) && (desiredHeight > originalHeight))
            {
                scaledWidth = desiredWidth;
                scaledHeight = (int)(desiredWidth / originalRatio);
            }
            // width <= desired, height <= desired
            else if ((desiredWidth <= originalWidth) && (desiredHeight <= originalHeight))
            {
                // landscape
                if (desiredWidth >= desiredHeight)
                {
                    // landscape image
                    if ((originalWidth >= originalHeight) && (originalRatio >= desiredRatio))
                    {
                        scaledWidth = desiredWidth;
                        scaledHeight = (int)(desiredWidth / originalRatio);
                    }
                    else
                    {
                        scaledHeight = desiredHeight;
                        scaledWidth = (int)(desiredHeight * originalRatio);
                    }
                }
                // portrait
                else
                {
                    // In a portrait box, a source narrower in ratio than the box is limited by
                    // height; every other source is limited by width.
                    if ((originalWidth < originalHeight) && (originalRatio < desiredRatio))
                    {
                        scaledHeight = desiredHeight;
                        scaledWidth = (int)(desiredHeight * originalRatio);
                    }
                    else
                    {
                        scaledWidth = desiredWidth;
                        scaledHeight = (int)(desiredWidth / originalRatio);
                    }
                }
            }
        }

        /// <summary>
        /// Centres a span of scaledSize inside totalSize starting at startPos: total 100, scaled
        /// 60, start 10 gives 30. Odd gaps round down, and a larger scaled size gives a negative
        /// shift.
        /// </summary>
        public static int GetOffset(int totalSize, int scaledSize, int startPos)
        {
            int val;
            if (totalSize != scaledSize)
            {
                val = (totalSize - scaledSize) / 2;
                val = val + startPos;
            }
            else
            {
                val = startPos;
            }

            return val;
        }

        #region Image Input/Output

        /// <summary>
        /// Converts an ImageFormat value into its file extension  string representation
        /// </summary>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        public static string GetImageFormatExtension(ImageFormat imageFormat)
        {
            // Formats not listed fall through to this text, which then becomes the file extension
            // in thumbnail names.
            string val = "unidentified format";

            if (imageFormat.Equals(ImageFormat.Bmp))
                val = "bmp";
            else if (imageFormat.Equals(ImageFormat.Emf))
                val = "emf";
            else if (imageFormat.Equals(ImageFormat.Exif))
                val = "exif";
            else if (imageFormat.Equals(ImageFormat.Gif))
                val = "gif";
            else if (imageFormat.Equals(ImageFormat.Icon))
                val = "ico";
            else if (imageFormat.Equals(ImageFormat.Jpeg))
                val = "jpg";
            else if (imageFormat.Equals(ImageFormat.MemoryBmp))
                val = "MemoryBMP";
            else if (imageFormat.Equals(ImageFormat.Png))
                val = "png";
            else if (imageFormat.Equals(ImageFormat.Tiff))
                val = "tiff";
            else if (imageFormat.Equals(ImageFormat.Wmf))
                val = "wmf";
            return val;
        }


        /// <summary>
        /// Checks extension of given files name and detects its
        /// supported by .NET.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>Status of success</returns>
        public static Boolean IsFileImage(string fileName)
        {
            // Only the extension is checked; file contents are never read.
            string ext = Path.GetExtension(fileName);
            if (ext != String.Empty)
                ext = ext.Remove(0, 1); // get rid of "."
            else
                return false;

            // The comparison ignores case, so "PHOTO.JPG" counts as an image.
            ext = ext.ToLower();
            if (ext == "jpg" || ext == "jpeg")
                return true;
            if (ext == "png" || ext == "bmp")
                return true;
            if (ext == "bmp" || ext == "gif")
                return true;
            if (ext == "exif" || ext == "tiff")
                return true;

            return false;
        }

        #endregion

        #region Thumbnail Tools

        /// <summary>
        /// Constructs a "standard" thumbnail name that is used for saving
        /// and loading to disk.
        /// </summary>
        /// <param name="imageName"></param>
        /// <param name="thumbnailLocation"></param>
        /// <param name="thumbnailSize"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        public static string GetThumbnailName(
            string imageName,
            string thumbnailLocation,
            Size thumbnailSize,
            ImageFormat imageFormat)
        {
            // The name is location, backslash, the name with its folders, "_tn_", height, "_",
            // width and the extension. For example "a/pic.png" at 120x160 saved as Jpeg gives
            // "loc\a\pic_tn_160_120.jpg". Height comes before width.
            StringBuilder tName = new StringBuilder();
            tName.Append(thumbnailLocation);
            tName.Append('\\');

            string fName = imageName;
            // The ".." runs are replaced before the extension is stripped, so "a..b.png" becomes
            // "a_b".
            fName = fName.Replace("..", "_");
            fName = fName.Replace('/', '\\'); //\ to <backslash>

            int dotLoc = fName.LastIndexOf('.');
            // With dotLoc > 0, a leading dot as in ".hidden" is kept as part of the name rather
            // than taken as an extension.
            if (dotLoc > 0)
            {
                // remove filename extension
                fName = fName.Remove(dotLoc);
            }

            tName.Append(fName);
            tName.Append("_tn_");
            tName.Append(thumbnailSize.Height.ToString());
            tName.Append("_");
            tName.Append(thumbnailSize.Width.ToString());
            tName.Append(".");
            tName.Append(GetImageFormatExtension(imageFormat));

            return tName.ToString();
        }

        /// <summary>
        /// Loads thumbnail from disk.
        /// </summary>
        /// <param name="thumbImageName"></param>
        /// <param name="thumbRect"></param>
        /// <returns></returns>
        public static Image LoadThumbFromDisk(string thumbImageName, Rectangle thumbRect)
        {
            if (File.Exists(thumbImageName))
            {
                // The file is read into memory, and that stream stays with the image, as GDI+
                // expects of a stream-loaded image.
                Image thumb = Image.FromStream(new MemoryStream(File.ReadAllBytes(thumbImageName)));

                if (thumb == null)
                    return null;
                // only use the thumb if it fits inside the requested rect
                if (thumb.Width <= thumbRect.Width && thumb.Height <= thumbRect.Height)
                    return thumb;
                thumb.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Saves the given image to an existing thumbnail naming convention.
        /// if theres a previous thumb there - it whacks it and makes way for
        /// the one youre saving.
        /// </summary>
        /// <param name="thumbImageName"></param>
        /// <param name="thumbImage"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        public static Boolean SaveThumbToDisk(string thumbImageName, Image thumbImage, ImageFormat imageFormat = null)
        {
            // Any old file is deleted before the null check, so passing a null image still removes
            // the cached thumb.
            if (File.Exists(thumbImageName))
            {
                File.Delete(thumbImageName);
            }

            if (thumbImage == null)
                return false;

            // The data is JPEG unless another format is given.
            using (FileStream fstream = new FileStream(thumbImageName, FileMode.Create, FileAccess.Write))
            {
                thumbImage.Save(fstream, imageFormat ?? ImageFormat.Jpeg);
            }

            return true;
        }


        /// <summary>
        /// Saves the given image to specified thumbnail naming convention.
        /// 
        /// </summary>
        /// <param name="thumbImageName"></param>
        /// <param name="thumbLocation"></param>
        /// <param name="thumbImage"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        public static Boolean SaveThumbToDisk(
            string thumbImageName,
            string thumbLocation,
            Image thumbImage,
            ImageFormat imageFormat)
        {
            if (thumbImage == null)
                return false;

            if (!Directory.Exists(thumbLocation))
            {
                Directory.CreateDirectory(thumbLocation);
            }

            // The name uses the thumbnail's own size, not the requested box, so it can differ from
            // the name a lookup builds from the box size.
            return SaveThumbToDisk(
                GetThumbnailName(thumbImageName, thumbLocation, thumbImage.Size, imageFormat),
                thumbImage,
                imageFormat);
        }

        /// <summary>
        /// The Callback that is ignored in Thumbnailing. Trust us - it is.
        /// </summary>
        /// <returns></returns>
        public static bool ThumbNailCallBack()
        {
            return false;
        }

        #endregion

        #region Image Generation

        /// <summary>
        /// Generates a thumbnailer image and returns it.
        /// </summary>
        /// <param name="fullImage"></param>
        /// <param name="thumbRect"></param>
        /// <returns></returns>
        public static Image GenerateThumbnail(Image fullImage, Rectangle thumbRect)
        {
            return GenerateThumbnail(fullImage, thumbRect.Size);
        }

        /// <summary>
        /// Generates a thumbnailer image and returns it.
        /// </summary>
        /// <param name="fullImage"></param>
        /// <param name="thumbSize"></param>
        /// <returns></returns>
        public static Image GenerateThumbnail(Image fullImage, Size thumbSize)
        {
            if (fullImage == null)
                return null;

            // determine thumbs size
            int thumbWidth = 0;
            int thumbHeight = 0;

            // calculate thumb size and create empty image
            GetImageRatio(
                thumbSize.Width,
                thumbSize.Height,
                fullImage.Width,
                fullImage.Height,
                ref thumbWidth,
                ref thumbHeight);

            // Very thin sources can scale to zero in one dimension; a Bitmap needs at least 1x1.
            if (thumbHeight < 1)
                thumbHeight = 1;

            if (thumbWidth < 1)
                thumbWidth = 1;

            // 32bpp ARGB keeps the alpha channel, so transparent source pixels stay transparent.
            Bitmap tnImage = new Bitmap(thumbWidth, thumbHeight, PixelFormat.Format32bppArgb);

            // image from scratch
            using (Graphics grDest = Graphics.FromImage(tnImage))
            {
                grDest.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grDest.SmoothingMode = SmoothingMode.HighQuality;
                grDest.PixelOffsetMode = PixelOffsetMode.HighQuality;
                grDest.CompositingQuality = CompositingQuality.HighQuality;
                grDest.DrawImage(fullImage, 0, 0, thumbWidth, thumbHeight);
            }

            return tnImage;
        }

        /// <summary>
        /// Only the first call creates the thumbnail; later calls return it at that first size,
        /// whatever thumbRect they pass.
        /// </summary>
        public static Image GetDefaultThumbnail(Assembly theAssembly, Rectangle thumbRect)
        {
            if (_defaultThumbnailImage == null)
            {
                _defaultThumbnailImage = GenerateThumbnail(GetAssemblyDefaultImage(theAssembly), thumbRect);
            }
            return _defaultThumbnailImage;
        }

        /// <summary>
        /// Generates a transparent maskable color image.
        /// </summary>
        /// <param name="theImage"></param>
        /// <returns></returns>
        public static Image MakeTransparentImage(Image theImage)
        {
            if (theImage == null)
                return null;

            Bitmap transparentImage = new Bitmap(theImage);
            transparentImage.MakeTransparent(Color.Fuchsia);
            return transparentImage;
        }

        #endregion

        #region Formatting and Validation

        /// <summary>
        /// Characters illegal in Windows file names; '*' and control characters are not on the
        /// list.
        /// </summary>
        private static readonly char[] InvalidFileChars =
            new char[] { '\\', '/', ':', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Converts a File Size string
        /// </summary>
        /// <param name="lSize"></param>
        /// <returns></returns>
        public static String FormatFileSizeString(Int64 lSize)
        {
            String szSize;
            System.Globalization.NumberFormatInfo f = new System.Globalization.NumberFormatInfo();
            // Any nonzero size below 1 KB shows as "1 KB", so a small file never shows as 0.
            if (lSize < 1024)
            {
                if (lSize == 0)
                {
                    szSize = "0";
                }
                else
                {
                    szSize = "1";
                }
            }
            else
            {
                // Integer division truncates: 1536 bytes gives "1 KB". The "n" format adds group
                // separators, and removing ".00" leaves "1,234 KB".
                szSize = (lSize / 1024).ToString("n", f);
                szSize = szSize.Replace(".00", "");
            }

            return szSize + " KB";
        }

        /// <summary>
        /// Test one file naming convention char to see
        ///  if it is valid in all file systems.
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsCharValidForFile(char ch)
        {
            foreach (char c in InvalidFileChars)
            {
                if (c == ch)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Generates a safe file name for a folder to prevent vague or bad folder names.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static String GetSafeFolderName(string folderName)
        {
            // Input made only of invalid characters or spaces gives an empty string. A null
            // folderName throws.
            string validStr = String.Empty;

            StringBuilder validSB = new StringBuilder();
            foreach (char c in folderName.ToCharArray())
            {
                if (IsCharValidForFile(c))
                    validSB.Append(c);
            }

            if (validSB.Length > 0)
                validStr = validSB.ToString();

            if (validStr != String.Empty)
                validStr = validStr.Trim();

            return validStr;
        }

        #endregion

        /// <summary>
        /// Returns max - min distinct values in [min, max) in random order. It retries on
        /// duplicates, so the last values need many draws. With max &lt;= min the list is empty.
        /// </summary>
        public static List<int> GenerateRandomIntList(int min, int max)
        {
            List<int> intList = new List<int>();

            // A millisecond seed repeats between calls made within the same millisecond of
            // different seconds.
            Random rand = new Random(DateTime.Now.Millisecond);
            while (intList.Count < max - min)
            {
                int newInt = rand.Next(min, max);
                if (!intList.Contains(newInt))
                {
                    intList.Add(newInt);
                }
            }
            return intList;
        }

        /// <summary>
        /// Generates a color's inverse value 
        /// </summary>
        /// <param name="origColor"></param>
        /// <returns></returns>
        public static Color InvertColor(Color origColor)
        {
            // Each channel becomes 255 minus its value, while alpha is kept: (10,200,0) becomes
            // (245,55,255).
            Byte red = (byte)~(origColor.R);
            Byte green = (byte)~(origColor.G);
            Byte blue = (byte)~(origColor.B);
            return Color.FromArgb(origColor.A, red, green, blue);
        }

        public static string GetPageString(int index, int numItems)
        {
            // The index is zero-based and shown one-based: index 0 of 5 gives "1/5".
            return String.Format("{0}/{1}", index + 1, numItems);
        }
    }
}
