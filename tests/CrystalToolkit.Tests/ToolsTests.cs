/*
 * Unit checks for the static helpers in CrystalTools: fitting sizes, centring offsets, thumbnail
 * names, thumbnail save and load, file size text, image extensions, colour inversion, page text
 * and random lists. It also checks that the memory collector sorts by display name and that the
 * option classes survive an XmlSerializer round trip under their element names. Each case is a
 * direct call with fixed inputs, apart from the thumbnail test, which writes to a temporary
 * folder.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Alletor.Crystal.Controls;
using Alletor.Crystal.Tools;
using Xunit;

namespace CrystalToolkit.Tests
{
    public class ToolsTests
    {
        private static Size Ratio(int desiredWidth, int desiredHeight, int originalWidth, int originalHeight)
        {
            // GetImageRatio returns its size through the two ref values, which this helper packs
            // into a Size.
            int width = 0;
            int height = 0;
            CrystalTools.GetImageRatio(desiredWidth, desiredHeight, originalWidth, originalHeight, ref width, ref height);
            return new Size(width, height);
        }

        [Fact]
        public void GetImageRatioFitsEachCaseInsideTheBounds()
        {
            Assert.Equal(new Size(50, 40), Ratio(100, 100, 50, 40));      // already fits
            Assert.Equal(new Size(40, 50), Ratio(100, 50, 80, 100));      // only too high
            Assert.Equal(new Size(50, 40), Ratio(50, 100, 100, 80));      // only too wide
            // The width limits first here: 100 / 400 scales 200 down to 50.
            Assert.Equal(new Size(100, 50), Ratio(100, 80, 400, 200));    // landscape box, wider image
            // Here the height is the tighter limit: 80 / 300 brings both sides to 80.
            Assert.Equal(new Size(80, 80), Ratio(100, 80, 300, 300));     // landscape box, narrower image
            Assert.Equal(new Size(25, 100), Ratio(80, 100, 100, 400));    // portrait box, narrower image
            Assert.Equal(new Size(80, 40), Ratio(80, 100, 400, 200));     // portrait box, wider image
        }

        [Fact]
        public void GetOffsetCentresAndShiftsBack()
        {
            // The result is half the difference plus the shift: (100 - 60) / 2 + 10 = 30. In the
            // last case (50 - 60) / 2 = -5 shows that a larger item gives a negative offset.
            Assert.Equal(30, CrystalTools.GetOffset(100, 60, 10));
            Assert.Equal(5, CrystalTools.GetOffset(100, 100, 5));
            Assert.Equal(-5, CrystalTools.GetOffset(50, 60, 0));
        }

        [Fact]
        public void GetThumbnailNamePutsHeightBeforeWidthAndKeepsFolders()
        {
            // Size(120, 160) has width 120 and height 160, so the name reads _tn_160_120. The
            // thumbnail's extension follows the format, not the source file.
            Assert.Equal("loc\\pic_tn_160_120.jpg", CrystalTools.GetThumbnailName("pic.png", "loc", new Size(120, 160), ImageFormat.Jpeg));
            // The doubled dot in "a..b" becomes a single underscore.
            Assert.Equal("loc\\a_b_tn_10_10.png", CrystalTools.GetThumbnailName("a..b.png", "loc", new Size(10, 10), ImageFormat.Png));
            Assert.Equal("loc\\.hidden_tn_10_10.bmp", CrystalTools.GetThumbnailName(".hidden", "loc", new Size(10, 10), ImageFormat.Bmp));
            // The forward slash in the source name turns into a subfolder under the location.
            Assert.Equal("loc\\x\\01_tn_10_10.png", CrystalTools.GetThumbnailName("x/01.png", "loc", new Size(10, 10), ImageFormat.Png));
        }

        [Fact]
        public void SavedThumbIsLoadedFromTheSameName()
        {
            string folder = TestFiles.NewFolder();
            Assert.True(CrystalTools.SaveThumbToDisk("photo.png", folder, new Bitmap(80, 50), ImageFormat.Png));
            // The name is built from the same file, folder, size and format as the save, so the
            // load finds the file just written.
            string name = CrystalTools.GetThumbnailName("photo.png", folder, new Size(80, 50), ImageFormat.Png);
            Assert.NotNull(CrystalTools.LoadThumbFromDisk(name, new Rectangle(0, 0, 100, 100)));
        }

        [Fact]
        public void FormatFileSizeStringRoundsToKilobytes()
        {
            Assert.Equal("0 KB", CrystalTools.FormatFileSizeString(0));
            Assert.Equal("1 KB", CrystalTools.FormatFileSizeString(500));
            // 500 bytes shows as 1 KB, yet 1536 bytes also shows as 1 KB.
            Assert.Equal("1 KB", CrystalTools.FormatFileSizeString(1536));
            Assert.Equal("1,234 KB", CrystalTools.FormatFileSizeString(1234 * 1024));
        }

        [Fact]
        public void IsFileImageChecksTheExtensionOnly()
        {
            Assert.True(CrystalTools.IsFileImage("PHOTO.JPG"));
            // Matching ignores case and includes four-letter extensions such as tiff. A name with
            // no extension is not an image.
            Assert.True(CrystalTools.IsFileImage("scan.tiff"));
            Assert.False(CrystalTools.IsFileImage("notes.txt"));
            Assert.False(CrystalTools.IsFileImage("noextension"));
        }

        [Fact]
        public void InvertColorKeepsAlphaAndPageStringCountsFromOne()
        {
            // Each colour channel becomes 255 minus itself (10 to 245, 200 to 55, 0 to 255), and
            // alpha 128 is kept.
            Assert.Equal(Color.FromArgb(128, 245, 55, 255), CrystalTools.InvertColor(Color.FromArgb(128, 10, 200, 0)));
            // The page index is zero-based, so page 0 of 5 reads "1/5".
            Assert.Equal("1/5", CrystalTools.GetPageString(0, 5));
        }

        [Fact]
        public void GenerateRandomIntListGivesEachValueOnce()
        {
            // The list holds each value from the lower bound up to, but not including, the upper
            // bound, in some order. Equal bounds give an empty list.
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, CrystalTools.GenerateRandomIntList(3, 8).OrderBy(i => i));
            Assert.Empty(CrystalTools.GenerateRandomIntList(5, 5));
        }

        [Fact]
        public void SortCrystalListSortsByDisplayNameIgnoringCase()
        {
            CrystalMemoryCollector collector = new CrystalMemoryCollector();
            foreach (string name in new[] { "cherry.png", "apple.png", "Banana.png" })
            {
                CrystalImageItem item = new CrystalImageItem();
                // SplitImagePath sets the display name without the folder and extension, which is
                // what the sort compares.
                item.SplitImagePath(Path.Combine("pics", name));
                collector.AddImageItem(item);
            }

            collector.SortCrystalList(CrystalSortType.DisplayName, true, false);
            // Ignoring case puts "Banana" between "apple" and "cherry" instead of first.
            Assert.Equal(new[] { "apple", "Banana", "cherry" }, collector.GridModel.Select(i => i.DisplayName));

            collector.SortCrystalList(CrystalSortType.DisplayName, false, false);
            Assert.Equal(new[] { "cherry", "Banana", "apple" }, collector.GridModel.Select(i => i.DisplayName));
        }

        private static T RoundTrip<T>(T options, out string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, options);
            xml = writer.ToString();
            // The XML text is handed back too, so callers can check element names as well as
            // values.
            return (T)serializer.Deserialize(new StringReader(xml));
        }

        [Fact]
        public void OptionsRoundTripThroughXmlUnderTheirElementNames()
        {
            string xml;
            CDisplayOptions display = RoundTrip(new CDisplayOptions { FitWidth = false }, out xml);
            Assert.False(display.FitWidth);
            // The root element names start with a lower-case letter, unlike the class names.
            Assert.Contains("<cdisplayOptions", xml);
            Assert.Contains("<FitWidth>false</FitWidth>", xml);

            CrystalSlideShowOptions slides = RoundTrip(new CrystalSlideShowOptions
            {
                ImageIntervalTime = 1.5f,
                IntervalImageHold = 500,
                RepeatMode = true,
                ShuffleMode = true
            }, out xml);
            Assert.Equal(1.5f, slides.ImageIntervalTime);
            Assert.Equal(500, slides.IntervalImageHold);
            Assert.True(slides.RepeatMode && slides.ShuffleMode);
            // SlideEffect was not set, so Cycle is what a new options object starts with, and it
            // survives the round trip.
            Assert.Equal(SlideShowEffect.Cycle, slides.SlideEffect);
            foreach (string element in new[] { "<crystalSlideShowOptions", "<ImageIntervalTime>", "<IntervalImageHold>", "<SlideEffect>", "<RepeatMode>", "<ShuffleMode>" })
            {
                Assert.Contains(element, xml);
            }
        }
    }
}
