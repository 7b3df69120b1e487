/*
 * Checks how the zoomable picture box sizes, scrolls and pans an image, and how its tracker window
 * behaves. A real form of 400 by 300 at a fixed screen spot holds the box, and it is shown so the
 * controls have handles and real client sizes. Mouse events are raised by calling the protected
 * handlers through reflection. The private tracker window field is read the same way, so the tests
 * can drive the tracker directly.
 */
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
        private readonly Form _form = new Form { Width = 400, Height = 300, StartPosition = FormStartPosition.Manual, Location = new Point(40, 30) };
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

        /// <summary>
        /// The method is looked up on the control's own type, so the same helper works for the box
        /// and for the tracker control.
        /// </summary>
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
            // The client area is wider than it is high, so the height limits the fit. The zoom is
            // the client height over 2000, compared to three decimals.
            Assert.Equal((float)_box.ClientSize.Height / 2000, _box.ZoomFactor, 3);

            _box.Image = new Bitmap(50, 50);
            // A 50 pixel image already fits, so the zoom stays at 1 and the image is not enlarged.
            Assert.Equal(1.0f, _box.ZoomFactor);
        }

        [Fact]
        public void ScrollableScrollsOverTheZoomedImage()
        {
            _box.ImageSizeMode = SizeMode.Scrollable;
            _box.Image = new Bitmap(300, 200);
            _box.ZoomFactor = 2.0f;
            // Zoom 2 on 300 by 200 makes the scrollable area 600 by 400.
            Assert.Equal(new Size(600, 400), _box.AutoScrollMinSize);
        }

        [Fact]
        public void NormalModePansOnDrag()
        {
            _box.SetupTrackerWindow(_form);
            _box.Image = new Bitmap(1600, 1200);
            // An image far larger than the box makes the tracker window appear once tracking is
            // set up.
            Assert.True(Tracker().Visible);

            Raise(_box, "OnMouseDown", 200, 150);
            Raise(_box, "OnMouseMove", 150, 100);
            Raise(_box, "OnMouseUp", 150, 100);
            // The drag moves 50 pixels left and up. The picture scrolls, so both
            // AutoScrollPosition values become negative.
            Assert.True(_box.AutoScrollPosition.X < 0 && _box.AutoScrollPosition.Y < 0);
        }

        /// <summary>
        /// Each mouse event as the tracker gets it: press, moves, click, release.
        /// </summary>
        private static void Press(Control control, params Point[] path)
        {
            // Each point, the first included, gets a move event, so a one-point path is a press
            // and click with no real movement.
            Raise(control, "OnMouseDown", path[0].X, path[0].Y);
            foreach (Point point in path)
            {
                Raise(control, "OnMouseMove", point.X, point.Y);
            }
            Point end = path[path.Length - 1];
            Raise(control, "OnMouseClick", end.X, end.Y);
            Raise(control, "OnMouseUp", end.X, end.Y);
        }

        [Fact]
        public void DraggingTheTrackerMovesItOnlyAndAClickScrollsThePicture()
        {
            _box.SetupTrackerWindow(_form);
            _box.Image = new Bitmap(1600, 1000);
            _box.Refresh();
            CrystalTrackerForm window = Tracker();
            Point start = window.Location;

            // The path goes from (60, 50) to (40, 40), so the tracker window moves by (-20, -10)
            // and the picture does not scroll.
            Press(window.Tracker, new Point(60, 50), new Point(50, 45), new Point(40, 40));
            Assert.Equal(new Point(start.X - 20, start.Y - 10), window.Location);
            Assert.Equal(Point.Empty, _box.AutoScrollPosition);

            // A click five pixels inside the tracker's bottom-right corner, with no drag, scrolls
            // the picture far to the right and leaves the window where the drag put it.
            Press(window.Tracker, new Point(window.Tracker.Width - 5, window.Tracker.Height - 5));
            Assert.Equal(new Point(start.X - 20, start.Y - 10), window.Location);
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

            // Closing only hides the tracker. It raises StopPictureTracking and turns off the
            // box's pan-on-zoom, and the window can be shown again later.
            tracker.Close();

            Assert.False(tracker.IsDisposed);
            Assert.False(tracker.Visible);
            Assert.True(stopped);
            Assert.False(_box.ShowPanOnZoom);
        }
    }
}
