using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// CrystalPanel - A solid panel with a gradient background
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(Panel))]
    public class CrystalPanel : CrystalGradientControl
    {
        public CrystalPanel()
        {
            // Starts at 100 by 100 pixels until the designer or caller resizes it.
            SetDefaultSize();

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
        protected void SetDefaultSize()
        {
            this.Size = new Size(100, 100);
        }
    }
}
