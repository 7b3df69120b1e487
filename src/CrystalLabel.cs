using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Simple class for drawing text
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(Label))]
    public class CrystalLabel : CrystalGradientControl
    {
        public CrystalLabel()
        {
            // Same value as SetDefaultSize, which the constructor does not call.
            this.Size = new Size(70, 13);

            // this control uses double-buffering, all painting must be handled here
            this.SetStyle(
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw | 
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, 
                true
                );
        }

        /// <summary>
        /// Sets the default size for this control
        /// </summary>
        protected virtual void SetDefaultSize()
        {
            this.Size = new Size(70, 13);
        }

        /// <summary>
        /// Gets called when this control's text has changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(EventArgs e)
        {
            // The label resizes itself to fit its text, so any size set before the text or font
            // changes is overwritten.
            this.Size = TextRenderer.MeasureText(this.Text, this.Font);
            RedrawControl();

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Gets called when this control's font has changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            // Font changes remeasure the same way, keeping the size tied to the current text and
            // font.
            this.Size = TextRenderer.MeasureText(this.Text, this.Font);
            RedrawControl();

            base.OnFontChanged(e);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Rectangle drawingRect = new Rectangle(0, 0, this.Width, this.Height); // where to draw the text

            // The background argument is transparent, so only the text is drawn here and the
            // background comes from the base paint.
            TextRenderer.DrawText(pe.Graphics, this.Text, this.Font, drawingRect, this.ForeColor, Color.Transparent);

            base.OnPaint(pe);
        }
    }
}
