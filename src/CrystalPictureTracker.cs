using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Overview of a picture box's image: draws the whole image scaled to fit, with a frame
    /// around the part the picture box shows. A click asks the picture box to scroll that part's
    /// centre to the clicked point.
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(false)]
    public class CrystalPictureTracker : Control
    {
        public delegate void ScrollPictureEventHandler(float xMovementRate, float yMovementRate);
        public delegate void PictureTrackerClosedHandler();

        public event ScrollPictureEventHandler ScrollPictureEvent;
        public event PictureTrackerClosedHandler PictureTrackerClosed;

        private CrystalImageDisplayInfo _imageItem = null;
        private Rectangle _visibleRect = Rectangle.Empty;
        private Rectangle _displayRect = Rectangle.Empty;
        private Point _pressLocation;

        /// <summary>
        /// The picture the tracker draws
        /// </summary>
        public CrystalImageDisplayInfo ImageItem
        {
            get { return _imageItem; }
            set
            {
                _imageItem = value;
                Invalidate();
            }
        }

        public CrystalPictureTracker()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        /// <summary>
        /// Keeps the part of the picture box's display area that is visible, and repaints.
        /// </summary>
        public void OnPictureBoxPainted(Rectangle visibleRect, Rectangle displayRect)
        {
            _visibleRect = visibleRect;
            _displayRect = displayRect;
            Invalidate();
        }

        /// <summary>
        /// Raises PictureTrackerClosed; the tracker form calls it when the user closes it.
        /// </summary>
        public void OnPictureTrackerClosed()
        {
            if (PictureTrackerClosed != null)
            {
                PictureTrackerClosed();
            }
        }

        #region Drawing
        /// <summary>
        /// Where the scaled picture lies in the tracker, centred
        /// </summary>
        protected Rectangle GetPictureRect()
        {
            Image image = _imageItem.DisplayImage;
            int width = 0;
            int height = 0;
            CrystalTools.GetImageRatio(ClientSize.Width, ClientSize.Height, image.Width, image.Height, ref width, ref height);
            return new Rectangle(CrystalTools.GetOffset(ClientSize.Width, width, 0),
                CrystalTools.GetOffset(ClientSize.Height, height, 0), width, height);
        }

        /// <summary>
        /// The visible part of the picture box, in tracker coordinates
        /// </summary>
        protected RectangleF GetVisibleFrame(Rectangle pictureRect)
        {
            float scaleX = (float)pictureRect.Width / _displayRect.Width;
            float scaleY = (float)pictureRect.Height / _displayRect.Height;
            return new RectangleF(pictureRect.X + _visibleRect.X * scaleX, pictureRect.Y + _visibleRect.Y * scaleY,
                _visibleRect.Width * scaleX, _visibleRect.Height * scaleY);
        }

        private bool HasPicture()
        {
            return _imageItem != null && _imageItem.DisplayImage != null && ClientSize.Width > 0 && ClientSize.Height > 0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (!HasPicture())
            {
                return;
            }
            Rectangle pictureRect = GetPictureRect();
            e.Graphics.DrawImage(_imageItem.DisplayImage, pictureRect);
            if (_displayRect.Width > 0 && _displayRect.Height > 0)
            {
                RectangleF frame = GetVisibleFrame(pictureRect);
                e.Graphics.DrawRectangle(Pens.Red, frame.X, frame.Y, frame.Width, frame.Height);
            }
            base.OnPaint(e);
        }
        #endregion

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _pressLocation = e.Location;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Asks the picture box to move the centre of its visible part to the clicked point; the
        /// rates are fractions of the picture box's client size. A press that was dragged, which
        /// moves the tracker window, does not scroll.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Location != _pressLocation || !HasPicture() || _displayRect.Width < 1 || _displayRect.Height < 1 || ScrollPictureEvent == null)
            {
                return;
            }
            Rectangle pictureRect = GetPictureRect();
            RectangleF frame = GetVisibleFrame(pictureRect);
            float scaleX = (float)pictureRect.Width / _displayRect.Width;
            float scaleY = (float)pictureRect.Height / _displayRect.Height;
            float xMove = (e.X - (frame.X + frame.Width / 2)) / scaleX;
            float yMove = (e.Y - (frame.Y + frame.Height / 2)) / scaleY;
            ScrollPictureEvent(xMove / _visibleRect.Width, yMove / _visibleRect.Height);
        }
    }
}
