using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alletor.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Thumbnail grid that lays out, selects and paints the model of its GridController. Cells are
    /// kept unzoomed in the model and scaled by ZoomFactor when drawn and hit-tested.
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(true)]
    public class CrystalImageGridView : CrystalGradientControl
    {
        private CrystalCollector _gridController = null;
        private Size _cellSize = new Size(120, 120);
        private float _zoomFactor = 1.0f;
        private Orientation _orientation = Orientation.Vertical;

        /// <summary>
        /// Raised when an item is selected, with CrystalImageSelectEventArgs
        /// </summary>
        public event EventHandler ImageSelected;

        /// <summary>
        /// Raised when the selection changes, with CrystalSelectionChangedEventArgs
        /// </summary>
        public event EventHandler SelectionChanged;

        #region Layout Properties
        /// <summary>
        /// Space around the grid
        /// </summary>
        public int GridMargin { get; set; } = 4;

        /// <summary>
        /// Size of one unzoomed cell
        /// </summary>
        public Size CellSize
        {
            get { return _cellSize; }
            set
            {
                _cellSize = value;
                DrawGrid();
            }
        }

        public int CellWidth
        {
            get { return _cellSize.Width; }
        }

        public int CellHeight
        {
            get { return _cellSize.Height; }
        }

        public int BorderWidth { get; set; } = 2;

        public int TextMargin { get; set; } = 2;

        /// <summary>
        /// Height of the caption line in cell units: the font keeps its size at any zoom.
        /// </summary>
        public int TextHeight
        {
            // Rounded up so the caption still covers the font once scaled: Font.Height 13 at zoom
            // 2 gives ceil(6.5) = 7 cell units, drawn as 14 pixels; at zoom 0.5 it gives 26.
            get { return (int)Math.Ceiling(GetUnscaledTextHeight() / _zoomFactor); }
        }

        public bool ShowText { get; set; } = true;

        public bool ShowHeaders { get; set; } = true;

        public CrystalHeaderStyle HeaderStyle { get; set; } = new CrystalHeaderStyle();

        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                DrawGrid();
            }
        }

        public float ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                _zoomFactor = value;
                DrawGrid();
            }
        }

        public Color CellBorderColor { get; set; } = Color.LightGray;

        public CrystalFilterType ImageItemFilter { get; set; } = CrystalFilterType.None;

        /// <summary>
        /// Number of zoomed cells across the client area
        /// </summary>
        public int DisplayCellsHoriz { get; private set; } = 1;

        /// <summary>
        /// Number of zoomed cells down the client area
        /// </summary>
        public int DisplayCellsVert { get; private set; } = 1;

        /// <summary>
        /// The collector whose model the view paints; CrystalCollector.SetupView sets it.
        /// </summary>
        public CrystalCollector GridController
        {
            get { return _gridController; }
            set
            {
                // The old controller is unhooked first, or it would keep repainting and resizing
                // this view after being replaced.
                if (_gridController != null)
                {
                    _gridController.ImageUpdated -= new EventHandler(GridController_ImageUpdated);
                    _gridController.VirtualGridUpdated -= new EventHandler(GridController_VirtualGridUpdated);
                }
                _gridController = value;
                if (_gridController != null)
                {
                    _gridController.ImageUpdated += new EventHandler(GridController_ImageUpdated);
                    _gridController.VirtualGridUpdated += new EventHandler(GridController_VirtualGridUpdated);
                }
            }
        }
        #endregion

        public CrystalImageGridView()
        {
            // All painting happens in OnPaint into a back buffer, and any resize repaints the
            // whole control.
            this.SetStyle(
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,
                true
                );
            // AutoScroll makes the AutoScrollMinSize set by UpdateScrollSize produce scroll bars.
            AutoScroll = true;
        }

        #region Zoom Calculations
        public int GetUnscaledTextHeight()
        {
            return Font.Height;
        }

        public Rectangle GetZoomedRect(Rectangle rect)
        {
            // Each value is truncated toward zero on its own: X 121 and width 121 at zoom 0.5 give
            // 60 and 60, while the next X, 242, gives 121, so neighbouring zoomed cells can be a
            // pixel apart.
            return new Rectangle((int)(rect.X * _zoomFactor), (int)(rect.Y * _zoomFactor),
                (int)(rect.Width * _zoomFactor), (int)(rect.Height * _zoomFactor));
        }

        public int GetZoomedGridMargin()
        {
            return (int)(GridMargin * _zoomFactor);
        }

        public Point GetZoomedLocation(CrystalImageItem item)
        {
            return GetZoomedRect(item.CellRect).Location;
        }
        #endregion

        #region Layout
        private CrystalImageGridModel GridModel
        {
            get { return _gridController == null ? null : _gridController.GridModel; }
        }

        /// <summary>
        /// Recomputes the cells that fit, lays the model out again and repaints.
        /// </summary>
        public void DrawGrid()
        {
            // Max(1) keeps the divisors above zero at tiny zoom factors, e.g. 120 * 0.005 = 0.6
            // truncates to 0.
            int zoomedWidth = Math.Max(1, (int)(CellWidth * _zoomFactor));
            int zoomedHeight = Math.Max(1, (int)(CellHeight * _zoomFactor));
            // At least one cell is counted even when the client is narrower than a cell; 400 wide,
            // margin 4 and cells of 120 give 396 / 120 = 3.
            DisplayCellsHoriz = Math.Max(1, (ClientSize.Width - GetZoomedGridMargin()) / zoomedWidth);
            DisplayCellsVert = Math.Max(1, (ClientSize.Height - GetZoomedGridMargin()) / zoomedHeight);
            // The counts are set before the model is laid out again, since its rows wrap after
            // DisplayCellsHoriz cells.
            if (GridModel != null)
            {
                GridModel.CalculateVirtualGrid();
            }
            // Runs without a model too, so the control still repaints.
            UpdateScrollSize();
        }

        private void UpdateScrollSize()
        {
            if (GridModel != null)
            {
                Size virtualSize = GetZoomedRect(new Rectangle(Point.Empty, GridModel.VirtualSize)).Size;
                // Only the width gets the extra zoomed margin.
                AutoScrollMinSize = new Size(virtualSize.Width + GetZoomedGridMargin(), virtualSize.Height);
            }
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Cell counts depend on the client size, so layout and scroll size are redone on every
            // resize.
            DrawGrid();
        }

        private void GridController_ImageUpdated(object sender, EventArgs e)
        {
            // An image change leaves the layout as it is, so repainting is enough.
            Invalidate();
        }

        private void GridController_VirtualGridUpdated(object sender, EventArgs e)
        {
            UpdateScrollSize();
        }
        #endregion

        #region Selection
        /// <summary>
        /// Selects and focuses only this item (null clears the selection), scrolls it into view
        /// and raises ImageSelected and SelectionChanged.
        /// </summary>
        public void SelectImage(CrystalImageItem item)
        {
            if (GridModel != null)
            {
                // Clearing first leaves this item as the only selection; without a model the item
                // is still marked.
                GridModel.ClearSelectedImageList();
            }
            if (item != null)
            {
                item.Selected = true;
                item.Focused = true;
                ScrollIntoView(item);
            }
            // Raised for null too, so subscribers learn that the selection was cleared.
            UpdateSelectionSubscribers(new CrystalImageSelectEventArgs(item));
        }

        private void ScrollIntoView(CrystalImageItem item)
        {
            Rectangle cell = GetZoomedRect(item.CellRect);
            // AutoScrollPosition is negative once scrolled, so negating it gives the visible area
            // in content coordinates.
            Rectangle visible = new Rectangle(-AutoScrollPosition.X, -AutoScrollPosition.Y, ClientSize.Width, ClientSize.Height);
            // A cell only partly in view also scrolls; the cell then sits at the top left.
            if (!visible.Contains(cell))
            {
                AutoScrollPosition = cell.Location;
            }
        }

        private void UpdateSelectionSubscribers(CrystalImageSelectEventArgs selectArgs)
        {
            if (ImageSelected != null)
            {
                EventNotifier.UpdateSubscribers(ImageSelected, selectArgs, this);
            }
            if (SelectionChanged != null)
            {
                // Subscribers get a null list when there is no model.
                List<CrystalImageItem> selected = GridModel == null ? null : GridModel.GetSelectedImageList();
                EventNotifier.UpdateSubscribers(SelectionChanged, new CrystalSelectionChangedEventArgs(selected), this);
            }
            Invalidate();
        }

        /// <summary>
        /// A click on a header's toggle collapses or expands its group; a click on an item selects
        /// it, Ctrl adds or removes it and Shift selects the range from the focused item.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Focus is taken on any press, even one that is ignored below.
            Focus();
            if (GridModel == null || e.Button != MouseButtons.Left)
            {
                return;
            }
            // Client point to content point: scrolled 200 down, AutoScrollPosition.Y is -200 and a
            // press at y 50 becomes 250.
            Point location = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
            CrystalImageItem item = GridModel.GetImage(location);
            // A press counts only inside the found item's zoomed cell.
            if (item == null || !GetZoomedRect(item.CellRect).Contains(location))
            {
                return;
            }
            CrystalGroupItem group = item as CrystalGroupItem;
            // A header never joins the selection; only its toggle reacts.
            if (group != null)
            {
                if (GetZoomedRect(group.ToggleRect).Contains(location))
                {
                    group.Collapsed = !group.Collapsed;
                    // Collapsing changes which items take space, so the grid is laid out again.
                    DrawGrid();
                }
                return;
            }
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                // Ctrl toggles this item only, keeping the rest of the selection and the focus.
                item.Selected = !item.Selected;
                UpdateSelectionSubscribers(new CrystalImageSelectEventArgs(item) { MultiSelect = true });
            }
            else if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                // FindIndex gives -1 when nothing is focused and the start is then clamped to 0:
                // focus on 5 and a click on 2 select 2..5, no focus and a click on 3 select 0..3.
                int focusIndex = GridModel.CrystalImageList.FindIndex(image => image.Focused);
                int clickIndex = GridModel.CrystalImageList.IndexOf(item);
                CrystalImageSelectEventArgs selectArgs = new CrystalImageSelectEventArgs(item);
                selectArgs.MultiSelect = true;
                selectArgs.StartIndex = Math.Min(Math.Max(focusIndex, 0), clickIndex);
                selectArgs.EndIndex = Math.Max(focusIndex, clickIndex);
                // The focus is not moved, so a later Shift click measures from the same item.
                GridModel.SelectImages(selectArgs.StartIndex, selectArgs.EndIndex);
                UpdateSelectionSubscribers(selectArgs);
            }
            else
            {
                SelectImage(item);
            }
        }
        #endregion

        #region Painting
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (GridModel == null)
            {
                return;
            }
            // With headers every item is fetched; otherwise a screenful plus two rows, e.g. 3
            // across and 2 down give 3 * 4 = 12.
            int count = ShowHeaders ? GridModel.Count : DisplayCellsHoriz * (DisplayCellsVert + 2);
            List<CrystalImageItem> visibleItems = GridModel.GetImages(new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y), count);
            if (visibleItems == null)
            {
                return;
            }
            // From here all drawing uses content coordinates, the same as the zoomed model
            // rectangles.
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            foreach (CrystalImageItem item in visibleItems)
            {
                if (item is CrystalGroupItem)
                {
                    PaintHeader(e.Graphics, (CrystalGroupItem)item);
                }
                else
                {
                    PaintItem(e.Graphics, item);
                }
            }
        }

        protected virtual void PaintHeader(Graphics gfx, CrystalGroupItem header)
        {
            // Headers are drawn only in vertical orientation with ShowHeaders set; otherwise a
            // fetched group item leaves its cell blank.
            if (Orientation != Orientation.Vertical || !ShowHeaders)
            {
                return;
            }
            // HeaderStyle must supply both toggle images, as Graphics.DrawImage throws on a null
            // image.
            Image toggle = header.Collapsed ? HeaderStyle.CollapsedImage : HeaderStyle.ExpandedImage;
            gfx.DrawImage(toggle, GetZoomedRect(header.ToggleRect));
            if (header.FullImage != null)
            {
                gfx.DrawImage(header.FullImage, GetZoomedRect(header.ImageRect));
            }
            // A header's caption is its ImageLocation, left-aligned.
            DrawCaption(gfx, header.ImageLocation, header.TextRect, StringAlignment.Near);
        }

        protected virtual void PaintItem(Graphics gfx, CrystalImageItem item)
        {
            Rectangle imageRect = GetZoomedRect(item.ImageRect);
            // Passed by ref, so the call may hand back a different item; the rest of the method
            // uses that one.
            Image thumb = GridController.GetOptimizedThumbnailImage(ref item);
            if (thumb != null)
            {
                // The thumbnail is scaled by the zoom and centred in the image rect: a rect 100
                // wide and a thumbnail 60 wide at zoom 1 give an offset of 20.
                Size thumbSize = new Size((int)(thumb.Width * _zoomFactor), (int)(thumb.Height * _zoomFactor));
                Point thumbLocation = new Point(imageRect.X + (imageRect.Width - thumbSize.Width) / 2,
                    imageRect.Y + (imageRect.Height - thumbSize.Height) / 2);
                gfx.DrawImage(thumb, new Rectangle(thumbLocation, thumbSize));
            }
            // Selection overrides the item's border colour; the pen width is not zoomed.
            using (Pen borderPen = new Pen(item.Selected ? SystemColors.Highlight : item.BorderColor, BorderWidth))
            {
                gfx.DrawRectangle(borderPen, GetZoomedRect(item.BorderRect));
            }
            if (ShowText)
            {
                DrawCaption(gfx, item.DisplayName, item.TextRect, StringAlignment.Center);
            }
        }

        private void DrawCaption(Graphics gfx, string text, Rectangle textRect, StringAlignment alignment)
        {
            // NoWrap with ellipsis trimming keeps a caption on one line inside its rect.
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            using (Brush textBrush = new SolidBrush(ForeColor))
            {
                format.Alignment = alignment;
                format.Trimming = StringTrimming.EllipsisCharacter;
                // Only the rectangle is zoomed; the font keeps its size, which TextHeight allows
                // for.
                gfx.DrawString(text, Font, textBrush, GetZoomedRect(textRect), format);
            }
        }
        #endregion
    }
}
