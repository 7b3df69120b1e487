using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// A scrollable control whose background is a linear gradient from Color1 to Color2 at
    /// ColorAngle.
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(false)]
    public class CrystalGradientControl : CrystalControl
    {
        private Color _color1 = SystemColors.Control;
        private Color _color2 = SystemColors.ControlDark;
        private float _colorAngle = 90.0f;

        #region Public Properties
        /// <summary>
        /// The gradient's start colour
        /// </summary>
        [Category("Appearance")]
        public Color Color1
        {
            get { return _color1; }
            set
            {
                _color1 = value;
                RedrawControl();
            }
        }

        /// <summary>
        /// The gradient's end colour
        /// </summary>
        [Category("Appearance")]
        public Color Color2
        {
            get { return _color2; }
            set
            {
                _color2 = value;
                RedrawControl();
            }
        }

        /// <summary>
        /// The gradient's angle in degrees
        /// </summary>
        [Category("Appearance")]
        public float ColorAngle
        {
            get { return _colorAngle; }
            set
            {
                _colorAngle = value;
                RedrawControl();
            }
        }
        #endregion

        #region Painting
        /// <summary>
        /// Repaints the whole control
        /// </summary>
        public void RedrawControl()
        {
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ClientRectangle.Width < 1 || ClientRectangle.Height < 1)
            {
                return;
            }
            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, _color1, _color2, _colorAngle))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
        }
        #endregion
    }
}
