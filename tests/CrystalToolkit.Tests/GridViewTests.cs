/*
 * Drives the image grid control without a real mouse and checks its layout, selection, group
 * collapsing, scrolling, name search and painting. Each test gets a 400 by 300 grid with 100 pixel
 * cells and five red thumbnails held in memory. Clicks go straight to the grid's protected
 * mouse-down handler through reflection. Group tests fill the grid from temporary folders instead,
 * putting a header and the images of each folder into the same model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using Xunit;

namespace CrystalToolkit.Tests
{
    public class GridViewTests : IDisposable
    {
        /// <summary>
        /// 400 pixels take three 100 pixel cells once the grid margin is counted, which gives the
        /// three-across layout the first test asserts.
        /// </summary>
        private readonly CrystalImageGridView _grid = new CrystalImageGridView
        {
            Size = new Size(400, 300),
            CellSize = new Size(100, 100)
        };
        private readonly CrystalMemoryCollector _collector = new CrystalMemoryCollector();
        private readonly List<CrystalImageItem> _items = new List<CrystalImageItem>();

        public GridViewTests()
        {
            // The view is attached before any image is added, so the collector has a grid to lay
            // the items out on.
            _collector.SetupView(_grid);
            for (int i = 0; i < 5; i++)
            {
                Bitmap image = new Bitmap(60, 40);
                using (Graphics gfx = Graphics.FromImage(image))
                {
                    gfx.Clear(Color.Red);
                }
                // The same bitmap is passed twice. The file name differs per item, image0.png to
                // image4.png, which the name search test relies on.
                _items.Add(_collector.AddImage(image, image, "image" + i + ".png"));
            }
            // After collection every item has a CellRect, which the layout and click tests read
            // straight away.
            _collector.CollectImages();
        }

        public void Dispose()
        {
            _grid.Dispose();
        }

        private static void Click(CrystalImageGridView grid, Rectangle rect)
        {
            // For a cell at (10, 10, 100, 100) the press lands at (60, 60), well inside the cell
            // and away from its edges.
            Point centre = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            typeof(CrystalImageGridView).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, centre.X, centre.Y, 0) });
        }

        [Fact]
        public void LayoutWrapsAfterTheCellsThatFitAcross()
        {
            // Five items three across: items 0 to 2 share the first row, and item 3 starts the
            // second row at the left margin, one cell height (100) lower.
            Assert.Equal(3, _grid.DisplayCellsHoriz);
            Assert.Equal(_items[0].CellRect.Y, _items[2].CellRect.Y);
            Assert.Equal(_grid.GridMargin, _items[3].CellRect.X);
            Assert.Equal(_items[0].CellRect.Y + 100, _items[3].CellRect.Y);

            // At 250 pixels only two cells fit, so item 2 drops to the second row and item 4 to
            // the third, 200 below the first.
            _grid.Width = 250;
            Assert.Equal(2, _grid.DisplayCellsHoriz);
            Assert.Equal(_items[0].CellRect.Y + 100, _items[2].CellRect.Y);
            Assert.Equal(_items[0].CellRect.Y + 200, _items[4].CellRect.Y);
        }

        [Fact]
        public void ClickSelectsTheItemAndRaisesBothEvents()
        {
            CrystalImageSelectEventArgs selected = null;
            CrystalSelectionChangedEventArgs changed = null;
            _grid.ImageSelected += (sender, e) => selected = (CrystalImageSelectEventArgs)e;
            _grid.SelectionChanged += (sender, e) => changed = (CrystalSelectionChangedEventArgs)e;

            // Both handlers cast the event args to the specific types, so the events must carry
            // those types or the cast throws.
            Click(_grid, _items[4].CellRect);

            Assert.True(_items[4].Selected);
            Assert.Same(_items[4], selected.selectedImage);
            Assert.Equal(1, changed.NumItemsSelected);
        }

        /// <summary>
        /// The grid shows a group of three images for each of the folders.
        /// </summary>
        private CrystalFileCollector CollectFolders(int folders)
        {
            // The base folder is empty. The first CollectImages reads the image folder set on the
            // next line, and the pattern keeps notes.txt out.
            CrystalFileCollector files = new CrystalFileCollector(TestFiles.NewFolder(), "*.jpg,*.png,*.bmp");
            files.ImageLocation = TestFiles.ImageFolder();
            files.SetupView(_grid);
            files.CollectImages();
            // Each further folder gets its own group item, so two folders make two groups and
            // three folders make three.
            for (int i = 1; i < folders; i++)
            {
                CrystalGroupItem group = files.CreateGroupItem();
                group.ImageLocation = TestFiles.ImageFolder();
                files.CollectImages(group);
            }
            files.StopCollection();
            return files;
        }

        [Fact]
        public void ClickOnHeaderToggleCollapsesItsGroup()
        {
            CrystalFileCollector files = CollectFolders(2);
            CrystalGroupItem first = (CrystalGroupItem)files.GridModel[0];
            // Index 4 is the second header because the first group takes four entries: its header
            // and its three images.
            CrystalGroupItem second = (CrystalGroupItem)files.GridModel[4];
            int secondTop = second.CellRect.Y;

            // Clicking the header's toggle, not its whole cell, is what collapses the group.
            Click(_grid, first.ToggleRect);

            Assert.True(first.Collapsed);
            Assert.Equal(first.CellRect.Bottom, second.CellRect.Y);
            Assert.True(second.CellRect.Y < secondTop);
            // Asking for the visible images from the top shows that the first group's images are
            // dropped from the layout, not just moved.
            List<CrystalImageItem> shown = files.GridModel.GetImages(Point.Empty, 100);
            Assert.DoesNotContain(first.CrystalImageList[0], shown);
            Assert.Equal(second.CellRect.Bottom, second.CrystalImageList[0].CellRect.Y);
        }

        [Fact]
        public void ClickBelowTheFirstScreenfulUnderHeadersSelectsThatItem()
        {
            CrystalFileCollector files = CollectFolders(3);
            CrystalImageItem last = files.GridModel[files.GridModel.Count - 1];
            // Three groups give twelve entries, more than one screen holds, so the last item
            // starts outside the first screenful.
            Assert.True(files.GridModel.Count > _grid.DisplayCellsHoriz * _grid.DisplayCellsVert);

            _grid.AutoScrollPosition = last.CellRect.Location;
            Rectangle cell = last.CellRect;
            // The AutoScrollPosition getter returns negative offsets once scrolled, so this offset
            // turns the cell's content position into the client point that the click needs.
            cell.Offset(_grid.AutoScrollPosition);
            Click(_grid, cell);

            Assert.True(last.Selected);
        }

        [Fact]
        public void PartialFindImageFindsTheNameThatHoldsTheText()
        {
            // The search looks for names that hold the text, ignoring case, so "IMAGE3" finds
            // image3.png. A longer string that merely holds a name finds nothing.
            Assert.Same(_items[3], _collector.GridModel.FindImage("IMAGE3", true, true));
            Assert.Null(_collector.GridModel.FindImage("old_image3.png.bak", true, true));
        }

        [Fact]
        public void DrawnGridShowsTheThumbnailInItsCell()
        {
            Bitmap bitmap = new Bitmap(_grid.Width, _grid.Height);
            _grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));

            Rectangle imageRect = _items[1].ImageRect;
            Color centre = bitmap.GetPixel(imageRect.X + imageRect.Width / 2, imageRect.Y + imageRect.Height / 2);
            Assert.Equal(Color.Red.ToArgb(), centre.ToArgb());
            // Two pixels in from the corner of ImageRect is not red, so the thumbnail does not
            // fill ImageRect right to its corner.
            Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(imageRect.X + 2, imageRect.Y + 2).ToArgb());
        }
    }
}
