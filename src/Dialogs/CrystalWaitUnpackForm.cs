/*
 * A small fixed dialog that names the archive being unpacked, shows a progress bar and offers a
 * Cancel button. Setting ImageName rewrites the label; StartShow and EndShow switch the bar
 * between a running marquee and a still bar. Cancel only raises UnpackTerminated: the form neither
 * closes nor hides itself, so whoever subscribes decides how the wait ends and when to call
 * EndShow.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Alletor.Crystal.Controls.Dialogs
{
    /// <summary>
    /// Says which archive is being unpacked, with a progress display and a Cancel button.
    /// </summary>
    [DesignerCategory("code")]
    [ToolboxItem(false)]
    public class CrystalWaitUnpackForm : Form, ICrystalWaitUnpack
    {
        private Label _messageLabel = new Label();
        private ProgressBar _progressBar = new ProgressBar();
        private Button _cancelButton = new Button();
        private string _imageName = string.Empty;

        /// <summary>
        /// Raised only from the Cancel button's click handler.
        /// </summary>
        public event EventHandler UnpackTerminated;

        /// <summary>
        /// Name of the archive being unpacked
        /// </summary>
        public string ImageName
        {
            get { return _imageName; }
            set
            {
                _imageName = value;
                // The label follows every set; a null name formats as empty, giving "Unpacking
                // ...".
                _messageLabel.Text = String.Format("Unpacking {0}...", value);
            }
        }

        public CrystalWaitUnpackForm()
        {
            Text = "Unpacking";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Without a control box the title bar has no close button, so Cancel is the form's
            // only way of ending the wait.
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 100);

            // The three controls are stacked down the 300 by 100 client area; the button's left
            // edge of 110 plus half its width of 80 puts its centre at 150, the middle.
            _messageLabel.SetBounds(10, 10, 280, 20);
            _progressBar.SetBounds(10, 35, 280, 20);
            _cancelButton.SetBounds(110, 65, 80, 25);
            _cancelButton.Text = "Cancel";
            _cancelButton.Click += new EventHandler(CancelButton_Click);
            Controls.AddRange(new Control[] { _messageLabel, _progressBar, _cancelButton });
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // With no subscriber a click does nothing.
            if (UnpackTerminated != null)
            {
                UnpackTerminated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts the progress display
        /// </summary>
        public void StartShow()
        {
            // A marquee runs without a value, and this form never sets one.
            _progressBar.Style = ProgressBarStyle.Marquee;
            _progressBar.MarqueeAnimationSpeed = 30;
        }

        /// <summary>
        /// Stops the progress display
        /// </summary>
        public void EndShow()
        {
            // Blocks at speed 0 stop the animation and show the bar's Value, which stays at its
            // default of 0.
            _progressBar.Style = ProgressBarStyle.Blocks;
            _progressBar.MarqueeAnimationSpeed = 0;
        }
    }
}
