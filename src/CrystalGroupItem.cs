using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Alletor.Crystal.Tools;
using Alletor.Crystal.Controls.Dialogs;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// CrystalGroupItem is used to group Items into Groups in a virtual grid
    /// for collapse and expansion.    
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalGroupItem : CrystalImageItem
    {
        /// <summary>
        /// The list starts empty and is never null unless a caller assigns null.
        /// </summary>
        private List<CrystalImageItem> _crystalImageList = new List<CrystalImageItem>();
        #region Public Properties
        /// <summary>
        /// True if group is collapsed
        /// </summary>
        public bool Collapsed
        {
            get;
            set;
        }

        /// <summary>
        /// Contact list of items, which comprise the group
        /// </summary>
        public List<CrystalImageItem> CrystalImageList
        {
            get
            {
                return _crystalImageList;
            }
            set
            {
                // Assigning a list takes ownership of its items: each one is reparented to this
                // group, and Dispose later disposes them.
                _crystalImageList = value;
                if (_crystalImageList == null)
                {
                    return;
                }
                foreach (CrystalImageItem item in _crystalImageList)
                {
                    item.Parent = this;
                }
            } // set
        }

        /// <summary>
        /// The rectange within the header where the toggle resides
        /// </summary>
        private Rectangle _toggleRect;
        public Rectangle ToggleRect
        {
            get
            {
                return _toggleRect;
            }
            set
            {
                _toggleRect = value;
            }
        } // ToggleRect
        #endregion

        #region Public Methods

        public CrystalGroupItem()
            :
            base()
        {
            // Header items use a fixed name and the folder image from the embedded resources
            // instead of a file on disk.
            ImageName = "Header";
            FullImage = CrystalTools.GetAssemblyImage(Assembly.GetAssembly(typeof(CrystalGroupItem)), CrystalTools.FolderImageName);
        }

        public override void Dispose()
        {
            if (_crystalImageList != null)
            {
                // Disposing a group also disposes every item it holds, so items must not be shared
                // between groups.
                foreach (CrystalImageItem item in _crystalImageList)
                {
                    item.Dispose();
                }
            }
            base.Dispose();
        }

        #endregion

    } // CrystalGroupItem

    /// <summary>
    /// Used to style headers within the gridview
    /// </summary>
    public class CrystalHeaderStyle
    {
        /// <summary>
        /// The default header is 25 by 25.
        /// </summary>
        private Size _headerSize = new Size(25, 25);
        /// <summary>
        /// Header size of header at top of grid indicating for which group items follow
        /// </summary>
        public Size HeaderSize
        {
            get
            {
                return _headerSize;
            }
            set
            {
                _headerSize = value;
            }
        }

        /// <summary>
        /// Image display for a collpased header
        /// </summary>
        public Image CollapsedImage
        {
            get;
            set;
        }

        /// <summary>
        /// Image display for an expanded header
        /// </summary>
        public Image ExpandedImage
        {
            get;
            set;
        }

        public CrystalHeaderStyle()
        {
            // Both toggle images are loaded from this assembly's embedded resources whenever a
            // style is constructed.
            CollapsedImage = CrystalTools.GetAssemblyImage(Assembly.GetAssembly(typeof(CrystalHeaderStyle)), CrystalTools.CollapsedImageName);
            ExpandedImage = CrystalTools.GetAssemblyImage(Assembly.GetAssembly(typeof(CrystalHeaderStyle)), CrystalTools.ExpandedImageName);
        }
    } // CrystalHeaderStyle
} // Alletor.Crystal.Controls
