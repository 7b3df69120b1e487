using System;
using System.Drawing;
using System.Windows.Forms;
using Alletor.Tools;
using Alletor.Crystal.Tools;
namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// An extended Crystal Picture Show Controller to add comic book support
    /// </summary>
    public class CrystalComicShowController : CrystalPictureShowController
    {
        /// <summary>
        /// Only CreateCollector sets this. FullScreenMode uses it to choose between C-Display and
        /// fit.
        /// </summary>
        bool _comicBookMode = false;
        int _unpackTotal = 0;
        private delegate void HideUnpackFormDelegate();

        /// <summary>
        /// Event to indicate unpack started and is complete enough to display first image - 
        /// set delayed display mode to C-Display. Used with ICrystalCompressedCollector collections
        /// </summary>
        public event EventHandler CDisplayModeReady;

        /// <summary>
        /// Gets or sets the wait unpack form.
        /// </summary>
        /// <value>The wait form.</value>
        public Form WaitUnpackForm { get; set; }

        /// <summary>
        /// Gets the comic show type of CrystalPictureShow
        /// </summary>
        /// <value>The comic control.</value>
        public CrystalComicShow ComicShow
        {
            get
            {
                return (CrystalComicShow)PictureShow;
            }
        }

        /// <summary>
        /// Creates the collector based on what is passed in.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <returns></returns>
        public override CrystalCollector CreateCollector(string sourcePath)
        {
            //cleanup before creating another
            if (Collector != null)
            {
                // Detaches from the old collector so its unpack updates are not counted for the
                // new source.
                Collector.ImageUpdated -= new EventHandler(ImageUnpacked);
            }

            CrystalCollector collector = CrystalCollectorFactory.DefaultFactory.CreateCollector(sourcePath);
            if (collector is ICrystalCompressedCollector)
            {
                // The count restarts for each compressed source. Only compressed collectors feed
                // ImageUnpacked.
                _unpackTotal = 0;
                collector.ImageUpdated += new EventHandler(ImageUnpacked);
                _comicBookMode = true;
            }
            else
            {
                _comicBookMode = false;
            }
            return collector;
        }

        /// <summary>
        /// Used to delay the display mode - notify subscribers via event if needed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ImageUnpacked(Object sender, EventArgs e)
        {
            // Without subscribers, updates are ignored and the count does not advance.
            if (CDisplayModeReady != null)
            {
                // Pre-increment, so the only fire is on the fourth update. Later updates leave
                // the reader's page alone.
                if (++_unpackTotal == 4)
                {
                    //Init to display corrent mode only after unpack finished
                    InitInitialImage(0, true);
                    EventNotifier.UpdateSubscribers(CDisplayModeReady, e, sender);
                }
            }
        }

        /// <summary>
        /// Initializes the collector and display unpack form if necessary
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <returns></returns>
        public override bool InitCollector(string sourcePath)
        {
            // The unpack form is shown only when the base class accepted the source.
            if (base.InitCollector(sourcePath))
            {
                if (Collector is ICrystalCompressedCollector)
                {
                    ShowUnpackForm(sourcePath);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the CDisplay.
        /// </summary>
        private void SetCDisplayImage()
        {
            PictureShow.ImageSizeMode = SizeMode.CDisplay;
        }

        /// <summary>
        /// Set to full screen mode. In Comic Mode set C-Display size mode, otherwise fit the image.
        /// </summary>
        public override void FullScreenMode()
        {
            // The view mode is set before the size mode, so later display code sees full screen.
            CurrentViewMode = CrystalViewMode.FullScreenView;
            
            if (_comicBookMode)
            {
                SetCDisplayImage();
                
            }
            else
            {
                SetFitImage();
            }
            //Setting to 0,0 but setlayout in paint does not seem to reflect change
            ComicShow.SetScrollPos(new Point(0, 0));
        }


        /// <summary>
        /// Overriden from base to do special displaying (like page number captions in full screen) if necessary
        /// </summary>
        /// <param name="imageItem">The image item.</param>
        /// <returns></returns>
        public override bool DisplayImage(CrystalImageItem imageItem)
        {
            // A missing or unselected item clears the display, still notifies subscribers, and
            // returns false.
            if (imageItem == null || imageItem.Selected == false)
            {
                SetNullImage();
                UpdateDisplaySubscribers();
                return false;
            }
            // Requesting the item already shown does nothing and returns false.
            if (imageItem != CurrentImage)
            {
                //Update Page Count for C-Display Controls
                if (ComicShow.IsCDisplay()
                    && CurrentViewMode == CrystalViewMode.FullScreenView)
                {
                    // The page caption is only set in C-Display full screen. Elsewhere the
                    // previous caption text is kept.
                    ComicShow.PageNumberCaption = CrystalTools.GetPageString(GetSelectedItemIndex(), Collector.GridModel.Count);
                }
                return base.DisplayImage(imageItem);
            }
            return false;
        }
        #region Unpack Code

        /// <summary>
        /// Gets the unpack form.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private Form GetUnpackForm(String fileName)
        {
            // The is-test is also false for null. Any other form is returned without being
            // configured.
            if (WaitUnpackForm != null && WaitUnpackForm is ICrystalWaitUnpack)
            {
                ICrystalWaitUnpack unpackCtrl = (ICrystalWaitUnpack)WaitUnpackForm;
                unpackCtrl.UnpackTerminated -= new EventHandler(WaitUnpackForm_UnpackTerminated);
                unpackCtrl.UnpackTerminated += new EventHandler(WaitUnpackForm_UnpackTerminated);
                unpackCtrl.ImageName = System.IO.Path.GetFileName(fileName);
                unpackCtrl.StartShow();
            }
            return WaitUnpackForm;
        }

        /// <summary>
        /// Waits the unpack form_ unpack terminated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void WaitUnpackForm_UnpackTerminated(object sender, EventArgs e)
        {
            HideUnpackForm();
            StopThumbnailer();
        }

        /// <summary>
        /// Shows the unpack form.
        /// </summary>
        private void ShowUnpackForm(String fileName)
        {
            Form frm = GetUnpackForm(fileName);
            if (frm != null)
            {
                // Manual placement is required for Location to take effect. The form appears 30
                // pixels right of and below ImageForm's corner, owned by ImageForm.
                frm.StartPosition = FormStartPosition.Manual;
                Point loc = ImageForm.Location;
                loc.X += 30;
                loc.Y += 30;
                frm.Location = loc;
                frm.Show(ImageForm);
            }
            

        }
        /// <summary>
        /// Hides the unpack form.
        /// </summary>
        private void HideUnpackForm()
        {
            if (WaitUnpackForm != null)
            {
                // When called from a thread other than the form's, the call is marshalled to the
                // form's thread. There InvokeRequired is false, so the first branch runs.
                if (!WaitUnpackForm.InvokeRequired)
                {
                    if (WaitUnpackForm is ICrystalWaitUnpack)
                    {
                        ((ICrystalWaitUnpack)WaitUnpackForm).EndShow();
                    }
                    WaitUnpackForm.Hide();
                }
                else
                {
                    WaitUnpackForm.Invoke(new HideUnpackFormDelegate(HideUnpackForm));
                }
            }
        }

        /// <summary>
        /// Handle Thumbnailing Completion
        /// </summary>
        protected override void ThumbnailingComplete()
        {
            // The base completion runs first, then the wait form is hidden.
            base.ThumbnailingComplete();
            HideUnpackForm();
        }
        #endregion
    }
}
