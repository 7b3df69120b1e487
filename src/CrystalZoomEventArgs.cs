/*
 * Carries a zoom change's direction, size mode and current scale as public fields, which the only
 * constructor sets.
 */
using System;
using System.Windows.Forms;

namespace Alletor.Crystal.Controls
{
    public class CrystalZoomEventArgs : EventArgs
    {
        public SizeMode CurrentSizeMode;
        public float CurrentZoomScale;
        public bool ZoomMagnify;

        /// <summary>
        /// Arguments come in a different order from the fields: the magnify flag is first.
        /// </summary>
        public CrystalZoomEventArgs(bool magnify, SizeMode sizeMode, float currentScale)
        {
            this.CurrentSizeMode = sizeMode; 
            this.CurrentZoomScale = currentScale;
            this.ZoomMagnify = magnify;
        }
    }
}
