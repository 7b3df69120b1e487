using System.ComponentModel;
using System.Windows.Forms;

namespace Alletor.Crystal.Controls
{
    ///<summary>Summary description for CrystalControl.</summary>
    [System.ComponentModel.DesignerCategory("code")]
    [System.ComponentModel.ToolboxItem(false)]
    public class CrystalControl : System.Windows.Forms.ScrollableControl
    {
        // Required designer variable.
        private Container components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on explicit disposal. The base class is disposed
            // in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
