/*
 * Exercises the show controller that ties a picture show, a thumbnail grid and their form to an
 * image source: a folder or a comic archive. Tests load temporary sources through InitCollector,
 * then step through pages with the controller's key handling or the show's command-key handler.
 * They check the shown item, the size mode and the page caption. Work done off the UI thread, such
 * as thumbnails, unpacking and slide timing, is awaited with TestFiles.WaitFor, which pumps
 * messages so that invoked callbacks run.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using Alletor.Crystal.Controls.Dialogs;
using Xunit;

namespace CrystalToolkit.Tests
{
    public class PictureShowControllerTests : IDisposable
    {
        private readonly Form _form = new Form { Width = 600, Height = 500 };
        private readonly CrystalComicShow _show = new CrystalComicShow { Dock = DockStyle.Fill };
        private readonly CrystalImageGridView _grid = new CrystalImageGridView { Dock = DockStyle.Left, Width = 200 };
        private readonly CrystalComicShowController _controller;

        public PictureShowControllerTests()
        {
            // The fill control is added before the left-docked grid, so the grid keeps its 200
            // pixels and the show fills the rest.
            _form.Controls.Add(_show);
            _form.Controls.Add(_grid);
            _controller = new CrystalComicShowController { PictureShow = _show, GridView = _grid, ImageForm = _form };
            _form.Show();
        }

        public void Dispose()
        {
            // The thumbnailer is stopped first, while the controls it feeds still exist.
            _controller.StopThumbnailer();
            _form.Dispose();
        }

        private string ShownTitle()
        {
            return _controller.CurrentImage == null ? null : _controller.CurrentImage.DisplayName;
        }

        [Fact]
        public void FolderShowsFirstImageAndArrowKeysWalkToTheEnds()
        {
            Assert.True(_controller.InitCollector(TestFiles.ImageFolder()));
            // The files were written as b, a and c, yet "a" comes first, so the show goes by
            // display name. The 30 pixel width is that of a.jpg.
            Assert.Equal("a", ShownTitle());
            Assert.Equal(30, _show.Image.Width);

            _controller.ProcessKey(Keys.Right);
            Assert.Equal("b", ShownTitle());
            _controller.ProcessKey(Keys.Right);
            // Three presses from "a" can move only two steps, so the walk stops at the last image
            // instead of wrapping.
            _controller.ProcessKey(Keys.Right);
            Assert.Equal("c", ShownTitle());
            Assert.NotNull(_show.Image);

            _controller.ProcessKey(Keys.Left);
            _controller.ProcessKey(Keys.Left);
            _controller.ProcessKey(Keys.Left);
            Assert.Equal("a", ShownTitle());
        }

        [Fact]
        public void UnselectedItemOrEmptySourceClearsTheShow()
        {
            _controller.InitCollector(TestFiles.ImageFolder());
            CrystalImageItem item = _controller.Collector.GridModel[2];
            item.Selected = false;

            // DisplayImage refuses an item that is not selected, and the show is emptied rather
            // than left on the old picture.
            Assert.False(_controller.DisplayImage(item));
            Assert.Null(_show.Image);

            _controller.InitCollector(TestFiles.ImageFolder());
            // Loading an empty folder still counts as success but leaves nothing shown, even after
            // a folder that had images.
            Assert.True(_controller.InitCollector(TestFiles.NewFolder()));
            Assert.Null(_controller.CurrentImage);
            Assert.Null(_show.Image);
        }

        [Fact]
        public void FullScreenFitsAFolderAndShowsAComicInCDisplayWithPageCaption()
        {
            _controller.InitCollector(TestFiles.ImageFolder());
            _controller.FullScreenMode();
            Assert.Equal(SizeMode.RatioStretch, _show.ImageSizeMode);

            _controller.InitCollector(TestFiles.MakeZip("comic.cbz"));
            // CDisplay mode is checked only after the archive's thumbnail thread has finished.
            Assert.True(TestFiles.WaitFor(() => !_controller.Collector.ThumbnailThreadRunning));
            _controller.FullScreenMode();
            Assert.Equal(SizeMode.CDisplay, _show.ImageSizeMode);
            _controller.InitInitialImage(0, true);
            // The archive holds five entries, but notes.txt and .hidden.jpg are not pages, so the
            // caption counts three.
            Assert.Equal("1/3", _show.PageNumberCaption);

            PressKey(Keys.Right);
            Assert.Equal("2/3", _show.PageNumberCaption);
            Assert.Equal("b", ShownTitle());

            PressKey(Keys.Right);
            // Two more presses from page 2 reach page 3 and stop there, keeping a picture on
            // screen.
            PressKey(Keys.Right);
            Assert.Equal("3/3", _show.PageNumberCaption);
            Assert.NotNull(_show.Image);

            // a show narrower than the caption's box still draws it
            _show.Dock = DockStyle.None;
            _show.Size = new Size(40, 40);
            _show.DrawToBitmap(new Bitmap(40, 40), new Rectangle(0, 0, 40, 40));
        }

        private void PressKey(Keys key)
        {
            // An empty Message is enough here, since the test needs only the key to be handled.
            typeof(CrystalComicShow).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_show, new object[] { new Message(), key });
        }

        [Fact]
        public void SlideShowAdvancesRepeatsAndStopsAtTheEnd()
        {
            _controller.InitCollector(TestFiles.ImageFolder());
            _controller.SlideShowOptions.ImageIntervalTime = 0.05f;
            _controller.SlideShowOptions.RepeatMode = true;
            _controller.StartSlideShow();
            Assert.True(_show.InSlideShowMode());
            // With a 0.05 interval the show reaches "c" and, with repeat on, wraps round to "a".
            Assert.True(TestFiles.WaitFor(() => ShownTitle() == "c"));
            Assert.True(TestFiles.WaitFor(() => ShownTitle() == "a"));

            _controller.SlideShowOptions.RepeatMode = false;
            Assert.True(TestFiles.WaitFor(() => !_controller.IsSlideShowRunning));
            // Once repeat is off, the show runs to the last image and stops there.
            Assert.Equal("c", ShownTitle());
        }

        [Fact]
        public void ComicArchiveShowsTheWaitFormUntilThumbnailsAreDoneAndKeepsTheTurnedPage()
        {
            CrystalWaitUnpackForm waitForm = new CrystalWaitUnpackForm();
            _controller.WaitUnpackForm = waitForm;
            int ready = 0;
            // the reader turns a page as soon as the first page is ready
            _controller.CDisplayModeReady += (sender, e) =>
            {
                ready++;
                // The key press is queued on the form, so it runs on the UI thread while WaitFor
                // pumps messages, not inside the event.
                _form.BeginInvoke((MethodInvoker)(() => _controller.ProcessKey(Keys.Right)));
            };

            Assert.True(_controller.InitCollector(TestFiles.MakeZip("comic.cbz", 5)));
            Assert.True(waitForm.Visible);
            // The wait form's first control carries the archive's file name in its text.
            Assert.Equal("Unpacking comic.cbz...", waitForm.Controls[0].Text);
            Assert.True(TestFiles.WaitFor(() => !waitForm.Visible));
            Assert.True(TestFiles.WaitFor(() => ready > 0));
            // One more message pump runs any queued calls, so the checks below see whether the
            // event fired again and whether the turned page stayed.
            Application.DoEvents();
            Assert.Equal(1, ready);
            Assert.Equal("b", ShownTitle());
        }
    }
}
