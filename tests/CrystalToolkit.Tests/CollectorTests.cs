/*
 * xUnit tests of the file, memory and design collectors against a 400 by 300 grid view. xUnit
 * makes a new instance for each test, so each one gets a fresh CrystalFileCollector over the test
 * image folder, an update counter and a completion flag. CollectAndWait runs a collection and
 * blocks until ThumbnailComplete has set the flag; Names reads the image names back in model order
 * without header items. The tests cover sort order, tool tips, the thumbnail cache, images added
 * during and after thumbnailing, filters, file operations, and the memory and design collectors.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Alletor.Crystal.Controls;
using Xunit;

namespace CrystalToolkit.Tests
{
    public class CollectorTests : IDisposable
    {
        private readonly CrystalImageGridView _grid = new CrystalImageGridView { Size = new Size(400, 300) };
        private readonly string _folder = TestFiles.ImageFolder();
        private readonly CrystalFileCollector _collector;
        /// <summary>
        /// Counted with Interlocked because ImageUpdated can be raised from the thumbnail thread.
        /// </summary>
        private int _updates = 0;
        /// <summary>
        /// Set by ThumbnailComplete and polled through TestFiles.WaitFor.
        /// </summary>
        private bool _complete = false;

        public CollectorTests()
        {
            _collector = new CrystalFileCollector(TestFiles.NewFolder(), "*.bmp,*.jpg,*.jpeg,*.gif,*.png");
            _collector.ImageLocation = _folder;
            _collector.SetupView(_grid);
            _collector.ImageUpdated += (sender, e) => Interlocked.Increment(ref _updates);
            _collector.ThumbnailComplete += (sender, e) => _complete = true;
        }

        public void Dispose()
        {
            _collector.Dispose();
            _grid.Dispose();
        }

        private void CollectAndWait()
        {
            // Reset first, so that a completion from an earlier collection is not taken for this
            // one.
            _complete = false;
            Assert.True(_collector.CollectImages());
            Assert.True(TestFiles.WaitFor(() => _complete));
        }

        private string[] Names()
        {
            // Group header items are left out, so the array holds only image names in model order.
            return _collector.GridModel.Where(item => !(item is CrystalGroupItem)).Select(item => item.ImageName).ToArray();
        }

        [Fact]
        public void FileCollectorCollectsSortedImagesAndStoresTheirThumbnails()
        {
            CollectAndWait();

            // The file collector puts a group header at index 0, so images start at index 1 and
            // b.png, second by name, sits at index 2.
            Assert.IsType<CrystalGroupItem>(_collector.GridModel[0]);
            Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp" }, Names());
            CrystalImageItem png = _collector.GridModel[2];
            Assert.Contains("Type: PNG Image", png.ToolTipText);
            Assert.Contains("Size: 1 KB", png.ToolTipText);
            // One update for each of the three images.
            Assert.Equal(3, _updates);

            // The paths are built from the model's unscaled size, so the files are found only if
            // the thumbnails were stored under that size.
            Size thumbSize = _collector.GridModel.GetUnscaledImageSize();
            foreach (CrystalImageItem image in _collector.GridModel.Skip(1).ToList())
            {
                // A foreach variable cannot be passed by ref, so each item is copied into a local
                // first.
                CrystalImageItem item = image;
                string thumbPath = _collector.Thumbnailer.GetThumbFullPath(item.ImageName, item.ThumbLocation, thumbSize, item.ImageFormat);
                Assert.True(File.Exists(thumbPath), thumbPath);
                Assert.True(_collector.LoadThumbnailImage(ref item));
                // A loaded thumbnail is never wider than the cell size it was made for.
                Assert.True(item.ThumbnailImage.Width <= thumbSize.Width);
            }

            string newFile = Path.Combine(_folder, "d.gif");
            File.WriteAllBytes(newFile, TestFiles.ImageBytes(Color.Yellow, 10, 10, ImageFormat.Gif));
            // d.gif sorts after c.bmp, so it lands at index 4: the header plus four images.
            Assert.True(_collector.AddNewModelImage(newFile));
            Assert.Equal("d.gif", _collector.GridModel[4].ImageName);
        }

        [Fact]
        public void ImageAddedWhileThumbnailsAreMadeJoinsTheModel()
        {
            // The file sits in a separate folder, so it reaches the model only through
            // AddNewModelImage and never through the folder scan.
            string newFile = Path.Combine(TestFiles.NewFolder(), "d.png");
            File.WriteAllBytes(newFile, TestFiles.ImageBytes(Color.Yellow, 10, 10, ImageFormat.Png));
            // the first update comes from the thumbnail thread, which goes on with the others
            _collector.ImageUpdated += (sender, e) =>
            {
                // Handlers run in the order they were added, so the counting handler has already
                // run and _updates is 1 on the first update only; the image is therefore added
                // exactly once.
                if (_updates == 1)
                {
                    Assert.True(_collector.AddNewModelImage(newFile));
                }
            };

            CollectAndWait();
            // The image added mid-run is kept and sorted in with the others.
            Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp", "d.png" }, Names());
        }

        [Fact]
        public void WithoutPersistedThumbnailsTheItemsGetTheirThumbnails()
        {
            _collector.PersistThumbnails = false;
            CollectAndWait();
            string newFile = Path.Combine(_folder, "d.png");
            File.WriteAllBytes(newFile, TestFiles.ImageBytes(Color.Yellow, 10, 10, ImageFormat.Png));
            Assert.True(_collector.AddNewModelImage(newFile));

            // Every item has a thumbnail in memory, including the one added after collection.
            Assert.All(_collector.GridModel.Skip(1), item => Assert.NotNull(item.ThumbnailImage));
            // With persistence off, nothing is written under the cache root.
            Assert.Empty(Directory.GetFiles(_collector.Thumbnailer.ThumbLocationRoot, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void StoredThumbnailIsNeverSeenHalfWritten()
        {
            string folder = TestFiles.NewFolder();
            // A large image makes each write slow, which widens the window in which a half-written
            // file could be read.
            Bitmap thumb = new Bitmap(1000, 1000);
            Thread store = new Thread(() =>
            {
                for (int i = 0; i < 40; i++)
                {
                    // Png is passed, yet Store always saves JPEG; DateTime.MinValue makes the age
                    // check in Exists pass for any file that is present.
                    _collector.Thumbnailer.Store(Path.Combine(folder, i + ".jpg"), thumb, DateTime.MinValue, ImageFormat.Png);
                }
            });
            store.Start();
            // The reader keeps loading while the writer runs; each load must be either null (not
            // stored yet) or the full 1000-pixel image, and a partial file would throw or decode
            // wrongly.
            while (store.IsAlive)
            {
                for (int i = 0; i < 40; i++)
                {
                    Image loaded = _collector.Thumbnailer.Load(Path.Combine(folder, i + ".jpg"), DateTime.MinValue);
                    Assert.True(loaded == null || loaded.Width == 1000);
                }
            }
        }

        [Fact]
        public void ImageFilterKeepsOnlyMatchingImages()
        {
            // No collection has run, so the test expects the filter to build the model from the
            // folder by itself.
            _collector.ApplyImageFilter(CrystalFilterType.Png, _grid);
            Assert.Equal(new[] { "b.png" }, Names());

            _collector.ApplyImageFilter(CrystalFilterType.None, _grid);
            // CrystalFilterType.None brings back all three images.
            Assert.Equal(3, Names().Length);
        }

        [Fact]
        public void FileOperationsChangeTheFilesAndTheModel()
        {
            CollectAndWait();
            string copies = TestFiles.NewFolder();
            string moved = TestFiles.NewFolder();

            // Index 1 is a.jpg, the first image after the header.
            _collector.GridModel[1].Selected = true;
            Assert.True(_collector.CopySelectedImages(copies, IntPtr.Zero));
            Assert.True(File.Exists(Path.Combine(copies, "a.jpg")));
            // A copy leaves the model unchanged.
            Assert.Equal(3, Names().Length);

            Assert.True(_collector.MoveSelectedImages(moved, IntPtr.Zero));
            Assert.True(File.Exists(Path.Combine(moved, "a.jpg")));
            Assert.False(File.Exists(Path.Combine(_folder, "a.jpg")));
            // A move drops the moved item from the model.
            Assert.Equal(new[] { "b.png", "c.bmp" }, Names());

            // The selection is cleared so that only the item now at index 1, b.png, is selected.
            _collector.GridModel.ClearSelectedImageList();
            _collector.GridModel[1].Selected = true;
            Assert.True(_collector.RemoveSelectedImages(IntPtr.Zero));
            Assert.False(File.Exists(Path.Combine(_folder, "b.png")));
            Assert.Equal(new[] { "c.bmp" }, Names());

            // Renames c.bmp; the display name is the new file name without its extension.
            Assert.True(_collector.RenameImage(1, "z.bmp", true, IntPtr.Zero));
            Assert.True(File.Exists(Path.Combine(_folder, "z.bmp")));
            Assert.Equal("z", _collector.GridModel[1].DisplayName);
            // a rename that leaves the file alone leaves the item alone too
            Assert.False(_collector.RenameImage(1, "y.bmp", false, IntPtr.Zero));
            Assert.Equal("z.bmp", _collector.GridModel[1].ImageName);
            // The item still points at a file that exists.
            Assert.True(File.Exists(_collector.GridModel[1].ImageFullPath));

            File.Delete(Path.Combine(_folder, "z.bmp"));
            // The file was deleted behind the collector, so a rename that touches the file fails.
            Assert.False(_collector.RenameImage(1, "y.bmp", true, IntPtr.Zero));
        }

        [Fact]
        public void MemoryCollectorMakesThumbnailsAndKeepsItsViewAfterPurge()
        {
            CrystalMemoryCollector memory = new CrystalMemoryCollector();
            memory.SetupView(_grid);
            Bitmap full = new Bitmap(300, 200);
            // The 1 by 1 bitmap is given as the thumbnail, so a wider thumbnail later proves one
            // was generated.
            CrystalImageItem item = memory.AddImage(full, new Bitmap(1, 1), "one.png");
            Assert.True(memory.CollectImages());
            Assert.NotEqual(Rectangle.Empty, item.CellRect);

            // After clearing, LoadThumbnailImage must rebuild the thumbnail from the full image:
            // wider than 1 but no wider than the image rectangle.
            memory.ClearThumbnailImages();
            Assert.True(memory.LoadThumbnailImage(ref item));
            Assert.True(item.ThumbnailImage.Width <= item.ImageRect.Width && item.ThumbnailImage.Width > 1);

            memory.PurgeImages();
            CrystalImageItem again = memory.AddImage(full, new Bitmap(1, 1), "two.png");
            // PurgeImages empties the model but keeps the grid view, so the collector can collect
            // again without a new SetupView.
            Assert.Same(_grid, memory.GridView);
            Assert.True(memory.CollectImages());
            // Only the image added after the purge remains.
            Assert.Equal(1, memory.GridModel.Count);
            Assert.NotEqual(Rectangle.Empty, again.CellRect);
        }

        [Fact]
        public void DesignCollectorMakesThirtySampleItems()
        {
            CrystalDesignCollector design = new CrystalDesignCollector();
            // Without a view the design collector has nothing to fill and returns false.
            Assert.False(design.CollectImages());
            design.SetupView(_grid);
            Assert.True(design.CollectImages());
            Assert.Equal(30, design.GridModel.Count);
            // Half of the 30 sample items come back selected, and each one has a thumbnail.
            Assert.Equal(15, design.GridModel.GetSelectedImageList().Count);
            Assert.All(design.GridModel, item => Assert.NotNull(item.ThumbnailImage));
        }
    }
}
