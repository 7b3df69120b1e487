/*
 * A Windows Forms control that shows one image, either scaled by a zoom factor inside a scrollable
 * area or fitted to the control by ratio stretch, with mouse-drag panning and an optional floating
 * tracker window. Setting Image or calling SetImageInfo replaces the shared _mainImageInfo and
 * calls SetLayout. SetLayout sizes and positions imageRect for the current size mode, updates the
 * scroll range, decides the tracker window's visibility and requests a repaint, which PaintImage
 * draws through a zoom-and-scroll matrix. The tracker features do nothing until SetupTrackerWindow
 * has created the form, and DetachTrackerWindow removes the handlers it wired. Ctrl+wheel only
 * notifies CrystalZoomEvent subscribers; it never changes the zoom itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using Alletor.Crystal.Tools;
using Alletor.Tools;
using System.Reflection;

namespace Alletor.Crystal.Controls
{
    [DesignerCategory("code")]
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(PictureBox))]
    public class CrystalPictureBox : CrystalGradientControl
    {
        /// <summary>
        /// When true, CalcCenterImage offsets imageRect inside the control; when false, the image
        /// is pinned at the top-left corner.
        /// </summary>
        protected bool _centerImage = true;
        /// <summary>
        /// Scale used by the paint matrix. In ratio-stretch mode SetLayout overwrites it with the
        /// fitted scale, so a value set through ZoomFactor does not survive there.
        /// </summary>
        protected float _zoom = 1.0f;
        protected string _toolTipText = string.Empty;
        protected System.Windows.Forms.ToolTip _toolTip = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// Holds the current image, its layout rectangle, its fitted scale and its title.
        /// SetImageInfo replaces it as a whole, and the layout helpers receive it by ref and change
        /// imageRect in place.
        /// </summary>
        protected CrystalImageDisplayInfo _mainImageInfo = new CrystalImageDisplayInfo();
        protected InterpolationMode _interpolationMode = InterpolationMode.High;

        /// <summary>
        /// Gates the tracker window. Once it is false, CheckTrackerWindow stops changing the
        /// tracker's visibility and IsImageTrackable returns false.
        /// </summary>
        public bool ShowPanOnZoom { get; set; } = true;

        /// <summary>
        /// Raised on Ctrl+wheel with the wheel direction, the size mode and the current zoom
        /// factor; responding by changing ZoomFactor is up to the subscriber.
        /// </summary>
        public event EventHandler CrystalZoomEvent;

        [Category("Appearance"),
        Description("The image to be displayed in the control.")]
        public virtual System.Drawing.Image Image
        {
            get
            {
                return this._mainImageInfo.DisplayImage;
            }
            set
            {
                // The new image gets an empty title. SetImageInfo adopts it only when the image
                // reference differs, so assigning the same Image again causes no relayout.
                var newImageInfo = new CrystalImageDisplayInfo(value, string.Empty);
                SetImageInfo(newImageInfo);
            }
        }
        public virtual string ToolTipText
        {
            get { return _toolTipText; }
            // An empty string deactivates the tooltip but keeps its old text. A non-empty string
            // only sets the text, so reactivating after deactivation is left to ShowTooltip.
            set
            {
                _toolTipText = value;

                if (_toolTipText == String.Empty)
                {
                    _toolTip.Active = false;
                }
                else
                {
                    _toolTip.SetToolTip(this, _toolTipText);
                }
            }
        }

        [Category("Appearance"),
         Description("The zoom factor. Less than 1 to reduce. More than 1 to magnify.")]
        public virtual float ZoomFactor
        {
            get { return this._zoom; }
            set
            {
                // Clamps zero and negative values, for example -2 becomes 0.00001, so
                // GetAdjustedStartPosition never divides by zero and the matrix never scales by
                // zero or a negative.
                if (value < 0.00001)
                {
                    value = 0.00001f;
                }

                CrystalLogger.LogDebug(string.Format("CrystalImageGridView ZoomFactor " +
                    " changing from {0} to {1}", _zoom, value));

                _zoom = value;
                // In ratio-stretch mode this relayout replaces _zoom with the fitted scale right
                // away.
                this.SetLayout();
            }
        }

        protected SizeMode sizeMode = SizeMode.Normal;
        [Category("Behavior"),
         Description("Determines whether the control makes the image scrollable or does a ratio stretch.")]
        public virtual SizeMode ImageSizeMode
        {
            get { return sizeMode; }
            // Every assignment relayouts, even when the mode is unchanged.
            set
            {
                sizeMode = value;
                SetLayout();
            }
        }

        [Category("Appearance"),
         Description("The interpolation mode used to smooth the drawing")]
        public virtual InterpolationMode InterpolationMode
        {
            get { return _interpolationMode; }
            // No repaint is requested; the new mode takes effect on the next paint.
            set { _interpolationMode = value; }
        }

        public virtual bool CenterImage
        {
            get { return _centerImage; }
            set
            {
                // Relayout happens only on an actual change.
                if (_centerImage != value)
                {
                    _centerImage = value;
                    SetLayout();
                }
            }
        }

        [Browsable(false),
         Description("CtrlKeyPressed indicates whether the CTRL key is pressed.")]
        public bool CtrlKeyPressed
        {
            // ModifierKeys reads the keyboard state at the moment of the call, not the state
            // stored with any mouse event.
            get { return (ModifierKeys & Keys.Control) == Keys.Control; }
        }

        #region visibility and movement methods
        /// <summary>
        /// Visibility of scrollbars for this control.
        /// </summary>
        /// <param name="bShow"></param>
        public void ShowScrollBars(bool bShow)
        {
            this.VerticalScroll.Visible = bShow;
            this.HorizontalScroll.Visible = bShow;
        }

        public virtual void SetScrollPos(Point pt)
        {
            // The setter takes positive offsets, while the AutoScrollPosition getter reports them
            // as non-positive values.
            this.AutoScrollPosition = pt;
        }

        /// <summary>
        /// Does nothing in ratio-stretch mode, which turns AutoScroll off. Otherwise it clamps the
        /// new value to the scrollbar range; for example, Value 30 with a change of 50 to the left
        /// gives -20, which is raised to Minimum.
        /// </summary>
        public void ScrollImageHoriz(int horizChange, bool scrollLeft)
        {
            if (IsRatioStretch())
            {
                return;
            }

            int currentPositionX;
            if (scrollLeft)
            {
                currentPositionX = HorizontalScroll.Value - horizChange;
                if (currentPositionX < HorizontalScroll.Minimum)
                {
                    currentPositionX = HorizontalScroll.Minimum;
                }
            }
            else
            {
                currentPositionX = HorizontalScroll.Value + horizChange;
                if (currentPositionX > HorizontalScroll.Maximum)
                {
                    currentPositionX = HorizontalScroll.Maximum;
                }
            }
            
            this.HorizontalScroll.Value = currentPositionX;
            this.HorizontalScroll.Value = currentPositionX;
        }

        /// <summary>
        /// scrollDown adds to the scroll value and up subtracts, each clamped to the scrollbar's
        /// Minimum and Maximum.
        /// </summary>
        public void ScrollImageVert(int vertChange, bool scrollDown)
        {
            if (IsRatioStretch())
            {
                return;
            }

            int currentPositionY;
            if (scrollDown)
            {
                currentPositionY = VerticalScroll.Value + vertChange;
                if (currentPositionY > VerticalScroll.Maximum)
                {
                    currentPositionY = VerticalScroll.Maximum;
                }
            }
            else
            {
                currentPositionY = VerticalScroll.Value - vertChange;
                if (currentPositionY < VerticalScroll.Minimum)
                {
                    currentPositionY = VerticalScroll.Minimum;
                }
            }

            this.VerticalScroll.Value = currentPositionY;
            this.VerticalScroll.Value = currentPositionY;
        }
        #endregion

        #region Layout code
        /// <summary>
        /// Sets the virtual scroll area to the zoomed image size, rounding by adding 0.5 and
        /// truncating; for example 333 * 1.5 = 499.5 becomes 500. With no image, or in ratio
        /// stretch, it uses the control's own size so no scrolling is needed.
        /// </summary>
        protected void UpdateScaleFactor(CrystalImageDisplayInfo imageDisplayInfo)
        {
            if (imageDisplayInfo.DisplayImage == null || this.IsRatioStretch())
            {
                AutoScrollMinSize = Size;
                return;
            }

            AutoScrollMinSize = new Size((int)(imageDisplayInfo.DisplayImage.Width * _zoom + 0.5f),
                (int)(imageDisplayInfo.DisplayImage.Height * _zoom + 0.5f));
        }

        /// <summary>
        /// Centering reads imageRect's size, so callers must size imageRect first; SetLayout calls
        /// this only after RatioStretch or Scrollable.
        /// </summary>
        protected void CalcCenterImage(ref CrystalImageDisplayInfo imageDisplayInfo)
        {
            if (!this.CenterImage)
            {
                imageDisplayInfo.imageRect.Location = new Point(0, 0);
                return;
            }

            if (this.Image == null)
            {
                return;
            }

            // Negative offsets are clamped to zero, so the image is never placed left of or above
            // the origin.
            int offsetX = CrystalTools.GetOffset(this.Width, imageDisplayInfo.imageRect.Width, 0);
            if (offsetX < 0)
            {
                offsetX = 0;
            }

            int offsetY = CrystalTools.GetOffset(this.Height, imageDisplayInfo.imageRect.Height, 0);
            if (offsetY < 0)
            {
                offsetY = 0;
            }

            imageDisplayInfo.imageRect.Location = new Point(offsetX, offsetY);
        }

        /// <summary>
        /// Asks CrystalTools.GetImageRatio for the fitted width and height and stores them in
        /// imageRect. It then derives the scale from the width alone and caps it at 1, for example
        /// 500/2000 = 0.25, while 400/200 = 2 is capped to 1. It also turns AutoScroll off because
        /// the image is meant to fit.
        /// </summary>
        protected void RatioStretch(ref CrystalImageDisplayInfo imageDisplayInfo)
        {
            if (this.Image == null)
            {
                return;
            }

            int width = 0;
            int height = 0;

            CrystalTools.GetImageRatio(this.Width, this.Height,
                        imageDisplayInfo.DisplayImage.Width, imageDisplayInfo.DisplayImage.Height, ref width, ref height);

            imageDisplayInfo.imageRect.Size = new Size(width, height);

            // This scale is what SetLayout copies into _zoom for painting.
            float zoomScale = (float)imageDisplayInfo.imageRect.Width / (float)imageDisplayInfo.DisplayImage.Width;

            if (zoomScale > 1.0)
            {
                zoomScale = 1.0f;
            }
            imageDisplayInfo.zoomScale = zoomScale;
            AutoScroll = false;
         }

        /// <summary>
        /// Sizes imageRect to the zoomed image and turns AutoScroll on. Convert.ToInt32 rounds
        /// halves to even, so 67 * 1.5 = 100.5 gives 100, where UpdateScaleFactor's +0.5 rounding
        /// gives 101.
        /// </summary>
        protected void Scrollable(ref CrystalImageDisplayInfo imageDisplayInfo)
        {
            if (this.Image == null)
            {
                return;
            }

            imageDisplayInfo.imageRect.Width = Convert.ToInt32(imageDisplayInfo.DisplayImage.Width * this.ZoomFactor);
            imageDisplayInfo.imageRect.Height = Convert.ToInt32(imageDisplayInfo.DisplayImage.Height * this.ZoomFactor);

            AutoScroll = true;
        }

        /// <summary>
        /// Order matters: sizing first, then centering, which uses the size, then the scroll range.
        /// Both Scrollable and Normal take the scrollable path, and any other mode leaves imageRect
        /// untouched. Without an image, only the tracker check and the repaint run.
        /// </summary>
        public virtual void SetLayout()
        {
            if (Image != null)
            {
                if (IsRatioStretch())
                {
                    RatioStretch(ref _mainImageInfo);
                    _zoom = _mainImageInfo.zoomScale;
                    CalcCenterImage(ref _mainImageInfo);
                }
                else if (IsScrollable() || sizeMode == SizeMode.Normal)
                {
                    Scrollable(ref _mainImageInfo);
                    CalcCenterImage(ref _mainImageInfo);
                    UpdateScaleFactor(_mainImageInfo);
                }
            }

            // Runs even without an image; IsImageTrackable then returns false, so in Normal mode
            // with ShowPanOnZoom set the tracker is hidden.
            CheckTrackerWindow();
            Invalidate();
        }
        #endregion

        public bool IsRatioStretch()
        {
            return ImageSizeMode == SizeMode.RatioStretch;
        }

        public bool IsScrollable()
        {
            return ImageSizeMode == SizeMode.Scrollable;
        }

        #region Tooltip Management
        public void ShowTooltip()
        {
            _toolTip.Active = true;
        }
        public void HideTooltip()
        {
            _toolTip.Active = false;
        }
        #endregion

        #region Paint code
        /// <summary>
        /// The paint matrix scales everything by zoom, so a device-pixel offset is divided by zoom
        /// to get image units. For example, offset 100 at zoom 2 gives 50, which the matrix scales
        /// back to 100 on screen; units multiplies the result.
        /// </summary>
        protected virtual int GetAdjustedStartPosition(int startPos, float zoom, float units)
        {
            return Convert.ToInt32(startPos * (units / zoom));
        }
        protected virtual int GetAdjustedStartPosition(int startPos, float zoom)
        {
            return GetAdjustedStartPosition(startPos, zoom, 1f);
        }

        protected virtual void SetupMainImageMatrix(Graphics gfx)
        {
            // Matrix.Scale prepends by default, so points are scaled first and then translated.
            // The scroll offset therefore stays in device pixels and is not multiplied by the
            // zoom.
            Matrix m = new Matrix();
            m.Translate(AutoScrollPosition.X, AutoScrollPosition.Y);
            m.Scale(_zoom, _zoom);

            gfx.Transform = m;
            gfx.InterpolationMode = _interpolationMode;
        }

        protected virtual void PaintImage(Graphics gfx)
        {
            if (_mainImageInfo.DisplayImage == null)
            {
                return;
            }

            SetupMainImageMatrix(gfx);

            // The destination uses the image's native width and height, which the matrix then
            // magnifies by _zoom. Only the start position is converted back into image units.
            gfx.DrawImage(_mainImageInfo.DisplayImage,
                    new Rectangle(GetAdjustedStartPosition(_mainImageInfo.imageRect.X, this.ZoomFactor),
                        GetAdjustedStartPosition(_mainImageInfo.imageRect.Y, this.ZoomFactor),
                        _mainImageInfo.DisplayImage.Width,
                        _mainImageInfo.DisplayImage.Height),  // destination size
                    0, 0,
                    _mainImageInfo.DisplayImage.Width,
                    _mainImageInfo.DisplayImage.Height,
                    GraphicsUnit.Pixel);

            // Gives the tracker the visible region in scrolled content coordinates. For example,
            // when scrolled 200 pixels right, AutoScrollPosition.X is -200, so r.X becomes 200.
            if (_trackerWindow != null && _trackerWindow.Visible)
            {
                Rectangle r = this.ClientRectangle;
                r.X = r.X - this.AutoScrollPosition.X;
                r.Y = r.Y - this.AutoScrollPosition.Y;

                _trackerWindow.Tracker.OnPictureBoxPainted(r, DisplayRectangle);
            }
        }

        /// <summary>
        /// OnPaint - key method which passes along the painted image and
        /// CrystalImageDisplayInfo object to the CrystalPictureBox control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Without an image, only the background is painted, and base.OnPaint is skipped.
            if (_mainImageInfo == null ||
                _mainImageInfo.DisplayImage == null)
            {
                base.OnPaintBackground(e);
                return;
            }

            PaintImage(e.Graphics);
            base.OnPaint(e);
        }
        #endregion

        /// <summary>
        /// SetImageInfo - set CrystalImageDisplayInfo object so that every
        /// Image in the CrystalPictureBox will have an associated image title.
        /// </summary>
        /// <param name="imageInfo"></param>
        public virtual void SetImageInfo(CrystalImageDisplayInfo imageInfo)
        {
            // A null argument is ignored entirely, tracker update included.
            if (imageInfo == null)
                return;

            // Replacement, logging and relayout happen only when the image reference differs from
            // the current one.
            if (_mainImageInfo.DisplayImage != imageInfo.DisplayImage)
            {
                if (imageInfo.DisplayImage == null)
                    CrystalLogger.LogEvent("CrystalPictureBox SetImageInfo changing to null image.");
                else
                    CrystalLogger.LogEvent(string.Format("CrystalPictureBox SetImageInfo changing to {0}", imageInfo.imageTitle));

                _mainImageInfo = imageInfo;
                SetLayout();

                // Clearing the image also deactivates the tooltip.
                if (_mainImageInfo.DisplayImage == null)
                {
                    _toolTip.Active = false;
                }
            }

            // The tracker is resynchronised on every call, even when the image is unchanged.
            if (_trackerWindow != null)
            {
                _trackerWindow.Tracker.ImageItem = this._mainImageInfo;
                _trackerWindow.Text = this._mainImageInfo.imageTitle;
            }
        }

        #region control events
        /// <summary>
        /// Catch any events and if there's a SizeMode computation to be done, do it!
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Base handling runs first, then layout, because the fitted size and the centering
            // depend on the new control size. Last, the tracker is re-anchored to the new
            // bottom-right corner.
            base.OnSizeChanged(e);
            SetLayout();
            AdjustTrackerWindowLocation(ClientRectangle);
        }
        #endregion

        #region constructors
        public CrystalPictureBox()
        {
            // These styles make the control go into an OnPaint event rather than
            // firing a Paint event.  This is more efficient.
            this.SetStyle(ControlStyles.UserPaint |
                   ControlStyles.AllPaintingInWmPaint, true);
            // Double buffering reduces flicker, and ResizeRedraw repaints the whole control on
            // every resize.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.ColorAngle = 360.0f;

            // Loads the panning cursors.
            Init_UI_Components();
        }

        public void Init_UI_Components()
        {
            SetupCursors();
        }
        #endregion

        #region Cursors and Tracker window code
        /// <summary>
        /// Closed-hand cursor shown while a drag-pan is in progress.
        /// </summary>
        protected Cursor _grabHandCursor;
        /// <summary>
        /// Open-hand cursor shown on hover in Normal mode.
        /// </summary>
        protected Cursor _openHandCursor;
        /// <summary>
        /// Stays null until SetupTrackerWindow runs, and every tracker method checks for that.
        /// </summary>
        protected CrystalTrackerForm _trackerWindow = null;
        /// <summary>
        /// True between a MouseDown and the MouseUp on the tracker control.
        /// </summary>
        private bool _isDraggingTracker;
        /// <summary>
        /// True between a mouse-down and mouse-up on this control in Normal mode.
        /// </summary>
        private bool _isPanningPicture;
        /// <summary>
        /// Shared by tracker dragging and picture panning; each handler stores the latest position
        /// so the next move uses only the step since then.
        /// </summary>
        private Point _lastMouseDragPos;
        /// <summary>
        /// Outline of the tracker being dragged, in this control's client coordinates.
        /// </summary>
        private Rectangle _dragRectangle;

        public virtual void SetupCursors()
        {
            // Both cursors are loaded by resource name from this control's own assembly.
            _grabHandCursor = CrystalTools.CreateCursorFromFile(Assembly.GetAssembly(typeof(CrystalPictureBox)), "CrystalToolkit.Resources.Hand.cur");
            _openHandCursor = CrystalTools.CreateCursorFromFile(Assembly.GetAssembly(typeof(CrystalPictureBox)), "CrystalToolkit.Resources.OpenHand.cur");
        }

        public virtual CrystalTrackerForm CreateTrackerForm()
        {
            // visible set to false to hide tracker window from taskbar
            return new CrystalTrackerForm()
            {
                Visible = false,
                TopMost = false
            };
        }

        /// <summary>
        /// Creates a new tracker form on every call, wires its mouse, scroll and close events to
        /// this control, and places it at the bottom-right corner.
        /// </summary>
        public virtual void SetupTrackerWindow()
        {
            _trackerWindow = CreateTrackerForm();
            _trackerWindow.Tracker.MouseDown += new MouseEventHandler(TrackerWindow_MouseDown);
            _trackerWindow.Tracker.MouseMove += new MouseEventHandler(TrackerWindow_MouseMove);
            _trackerWindow.Tracker.MouseUp += new MouseEventHandler(TrackerWindow_MouseUp);
            _trackerWindow.Tracker.ScrollPictureEvent += new CrystalPictureTracker.ScrollPictureEventHandler(OnScrollPictureEvent);
            _trackerWindow.Tracker.PictureTrackerClosed += new CrystalPictureTracker.PictureTrackerClosedHandler(PictureTrackerClosed);

            _trackerWindow.StopPictureTracking += new EventHandler(TrackerWindowStop);

            AdjustTrackerWindowLocation(ClientRectangle);
        }

        protected virtual void TrackerWindowStop(object sender, EventArgs e)
        {
            // Once this runs, CheckTrackerWindow no longer changes visibility and IsImageTrackable
            // returns false.
            ShowPanOnZoom = false;
        }

        /// <summary>
        /// SetupTrackerWindow will create the tracker window form and register for events.
        /// The window is not visible by default.  It becomes visible after the user zooms
        /// in past a certain threshold.
        /// </summary>
        /// <param name="parentForm"></param>
        public virtual void SetupTrackerWindow(Form parentForm)
        {
            // The form must exist first, because SetTrackerParent returns early while
            // _trackerWindow is null.
            SetupTrackerWindow();
            if (parentForm != null)
            {
                SetTrackerParent(parentForm);
            }
        }

        protected virtual void SetTrackerParent(Form parentForm)
        {
            if (_trackerWindow == null)
            {
                return;
            }

            if (parentForm != null)
            {
                // Making the tracker an owned form of parentForm keeps it above its owner and
                // minimised with it. The Move and SizeChanged handlers keep it anchored to the
                // corner.
                _trackerWindow.Owner = parentForm;
                parentForm.Move += new EventHandler(parentForm_Move);
                parentForm.SizeChanged += new EventHandler(parentForm_Move);
            }
        }

        /// <summary>
        /// Removal with new delegate instances works because delegates compare equal by target and
        /// method. The form itself is neither closed nor released, and _trackerWindow keeps its
        /// reference.
        /// </summary>
        public virtual void DetachTrackerWindow()
        {
            if (_trackerWindow != null)
            {
                if (_trackerWindow.Owner != null)
                {
                    _trackerWindow.Owner.Move -= new EventHandler(parentForm_Move);
                    _trackerWindow.Owner.SizeChanged -= new EventHandler(parentForm_Move);
                }

                _trackerWindow.Tracker.MouseDown -= new MouseEventHandler(TrackerWindow_MouseDown);
                _trackerWindow.Tracker.MouseMove -= new MouseEventHandler(TrackerWindow_MouseMove);
                _trackerWindow.Tracker.MouseUp -= new MouseEventHandler(TrackerWindow_MouseUp);
                _trackerWindow.Tracker.ScrollPictureEvent -= new CrystalPictureTracker.ScrollPictureEventHandler(OnScrollPictureEvent);
                _trackerWindow.Tracker.PictureTrackerClosed -= new CrystalPictureTracker.PictureTrackerClosedHandler(PictureTrackerClosed);
                _trackerWindow.StopPictureTracking -= new EventHandler(TrackerWindowStop);
            }
        }

        /// <summary>
        /// Show and hide Tracker window if the window exists.
        /// </summary>
        /// <param name="bShow"></param>
        public void ShowTrackerWindow(bool bShow)
        {
            if (_trackerWindow != null)
            {
                if (bShow == true)
                {
                    // Even when showing is requested, the window appears only if the zoomed image
                    // overflows the client area.
                    _trackerWindow.Visible = IsImageTrackable();
                }
                else
                {
                    _trackerWindow.Visible = false;
                }
            }
        }

        /// <summary>
        /// Configures the tracker window (if the window is present)
        /// depending on ImageSizeMode and ShowPanOnZoom.
        /// </summary>
        protected virtual void CheckTrackerWindow()
        {
            // Normal mode shows the tracker if the image is trackable, and other modes hide it.
            // When ShowPanOnZoom is false, the current visibility is left as it is.
            if (ShowPanOnZoom)
            {
                if (sizeMode == SizeMode.Normal)
                {
                    ShowTrackerWindow(true);
                }
                else
                {
                    ShowTrackerWindow(false);
                }
            }
        }
        #endregion

        #region tracker window events
        private void parentForm_Move(object sender, EventArgs e)
        {
            AdjustTrackerWindowLocation(this.ClientRectangle);
        }

        /// <summary>
        /// Places the tracker 10 pixels in from the bottom-right of parentRect, using only its
        /// width and height. For example, an 800x600 rect with a 150x100 tracker gives (640, 490),
        /// which is converted to screen coordinates, or to the tracker's parent client coordinates
        /// if it has a parent.
        /// </summary>
        protected void AdjustTrackerWindowLocation(Rectangle parentRect)
        {
            if (_trackerWindow == null)
            {
                return;
            }

            int clientX = parentRect.Width - _trackerWindow.Size.Width - 10;
            int clientY = parentRect.Height - _trackerWindow.Size.Height - 10;

            Point screenCoords = this.PointToScreen(new Point(clientX, clientY));

            if (_trackerWindow.Parent != null)
            {
                screenCoords = _trackerWindow.Parent.PointToClient(screenCoords);
            }

            _trackerWindow.Location = screenCoords;
        }

        /// <summary>
        /// Empty hook that subclasses can override to react when the tracker closes.
        /// </summary>
        protected virtual void PictureTrackerClosed()
        {
        }

        /// <summary>
        /// The rates are fractions of the visible client size. Math.Abs turns the non-positive
        /// getter value into the current offset, and the sum is set as a positive offset. For
        /// example, offset 200, width 800 and rate 0.25 give 400, and the int cast truncates.
        /// </summary>
        public void OnScrollPictureEvent(float xMovementRate, float yMovementRate)
        {
            int xPos = (int)(Math.Abs(AutoScrollPosition.X) + this.ClientRectangle.Width * xMovementRate);
            int yPos = (int)(Math.Abs(AutoScrollPosition.Y) + this.ClientRectangle.Height * yMovementRate);

            AutoScrollPosition = new Point(xPos, yPos);
        }
        #endregion

        #region Tracker window code
        /// <summary>
        /// The frame is drawn reversibly in screen coordinates, so drawing the same rectangle twice
        /// erases it. That is why moves erase the old outline before drawing the new one.
        /// </summary>
        private void DrawReversibleRect(Rectangle rect)
        {
            rect.Location = this.PointToScreen(rect.Location);
            ControlPaint.DrawReversibleFrame(rect,
               					Color.Navy, FrameStyle.Thick);
        }
        #endregion


        #region Tracker window event handlers
        protected void TrackerWindow_MouseDown(object sender,
               							  MouseEventArgs e)
        {
            // Mouse coordinates here are relative to the tracker control, not to this control.
            _isDraggingTracker = true;

            _lastMouseDragPos.X = e.X;
            _lastMouseDragPos.Y = e.Y;

            // The form's screen bounds are converted into this control's client coordinates, so
            // the outline can be bounds-checked against ClientRectangle.
            _dragRectangle = RectangleToClient(_trackerWindow.Bounds);

            DrawReversibleRect(_dragRectangle);
        }

        protected virtual void TrackerWindow_MouseMove(object sender,
           					  					   MouseEventArgs e)
        {
            if (_isDraggingTracker)
            {
                // The outline moves by the mouse step since the last event.
                Point currentPos = new Point(_dragRectangle.Location.X +
                   			    e.X - _lastMouseDragPos.X,
                               _dragRectangle.Location.Y +
                               e.Y - _lastMouseDragPos.Y);

                Rectangle newRect = _dragRectangle;
                newRect.Location = currentPos;

                // The last position is updated even when the move below is rejected, so a rejected
                // step is dropped rather than carried over.
                _lastMouseDragPos = new Point(e.X, e.Y);

                // this line of code takes care of the problem when you
                // drag the window outside the CrystalPictureBox ClientRectangle
                // and the mouse drag is handled by the child window
                // instead of the parent.
                if (ClientRectangle.Contains(newRect))
                {
                    DrawReversibleRect(_dragRectangle);
                    _dragRectangle = newRect;
                    DrawReversibleRect(_dragRectangle);
                }
            }
        }

        protected virtual void TrackerWindow_MouseUp(object sender,
               					  					 MouseEventArgs e)
        {
            if (_isDraggingTracker)
            {
                _isDraggingTracker = false;
                // Erases the final outline, then moves the real form to the outline's position
                // converted back to screen coordinates.
                DrawReversibleRect(_dragRectangle);
                _trackerWindow.Location = PointToScreen(_dragRectangle.Location);
            }
        }

        #endregion

        #region abstract methods
        /// <summary>
        /// Returns false when there is no image, in ratio stretch, or when panning is disabled. It
        /// also returns false when the zoomed image fits strictly inside the client area in both
        /// dimensions. For example, a 400x300 image at zoom 2 is 800x600, and in an 800x700 client,
        /// 800 &gt; 800 fails, so the image is trackable.
        /// </summary>
        public virtual bool IsImageTrackable()
        {
            if (_mainImageInfo == null) return false;
            if (_mainImageInfo.DisplayImage == null) return false;

            if (IsRatioStretch())
            {
                return false;
            }

            if (!ShowPanOnZoom)
            {
                return false;
            }

            int imageScaleWidth = Convert.ToInt32(_mainImageInfo.DisplayImage.Width * ZoomFactor);
            int imageScaleHeight = Convert.ToInt32(_mainImageInfo.DisplayImage.Height * ZoomFactor);

            if (this.ClientRectangle.Width > imageScaleWidth &&
                this.ClientRectangle.Height > imageScaleHeight)
            {
                return false;
            }

            return true;
        }

        protected virtual void UpdateZoomSubscribers(CrystalZoomEventArgs eventArgs)
        {
            // The null check skips notification when nobody is subscribed.
            if (CrystalZoomEvent != null)
            {
                EventNotifier.UpdateSubscribers(CrystalZoomEvent, eventArgs, this);
            }
        }

        protected virtual void ProcessZoomWheelEvent(bool zoomUp)
        {
            // Only reports the request; ZoomFactor is left unchanged here.
            CrystalZoomEventArgs eventArgs = new CrystalZoomEventArgs(zoomUp, ImageSizeMode, ZoomFactor);
            UpdateZoomSubscribers(eventArgs);
        }
        #endregion

        #region mouse events
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Recorded on every button press, so the first pan step is measured from here.
            _lastMouseDragPos.X = e.X;
            _lastMouseDragPos.Y = e.Y;

            // Panning starts only in Normal mode, when the cursor is not the stock Hand cursor and
            // no pan is already active; any mouse button qualifies.
            if (Cursor != Cursors.Hand &&
                sizeMode == SizeMode.Normal &&
                _isPanningPicture == false)
            {
                _isPanningPicture = true;
                Cursor = _grabHandCursor;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (_isPanningPicture)
            {
                _isPanningPicture = false;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_isPanningPicture)
            {
                // Only real movement scrolls. The early return keeps the grab cursor from being
                // replaced by the open hand during the drag.
                if (_lastMouseDragPos.X != e.X ||
                    _lastMouseDragPos.Y != e.Y)
                {
                    TrackWindowFromMouse(e);
                }
                return;
            }

            if (sizeMode == SizeMode.Normal)
            {
                Cursor = _openHandCursor;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The mouse step divided by the client size and multiplied by -2 gives a rate, and
        /// OnScrollPictureEvent multiplies it by the client size again. The scroll offset thus
        /// changes by twice the step in the opposite direction, so the picture follows the mouse at
        /// double speed: dragging 10 px right in an 800 px client gives -0.025, so the offset drops
        /// by 20.
        /// </summary>
        protected virtual void TrackWindowFromMouse(MouseEventArgs e)
        {
            int deltaMouseX = e.X - _lastMouseDragPos.X;
            int deltaMouseY = e.Y - _lastMouseDragPos.Y;

            _lastMouseDragPos.X = e.X;
            _lastMouseDragPos.Y = e.Y;

            float xMoveDir = (float)deltaMouseX / (float)ClientRectangle.Width * -2.0f;
            float yMoveDir = (float)deltaMouseY / (float)ClientRectangle.Height * -2.0f;

            OnScrollPictureEvent(xMoveDir, yMoveDir);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Cursor = Cursors.Default;
        }

        // handle only for this control, 
        // gets the wheel event so we can do special processing
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (this.CtrlKeyPressed)
            {
                // A positive wheel delta, wheel rolled forward, is reported as zoom up.
                ProcessZoomWheelEvent(e.Delta > 0);
            }
        }
        #endregion
    }

    #region slideshow stuff
    /// <summary>
    /// XML-serialisable slideshow settings. The property initialisers run in the constructor, so
    /// elements missing from the XML keep these defaults on deserialisation.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("crystalSlideShowOptions")]
    public class CrystalSlideShowOptions
    {
        [System.Xml.Serialization.XmlElement("ImageIntervalTime")]
        public float ImageIntervalTime { get; set; } = 2.0f;

        [System.Xml.Serialization.XmlElement("IntervalImageHold")]
        public int IntervalImageHold { get; set; } = 3000;

        [System.Xml.Serialization.XmlElement("SlideEffect")]
        public SlideShowEffect SlideEffect { get; set; } = SlideShowEffect.Cycle;

        [System.Xml.Serialization.XmlElement("RepeatMode")]
        public bool RepeatMode { get; set; }

        [System.Xml.Serialization.XmlElement("ShuffleMode")]
        public bool ShuffleMode { get; set; }
    }
    #endregion

    #region crystal event
    /// <summary>
    /// Bundles a window message and its key data into one event payload exposed as public fields.
    /// </summary>
    public class CrystalKeystrokeEventArgs : EventArgs
    {
        public Message msg;
        public Keys keyData;

        public CrystalKeystrokeEventArgs(Message message, Keys keys)
        {
            this.msg = message;
            this.keyData = keys;
        }
    }
    #endregion
}
