using System;
using System.Drawing;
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
            _form.Controls.Add(_show);
            _form.Controls.Add(_grid);
            _controller = new CrystalComicShowController { PictureShow = _show, GridView = _grid, ImageForm = _form };
            _form.Show();
        }

        public void Dispose()
        {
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
            Assert.Equal("a", ShownTitle());
            Assert.Equal(30, _show.Image.Width);

            _controller.ProcessKey(Keys.Right);
            Assert.Equal("b", ShownTitle());
            _controller.ProcessKey(Keys.Right);
            _controller.ProcessKey(Keys.Right);
            Assert.Equal("c", ShownTitle());
            Assert.NotNull(_show.Image);

            _controller.ProcessKey(Keys.Left);
            _controller.ProcessKey(Keys.Left);
            _controller.ProcessKey(Keys.Left);
            Assert.Equal("a", ShownTitle());
        }
    }
}
