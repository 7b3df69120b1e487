using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Small tool window holding a CrystalPictureTracker. Closing it only hides it, so its picture
    /// box can show it again.
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(false)]
    public class CrystalTrackerForm : Form
    {
        /// <summary>
        /// Raised when the user closes the window
        /// </summary>
        public event EventHandler StopPictureTracking;

        public CrystalPictureTracker Tracker { get; private set; }

        public CrystalTrackerForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(160, 120);
            Tracker = new CrystalPictureTracker();
            Tracker.Dock = DockStyle.Fill;
            Controls.Add(Tracker);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            e.Cancel = true;
            Hide();
            if (StopPictureTracking != null)
            {
                StopPictureTracking(this, EventArgs.Empty);
            }
            Tracker.OnPictureTrackerClosed();
        }
    }
}
