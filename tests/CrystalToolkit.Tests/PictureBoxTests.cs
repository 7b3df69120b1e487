using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using Xunit;

namespace CrystalToolkit.Tests
{
    public class PictureBoxTests : IDisposable
    {
        private readonly Form _form = new Form { Width = 400, Height = 300 };
        private readonly CrystalPictureBox _box = new CrystalPictureBox { Dock = DockStyle.Fill };

        public PictureBoxTests()
        {
            _form.Controls.Add(_box);
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        private static void Raise(Control control, string method, int x, int y)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        private CrystalTrackerForm Tracker()
        {
            return (CrystalTrackerForm)typeof(CrystalPictureBox).GetField("_trackerWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_box);
        }

        [Fact]
        public void RatioStretchFitsTheImageAndNeverZoomsAboveOne()
        {
            _box.ImageSizeMode = SizeMode.RatioStretch;
            _box.Image = new Bitmap(2000, 2000);
            Assert.Equal((float)_box.ClientSize.Height / 2000, _box.ZoomFactor, 3);

            _box.Image = new Bitmap(50, 50);
            Assert.Equal(1.0f, _box.ZoomFactor);
        }

        [Fact]
        public void ScrollableScrollsOverTheZoomedImage()
        {
            _box.ImageSizeMode = SizeMode.Scrollable;
            _box.Image = new Bitmap(300, 200);
            _box.ZoomFactor = 2.0f;
            Assert.Equal(new Size(600, 400), _box.AutoScrollMinSize);
        }

        [Fact]
        public void NormalModePansOnDragAndOnTrackerClick()
        {
            _box.SetupTrackerWindow(_form);
            _box.Image = new Bitmap(1600, 1200);
            Assert.True(Tracker().Visible);

            Raise(_box, "OnMouseDown", 200, 150);
            Raise(_box, "OnMouseMove", 150, 100);
            Raise(_box, "OnMouseUp", 150, 100);
            Assert.True(_box.AutoScrollPosition.X < 0 && _box.AutoScrollPosition.Y < 0);

            _box.AutoScrollPosition = Point.Empty;
            _box.Refresh();
            CrystalPictureTracker tracker = Tracker().Tracker;
            Raise(tracker, "OnMouseClick", tracker.Width - 5, tracker.Height - 5);
            Assert.True(_box.AutoScrollPosition.X < -400, _box.AutoScrollPosition.ToString());
        }

        [Fact]
        public void ClosingTheTrackerHidesItAndStopsTracking()
        {
            _box.SetupTrackerWindow(_form);
            _box.Image = new Bitmap(1600, 1200);
            CrystalTrackerForm tracker = Tracker();
            bool stopped = false;
            tracker.StopPictureTracking += (sender, e) => stopped = true;

            tracker.Close();

            Assert.False(tracker.IsDisposed);
            Assert.False(tracker.Visible);
            Assert.True(stopped);
            Assert.False(_box.ShowPanOnZoom);
        }
    }
}
