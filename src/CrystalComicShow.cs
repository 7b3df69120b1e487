using System;
using System.Drawing;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    #region CrystalComicShow

    [System.ComponentModel.DesignerCategory("code")]
    [System.ComponentModel.ToolboxItem(true)]
    [System.Drawing.ToolboxBitmap(typeof(resfinder), "CrystalToolkit.Resources.pictureshowicon.png")]
    public class CrystalComicShow : CrystalPictureShow
    {
        #region Member Variables

        /// <summary>
        /// The counter is compared before it is incremented, so a page turns on the sixth wheel
        /// notch at the scroll edge (compared values 0 through 4 fail, 5 &gt; 4 passes). SetLayout
        /// resets the counter, and both scroll directions share it.
        /// </summary>
        const int _wheelScrollThreshold = 4;
        int _timerPageDisplayCounter = 0;
        int _wheelScrollCounter = 0;
        bool _showPageCaption = true;
        /// <summary>
        /// Runs only while a caption is showing. ActivatePageCaption sets its interval to 1000 ms.
        /// </summary>
        Timer _timerWipeCaption = new Timer();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the page number caption.
        /// </summary>
        /// <value>The page number caption.</value>
        public String PageNumberCaption { get; set; } = string.Empty;


        /// <summary>
        /// Gets or sets the comic book display options.
        /// </summary>
        /// <value>The comic book display options.</value>
        public CDisplayOptions ComicBookDisplayOptions { get; set; } = new CDisplayOptions();

        #endregion
        
        #region Constructor

        public CrystalComicShow()
        {
            // The timer starts disabled and is enabled only by ActivatePageCaption.
            _timerWipeCaption.Tick += new EventHandler(_timerWipeCaption_Tick);
            _timerWipeCaption.Enabled = false;
            Disposed += (sender, e) => _timerWipeCaption.Dispose();
        }

        #endregion
        #region C-Display and Special Caption Display
        /// <summary>
        /// Handle Timer Tick. Used for fading the display caption
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _timerWipeCaption_Tick(object sender, EventArgs e)
        {
            // At 1000 ms per tick the caption hides on the sixth tick, about six seconds after it
            // was activated.
            _timerPageDisplayCounter++;
            if (_timerPageDisplayCounter > 5)
            {
                // Stopping the timer ends the ticks until the next page. Invalidate repaints so
                // the caption disappears without waiting for another paint.
                _timerWipeCaption.Enabled = false;
                _showPageCaption = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Activates the page caption.
        /// </summary>
        protected void ActivatePageCaption()
        {
            _showPageCaption = true;
            // Restarting the count gives every page the full display time, even if the previous
            // caption had not yet expired.
            _timerPageDisplayCounter = 0;
            _timerWipeCaption.Interval = 1000;
            _timerWipeCaption.Enabled = true;
        }

        /// <summary>
        /// Check if C-Display image mode is in use (usually comic book reading)
        /// </summary>
        /// <returns></returns>
        public bool IsCDisplay()
        {
            return (ImageSizeMode == SizeMode.CDisplay);
        }

        /// <summary>
        /// Calculations for C-Display mode - but assumes image size has been set earlier
        /// </summary>
        /// <param name="imageDisplayInfo"></param>
        protected void CDisplayMode(ref CrystalImageDisplayInfo imageDisplayInfo)
        {
            // With no image, imageDisplayInfo is left unchanged, so its size and zoom stay as they
            // were.
            if (Image == null)
            {
                return;
            }
            //Find Height to fit
            int drawWidth = 0;
            int drawHeight = 0;
            if (ComicBookDisplayOptions.FitWidth)
            {
                // Fit width passes the control's Width as the bounding width and keeps the image's
                // own height as the bounding height.
                CrystalTools.GetImageRatio(Width, imageDisplayInfo.DisplayImage.Height,
                    imageDisplayInfo.DisplayImage.Width, imageDisplayInfo.DisplayImage.Height,
                    ref drawWidth, ref drawHeight);
            }
            else
            {
                // The bounding box equals the image's own size.
                CrystalTools.GetImageRatio(imageDisplayInfo.DisplayImage.Width, imageDisplayInfo.DisplayImage.Height,
                    imageDisplayInfo.DisplayImage.Width, imageDisplayInfo.DisplayImage.Height,
                    ref drawWidth, ref drawHeight);
            }
            imageDisplayInfo.imageRect.Size = new Size(drawWidth, drawHeight);

            //New way to set zoom to ratio of new size to old size of drawing
            //use co-efficent conversion to more easily align values
            // Float, so the ratio is not an integer division, which would give 0 for 1000 / 2000.
            float imageWidthf = imageDisplayInfo.DisplayImage.Width;

            // Zoom is the drawn width over the image width, capped at 1 so a page is never
            // enlarged. For example, 1000 / 2000 gives 0.5, and 2400 / 1200 gives 2.0, which is
            // capped to 1.0.
            float zoomScale = imageDisplayInfo.imageRect.Width / imageWidthf;
            if (zoomScale > 1.0f)
            {
                zoomScale = 1.0f;
            }
            imageDisplayInfo.zoomScale = zoomScale;
            // Lets a page taller than the control scroll vertically.
            AutoScroll = true;
        }

        /// <summary>
        /// Set correct layout for C-Display
        /// </summary>
        public override void SetLayout()
        {
            if (Image != null && IsCDisplay())
            {
                // CDisplayMode must run first because it produces the zoomScale copied into _zoom,
                // which centering and the scale factor then use.
                CDisplayMode(ref _mainImageInfo);
                _zoom = _mainImageInfo.zoomScale;
                CalcCenterImage(ref _mainImageInfo);
                UpdateScaleFactor(_mainImageInfo);
                ActivatePageCaption();
                // A new page needs the full wheel threshold again before it turns.
                _wheelScrollCounter = 0;
                Invalidate();
                // Returning here skips the base layout, which would otherwise replace the
                // C-Display sizing.
                return;
            }
            base.SetLayout();
        }

        #endregion
        #region Custom Draw

        /// <summary>
        /// Draws the page caption (Page 1/40) on both C-Display and full screen mode
        /// </summary>
        /// <param name="gfx">The GFX.</param>
        protected virtual void DrawPageNumberCaption(Graphics gfx)
        {
            if (_mainImageInfo.DisplayImage == null)
            {
                return;
            }
            if (PageNumberCaption == String.Empty || !_showPageCaption)
            {
                return;
            }
            // The caption occupies a 50 by 50 box at the bottom right of the client area.
            int drawSize = 50;
            int startDrawHere = ClientRectangle.Width - drawSize;
            int startDrawVert = ClientRectangle.Height - drawSize;

            Rectangle txtRect = new Rectangle(startDrawHere, startDrawVert, drawSize, drawSize);
            //GetBack the color
            Color origColor = Color2;
            Bitmap thisBmp = new Bitmap(_mainImageInfo.DisplayImage);
            // The pixel at the box's top-left corner is read only when that position lies within
            // the image's pixel bounds. Otherwise the caption is based on Color2.
            if (startDrawHere >= 0 && startDrawVert >= 0
                && startDrawHere < _mainImageInfo.DisplayImage.Width
                && startDrawVert < _mainImageInfo.DisplayImage.Height)
            {
                origColor = thisBmp.GetPixel(startDrawHere, startDrawVert);
            }
            thisBmp.Dispose();
            // The inverted color keeps the caption readable against what lies under it.
            Color pgColor = CrystalTools.InvertColor(origColor);
            StringFormat strFmt = new StringFormat(StringFormatFlags.NoWrap);
            strFmt.Alignment = StringAlignment.Center;
            strFmt.Trimming = StringTrimming.EllipsisCharacter;

            FontFamily captionFamily = new FontFamily("Arial");
            Font captionFont = new Font(captionFamily, 11, FontStyle.Bold);
            Brush txtBrush = new SolidBrush(pgColor);
            // An identity transform places the caption in client coordinates, whatever scroll or
            // zoom transform the Graphics already carries.
            gfx.ResetTransform();
            gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            gfx.DrawString(PageNumberCaption, captionFont, txtBrush, txtRect, strFmt);
            txtBrush.Dispose();
            captionFont.Dispose();
            captionFamily.Dispose();
            strFmt.Dispose();
        }

        /// <summary>
        /// Handle Paint. Use for custom drawing
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // No page caption is drawn during a slide show.
            if (!InSlideShowMode())
            {
                DrawPageNumberCaption(e.Graphics);
            }
        }
        #endregion
        #region Scrolling and Movement

        /// <summary>
        /// Handle Scroll Event
        /// </summary>
        /// <param name="se">The <see cref="System.Windows.Forms.ScrollEventArgs"/> instance containing the event data.</param>
        protected override void OnScroll(ScrollEventArgs se)
        {
            // Scrolling hides the caption, and the change shows on the next paint.
            _showPageCaption = false;
            base.OnScroll(se);
        }

        /// <summary>
        /// Handle Mouse Wheel
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel hides the caption before the page-turn logic runs.
            _showPageCaption = false;
            base.OnMouseWheel(e);
            if (!IsCDisplay())
            {
                return;
            }
            bool goingDown = e.Delta < 0;
            bool goingUp = e.Delta > 0;

            //if at bottom of scroll bar, then increment the mouse wheel
            if (goingDown && (VerticalScroll.Value + VerticalScroll.LargeChange) >= VerticalScroll.Maximum)
            {
                //threshold value
                if (_wheelScrollCounter++ > _wheelScrollThreshold)
                {
                    // Right advances to the next page. Left goes back to the previous page.
                    ProcessKeyInController(Keys.Right);
                }
            }
            else if (goingUp && VerticalScroll.Value <= VerticalScroll.Minimum)
            {
                if (_wheelScrollCounter++ > _wheelScrollThreshold)
                {
                    ProcessKeyInController(Keys.Left);
                }
            }
        }
        /// <summary>
        /// Gets the horiz change.
        /// </summary>
        /// <returns></returns>
        protected override int GetHorizChange()
        {
            // Each step moves ten times the scroll bar's small change.
            return HorizontalScroll.SmallChange * 10;
        }

        /// <summary>
        /// Gets the vert change.
        /// </summary>
        /// <returns></returns>
        protected override int GetVertChange()
        {
            // Each step moves ten times the scroll bar's small change.
            return VerticalScroll.SmallChange * 10;
        }

        /// <summary>
        /// Processes the key in controller.
        /// </summary>
        /// <param name="keyData">The key data.</param>
        protected override void ProcessKeyInController(Keys keyData)
        {
            
            if (IsCDisplay())
            {
                if (keyData == Keys.Right)
                {
                    //cheap way to invalidate the image in C Display - pretend there is no image
                    Image = null;
                }
                base.ProcessKeyInController(keyData);


                // Going back shows the previous page scrolled to its bottom, so reading upward
                // continues without a jump.
                if (keyData == Keys.Left)
                {
                    //Scroll to bottom
                    Point startScroll = new Point(0, _mainImageInfo.imageRect.Height);
                    SetScrollPos(startScroll);
                }
                //Scroll to top
                else if (keyData == Keys.Right)
                {
                    // A new page starts at its top.
                    Point startScroll = new Point(0, 0);
                    SetScrollPos(startScroll);
                }
            }
            else
            {
                base.ProcessKeyInController(keyData);
            }
        }
        #endregion


        #region Public Interface


        /// <summary>
        /// Processes a command key.
        /// </summary>
        /// <param name="msg">A <see cref="T:System.Windows.Forms.Message"/>, passed by reference, that represents the Win32 message to process.</param>
        /// <param name="keyData">One of the <see cref="T:System.Windows.Forms.Keys"/> values that represents the key to process-</param>
        /// <returns>
        /// true if the character was processed by the control; otherwise, false.
        /// </returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Any command key hides the caption before the base class handles the key.
            _showPageCaption = false;
            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion
    }
    #endregion

}
