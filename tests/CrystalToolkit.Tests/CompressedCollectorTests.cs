/*
 * Tests of the archive collectors that CrystalCollectorFactory creates from a file name, or from a
 * collector type plus a source path. Names drops group headers; AssertImagesLoad loads the last
 * three items by ref and checks their full-image widths, so it works whether or not the model
 * starts with a header. The cases are: a .cbz read in memory with thumbnails, a .zip unpacked to a
 * folder, a .cbr as a flat list, archives with a damaged page, and missing archives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Alletor.Crystal.Controls;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CrystalToolkit.Tests
{
    public class CompressedCollectorTests
    {
        private readonly CrystalImageGridView _grid = new CrystalImageGridView { Size = new Size(400, 300) };

        private static string[] Names(CrystalCollector collector)
        {
            return collector.GridModel.Where(item => !(item is CrystalGroupItem)).Select(item => item.ImageName).ToArray();
        }

        private static void AssertImagesLoad(CrystalCollector collector)
        {
            // Taking the last three items skips a header when there is one; each item is copied
            // into a local so it can be passed by ref.
            foreach (CrystalImageItem image in collector.GridModel.Skip(collector.GridModel.Count - 3).ToList())
            {
                CrystalImageItem item = image;
                Assert.True(collector.LoadImage(ref item));
            }
            // The widths expected of a.jpg, b.png and c.bmp, in name order.
            Assert.Equal(new[] { 30, 40, 20 }, collector.GridModel.Skip(collector.GridModel.Count - 3).Select(item => item.FullImage.Width));
        }

        [Fact]
        public void FactoryOpensComicZipInMemoryWithThumbnails()
        {
            CrystalCollector collector = CrystalCollectorFactory.DefaultFactory.CreateCollector(TestFiles.MakeZip("comic.cbz"));
            Assert.IsType<CrystalMemoryZipCollector>(collector);
            // A fresh cache root, so the file count later counts only this test's thumbnails.
            collector.Thumbnailer.ThumbLocationRoot = TestFiles.NewFolder();
            List<int> updated = new List<int>();
            bool complete = false;
            collector.ImageUpdated += (sender, e) => updated.Add(((CrystalImageUpdateEventArgs)e).imageIndex);
            collector.ThumbnailComplete += (sender, e) => complete = true;
            collector.SetupView(_grid);

            Assert.True(collector.CollectImages());
            Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp" }, Names(collector));
            // The names are checked before the wait, since CollectImages fills the model and
            // thumbnails follow.
            Assert.True(TestFiles.WaitFor(() => complete));
            // each update names its item's index in the model, which has no header here
            Assert.Equal(new[] { 0, 1, 2 }, updated);
            // One cached thumbnail for each page.
            Assert.Equal(3, Directory.GetFiles(collector.Thumbnailer.ThumbLocationRoot, "*", SearchOption.AllDirectories).Length);
            AssertImagesLoad(collector);
        }

        [Fact]
        public void ZipCollectorUnpacksTheArchiveAndCollectsItsFolder()
        {
            CrystalCollector collector = CrystalCollectorFactory.DefaultFactory.CreateCollector(CrystalCollectorType.CrystalZipCollector);
            string zipPath = TestFiles.MakeZip("comic.zip");
            // A collector made by type gets its archive through InitCollectorSource.
            CrystalCollectorFactory.DefaultFactory.InitCollectorSource(zipPath, collector);
            collector.SetupView(_grid);

            Assert.True(collector.CollectImages());
            // The collection is stopped instead of awaited, as only names and loading are checked.
            collector.StopCollection();
            // The unpacked folder is collected as a file folder, so a header comes first.
            Assert.IsType<CrystalGroupItem>(collector.GridModel[0]);
            Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp" }, Names(collector));
            AssertImagesLoad(collector);

            string onlyE = TestFiles.NewFolder();
            File.WriteAllBytes(Path.Combine(onlyE, "e.png"), TestFiles.ImageBytes(Color.Yellow, 10, 10, ImageFormat.Png));
            // The archive is rebuilt at the same path with only e.png; CollectImages deletes the
            // old unpack folder before extracting, so the earlier pages do not come back.
            new FastZip().CreateZip(zipPath, onlyE, false, null);
            Assert.True(collector.CollectImages());
            collector.StopCollection();
            Assert.Equal(new[] { "e.png" }, Names(collector));
        }

        [Fact]
        public void FactoryOpensComicRarAsAFlatList()
        {
            CrystalCollector collector = CrystalCollectorFactory.DefaultFactory.CreateCollector(TestFiles.MakeRar("comic.cbr"));
            Assert.IsType<CrystalRarCollector>(collector);
            collector.SetupView(_grid);

            Assert.True(collector.CollectImages());
            collector.StopCollection();
            Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp" }, Names(collector));
            // The count equals the three names, so the rar list has no header.
            Assert.Equal(3, collector.GridModel.Count);
            AssertImagesLoad(collector);
        }

        [Fact]
        public void DamagedPageIsMarkedCorruptedWhileTheOthersGetThumbnails()
        {
            // Each archive is built with a damaged page, which the test expects as d.png after the
            // three good ones.
            foreach (string archive in new[] { TestFiles.MakeZip("damaged.cbz", 0, true), TestFiles.MakeRar("damaged.cbr", true) })
            {
                CrystalCollector collector = CrystalCollectorFactory.DefaultFactory.CreateCollector(archive);
                collector.Thumbnailer.ThumbLocationRoot = TestFiles.NewFolder();
                bool complete = false;
                collector.ThumbnailComplete += (sender, e) => complete = true;
                collector.SetupView(_grid);

                Assert.True(collector.CollectImages());
                Assert.True(TestFiles.WaitFor(() => complete));
                // Index 3 is the fourth page, since there is no header.
                CrystalImageItem damaged = collector.GridModel[3];
                Assert.Equal("d.png", damaged.ImageName);
                Assert.True(damaged.ImageCorrupted);
                // A page that fails to decode makes LoadImage return false.
                Assert.False(collector.LoadImage(ref damaged));
                // The damaged page does not keep the pages before it from getting thumbnails.
                Assert.All(collector.GridModel.Take(3), item => Assert.NotNull(item.ThumbnailImage));
            }
        }

        [Fact]
        public void MissingArchivesCollectNothing()
        {
            // A path in a fresh folder that is never created.
            string missing = Path.Combine(TestFiles.NewFolder(), "missing");
            foreach (string extension in new[] { ".cbz", ".cbr" })
            {
                CrystalCollector collector = CrystalCollectorFactory.DefaultFactory.CreateCollector(missing + extension);
                collector.SetupView(_grid);
                // The archive file does not exist, so each collector returns false.
                Assert.False(collector.CollectImages());
            }
            CrystalCollector zip = CrystalCollectorFactory.DefaultFactory.CreateCollector(CrystalCollectorType.CrystalZipCollector);
            ((ICrystalCompressedCollector)zip).InitCompressedFile(missing + ".zip");
            zip.SetupView(_grid);
            // CrystalZipCollector returns false before it touches the temp folder.
            Assert.False(zip.CollectImages());
        }
    }
}
