using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alletor.Tools;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Joins a collector, a grid view and a picture show: the image selected in the grid is
    /// displayed in the show, the arrow keys walk the images and a slide show selects them in
    /// turn.
    /// </summary>
    public class CrystalPictureShowController
    {
        private CrystalPictureShow _pictureShow = null;
        private CrystalImageGridView _gridView = null;
        private Timer _slideShowTimer = new Timer();
        private List<int> _slideShowOrder = new List<int>();
        private int _slideShowPosition = 0;
        private delegate void InitInitialImageDelegate(int imageIndex, bool forceDisplay);

        /// <summary>
        /// Raised after the displayed image changes
        /// </summary>
        public event EventHandler DisplayUpdated;

        #region Public Properties
        public CrystalPictureShow PictureShow
        {
            get { return _pictureShow; }
            set
            {
                _pictureShow = value;
                if (_pictureShow != null)
                {
                    _pictureShow.Controller = this;
                }
            }
        }

        /// <summary>
        /// The grid whose selected image is displayed
        /// </summary>
        public CrystalImageGridView GridView
        {
            get { return _gridView; }
            set
            {
                if (_gridView != null)
                {
                    _gridView.ImageSelected -= new EventHandler(GridView_ImageSelected);
                }
                _gridView = value;
                if (_gridView != null)
                {
                    _gridView.ImageSelected += new EventHandler(GridView_ImageSelected);
                }
            }
        }

        /// <summary>
        /// The form that shows the images; it owns the wait form
        /// </summary>
        public Form ImageForm { get; set; }

        public CrystalCollector Collector { get; protected set; }

        public CrystalImageItem CurrentImage { get; protected set; }

        public CrystalViewMode CurrentViewMode { get; set; } = CrystalViewMode.NormalView;

        public CrystalSlideShowOptions SlideShowOptions { get; set; } = new CrystalSlideShowOptions();

        public bool IsSlideShowRunning
        {
            get { return _slideShowTimer.Enabled; }
        }
        #endregion

        public CrystalPictureShowController()
        {
            _slideShowTimer.Tick += new EventHandler(SlideShowTimer_Tick);
        }

        #region Collecting
        public virtual CrystalCollector CreateCollector(string sourcePath)
        {
            return CrystalCollectorFactory.DefaultFactory.CreateCollector(sourcePath);
        }

        /// <summary>
        /// Collects the images of a folder or archive into the grid and shows the first one.
        /// </summary>
        public virtual bool InitCollector(string sourcePath)
        {
            StopThumbnailer();
            Collector = CreateCollector(sourcePath);
            Collector.SetupView(GridView);
            Collector.ThumbnailComplete += new EventHandler(Collector_ThumbnailComplete);
            if (Collector.CollectImages())
            {
                InitInitialImage(0, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the first image at or after imageIndex, which displays it; forceDisplay displays
        /// it again even when it is the current image. With no image there, the show is cleared.
        /// </summary>
        public void InitInitialImage(int imageIndex, bool forceDisplay)
        {
            if (PictureShow != null && PictureShow.InvokeRequired)
            {
                PictureShow.Invoke(new InitInitialImageDelegate(InitInitialImage), imageIndex, forceDisplay);
                return;
            }
            if (Collector == null || GridView == null)
            {
                return;
            }
            int index = Collector.GridModel.NextNonHeaderIndex(imageIndex);
            if (index < 0)
            {
                SetNullImage();
                return;
            }
            if (forceDisplay)
            {
                CurrentImage = null;
            }
            GridView.SelectImage(Collector.GridModel[index]);
        }

        public void StopThumbnailer()
        {
            if (Collector != null)
            {
                Collector.StopCollection();
            }
        }

        private void Collector_ThumbnailComplete(object sender, EventArgs e)
        {
            ThumbnailingComplete();
        }

        protected virtual void ThumbnailingComplete()
        {
            if (Collector != null)
            {
                Collector.InvalidateImageGridViews();
            }
        }
        #endregion

        #region Display
        private void GridView_ImageSelected(object sender, EventArgs e)
        {
            DisplayImage(((CrystalImageSelectEventArgs)e).selectedImage);
        }

        /// <summary>
        /// Shows the item's image; a null or unselected item clears the show and gives false.
        /// </summary>
        public virtual bool DisplayImage(CrystalImageItem imageItem)
        {
            if (imageItem == null || !imageItem.Selected)
            {
                SetNullImage();
                UpdateDisplaySubscribers();
                return false;
            }
            Image fullImage;
            // the thumbnail pass loads into the same item; the lock keeps this load's bitmap
            lock (imageItem)
            {
                Collector.LoadImage(ref imageItem);
                fullImage = imageItem.FullImage;
            }
            PictureShow.SetImageInfo(new CrystalImageDisplayInfo(fullImage, imageItem.DisplayName));
            CurrentImage = imageItem;
            UpdateDisplaySubscribers();
            return true;
        }

        public void UpdateDisplaySubscribers()
        {
            if (DisplayUpdated != null)
            {
                EventNotifier.UpdateSubscribers(DisplayUpdated, EventArgs.Empty, this);
            }
        }

        public void SetNullImage()
        {
            CurrentImage = null;
            PictureShow.Image = null;
        }

        public void SetFitImage()
        {
            PictureShow.ImageSizeMode = SizeMode.RatioStretch;
        }

        public virtual void FullScreenMode()
        {
            CurrentViewMode = CrystalViewMode.FullScreenView;
            SetFitImage();
        }

        /// <summary>
        /// The model index of the selected item, -1 when none is
        /// </summary>
        public int GetSelectedItemIndex()
        {
            if (Collector == null || Collector.GridModel.CrystalImageList == null)
            {
                return -1;
            }
            return Collector.GridModel.CrystalImageList.FindIndex(item => item.Selected);
        }
        #endregion

        #region Keys and Slide Show
        /// <summary>
        /// Right selects the next image and Left the previous one; past either end the current
        /// image is shown again.
        /// </summary>
        public virtual void ProcessKey(Keys keyData)
        {
            if (Collector == null || (keyData != Keys.Right && keyData != Keys.Left))
            {
                return;
            }
            int index = GetSelectedItemIndex();
            int newIndex = keyData == Keys.Right ? Collector.GridModel.NextNonHeaderIndex(index + 1)
                : Collector.GridModel.PrevNonHeaderIndex(index - 1);
            if (newIndex < 0)
            {
                InitInitialImage(Math.Max(index, 0), true);
            }
            else
            {
                GridView.SelectImage(Collector.GridModel[newIndex]);
            }
        }

        /// <summary>
        /// Selects the next image every ImageIntervalTime seconds, in shuffled order in ShuffleMode.
        /// </summary>
        public void StartSlideShow()
        {
            if (Collector == null || Collector.GridModel.Count == 0)
            {
                return;
            }
            int count = Collector.GridModel.Count;
            if (SlideShowOptions.ShuffleMode)
            {
                _slideShowOrder = CrystalTools.GenerateRandomIntList(0, count);
                _slideShowPosition = 0;
            }
            else
            {
                _slideShowOrder = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    _slideShowOrder.Add(i);
                }
                _slideShowPosition = GetSelectedItemIndex() + 1;
            }
            _slideShowTimer.Interval = Math.Max(1, (int)(SlideShowOptions.ImageIntervalTime * 1000));
            _slideShowTimer.Start();
        }

        public void StopSlideShow()
        {
            _slideShowTimer.Stop();
        }

        private void SlideShowTimer_Tick(object sender, EventArgs e)
        {
            for (int tries = 0; tries <= _slideShowOrder.Count; tries++)
            {
                if (_slideShowPosition >= _slideShowOrder.Count)
                {
                    if (!SlideShowOptions.RepeatMode)
                    {
                        break;
                    }
                    _slideShowPosition = 0;
                }
                int index = _slideShowOrder[_slideShowPosition++];
                if (index < Collector.GridModel.Count && !(Collector.GridModel[index] is CrystalGroupItem))
                {
                    GridView.SelectImage(Collector.GridModel[index]);
                    return;
                }
            }
            StopSlideShow();
        }
        #endregion
    }
}
