using System;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using Alletor.Crystal.Controls.Dialogs;

namespace CrystalViewer
{
    /// <summary>
    /// Shows a folder, .zip/.cbz or .rar/.cbr given as the first argument in a thumbnail grid and
    /// a comic show. F11: full screen; F5: slide show; Ctrl+wheel: zoom.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "Crystal Viewer", Width = 1000, Height = 700, KeyPreview = true };
            CrystalComicShow comicShow = new CrystalComicShow { Dock = DockStyle.Fill };
            CrystalImageGridView gridView = new CrystalImageGridView { Dock = DockStyle.Left, Width = 280 };
            form.Controls.Add(comicShow);
            form.Controls.Add(gridView);

            CrystalComicShowController controller = new CrystalComicShowController
            {
                PictureShow = comicShow,
                GridView = gridView,
                ImageForm = form,
                WaitUnpackForm = new CrystalWaitUnpackForm()
            };
            // raised on the thumbnail thread
            controller.CDisplayModeReady += (sender, e) => form.BeginInvoke((MethodInvoker)controller.FullScreenMode);
            comicShow.CrystalZoomEvent += (sender, e) =>
            {
                CrystalZoomEventArgs zoom = (CrystalZoomEventArgs)e;
                // Fitted modes take their zoom from the fit; Scrollable draws ZoomFactor. Normal
                // draws it too and keeps its drag panning.
                comicShow.ImageSizeMode = zoom.CurrentSizeMode == SizeMode.Normal ? SizeMode.Normal : SizeMode.Scrollable;
                comicShow.ZoomFactor = zoom.ZoomMagnify ? zoom.CurrentZoomScale * 1.25f : zoom.CurrentZoomScale / 1.25f;
            };
            form.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.F11)
                {
                    controller.FullScreenMode();
                    form.FormBorderStyle = FormBorderStyle.None;
                    form.WindowState = FormWindowState.Maximized;
                }
                else if (e.KeyCode == Keys.F5 && controller.IsSlideShowRunning)
                {
                    controller.StopSlideShow();
                }
                else if (e.KeyCode == Keys.F5)
                {
                    controller.StartSlideShow();
                }
            };
            form.FormClosing += (sender, e) => controller.StopThumbnailer();
            form.Shown += (sender, e) => controller.InitCollector(args.Length > 0 ? args[0] : null);
            Application.Run(form);
        }
    }
}
