/*
 * Keeps a flat list of image items, lays them out on a virtual grid, and maps scroll or click
 * points back to list positions. AddItem flattens group items by adding each group and then its
 * children, so headers and images share one ordered list. CalculateVirtualGrid walks that list
 * with x/y offsets and a per-row counter passed by ref, storing unzoomed cell, image, border and
 * text rectangles on each item and setting VirtualSize. The hit-test methods read those stored
 * rectangles through the View's zoom, so layout must run before them. ClearModel disposes the
 * items and sets the list to null, which most methods then treat as an empty model.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls {
	/// <summary>
	/// A custom image list for Crystal ListView.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalImageGridModel : IEnumerable<CrystalImageItem>, IDisposable {
		// Virtual gridview size for auto scrollbar derivation
		private Size _virtualSize;

		/// <summary>
		/// Reads the list with no null or range check, so it is only valid for 0..Count-1 while the
		/// list exists.
		/// </summary>
		public CrystalImageItem this[int index] {
			get {
				return this.CrystalImageList[index];
			}
		}
		/// <summary>
		/// Returns 0 both before the first add and after ClearModel has set the list to null.
		/// </summary>
		public int Count {
			get {
				if (CrystalImageList != null) {
					return CrystalImageList.Count;
				}
				return 0;
			}
		}
		public Size VirtualSize {
			get {
				return _virtualSize;
			}
			set {
				_virtualSize = value;
			}
		}
		/// <summary>
		/// Layout and hit testing take every margin, cell size, orientation and zoom value from
		/// this view.
		/// </summary>
		public CrystalImageGridView View { get; set; }
		public List<CrystalImageItem> CrystalImageList { get; private set; }
		/// <summary>
		/// Creates the list on first use, and again after ClearModel has dropped it; both add
		/// methods go through here.
		/// </summary>
		protected List<CrystalImageItem> GetCrystalList() {
            if (CrystalImageList == null) {
				CrystalImageList = new List<CrystalImageItem>();
			}
			return CrystalImageList;
		}
			/// <summary>
			/// Items are appended as given; group children are not expanded here, unlike AddItem.
			/// </summary>
			public void AddList(List<CrystalImageItem> newCrystalList) {
			List<CrystalImageItem> theList = GetCrystalList();
			if (theList != null && newCrystalList != null) {
					foreach (CrystalImageItem newImage in newCrystalList) {
						theList.Add(newImage);
					}
				
			}
		}

		/// <summary>
		/// A group is added before its children, and each child goes through this same method, so
		/// nested groups flatten depth-first: group G holding a and b gives the order G, a, b.
		/// </summary>
		public void AddItem(CrystalImageItem item) {
			List<CrystalImageItem> theList = GetCrystalList();
			if (theList != null && item != null) {
				theList.Add(item);
				if (item is CrystalGroupItem) {
					CrystalGroupItem theParent = (CrystalGroupItem)item;
					foreach (CrystalImageItem p in theParent.CrystalImageList) {
						AddItem(p);
					}
				}
			}
		}
		#region IEnumerable Members

		/// <summary>
		/// With a null list the enumerator's first MoveNext returns false, so enumeration yields
		/// nothing.
		/// </summary>
		public IEnumerator<CrystalImageItem> GetEnumerator() {
			return new CrystalImageEnum(CrystalImageList);
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion
		
		/// <summary>
		/// Example: CellRect (0,0,100,120), border 2, margin 4, text 14, showText gives imageHeight
		/// 120-2-14-4=100, ImageRect (2,2,98,100), BorderRect (0,0,100,102) and TextRect
		/// (0,106,100,14), whose bottom lands exactly at the cell bottom 120.
		/// </summary>
		public virtual void CalculateCellRects(CrystalImageItem theImage, int borderWidth, int textMargin, int textHeight, bool showText) {
			int imageHeight;
			if (showText) {
				imageHeight = theImage.CellRect.Height - borderWidth - textHeight - textMargin;
			} else {
				imageHeight = theImage.CellRect.Height - borderWidth;
			}
			theImage.ImageRect = new Rectangle(theImage.CellRect.X + borderWidth, theImage.CellRect.Y + borderWidth, theImage.CellRect.Width - borderWidth, imageHeight);
			theImage.BorderRect = new Rectangle(theImage.ImageRect.X - borderWidth, theImage.ImageRect.Y - borderWidth, theImage.ImageRect.Width + borderWidth, theImage.ImageRect.Height + borderWidth);
			// text rect is directly underneath border rect
			theImage.TextRect = new Rectangle(theImage.BorderRect.X, theImage.BorderRect.Y + theImage.BorderRect.Height + textMargin, theImage.BorderRect.Width, textHeight);
		}

		#region Protected Image Calcs
		/// <summary>
		/// Both offsets start at GridMargin and the row counter at 0; all three are shared by
		/// reference with every cell calculation that follows.
		/// </summary>
		public virtual void CalculateVirtualGrid() {
			if (CrystalImageList == null || View == null) {
				return;
			}
			int origX = View.GridMargin;
			int origY = View.GridMargin;
			int numImagesWidth = 0;
			CalculateVirtualGridFromList(CrystalImageList, ref origX, ref origY, ref numImagesWidth);
		}
		
		// Recursive method to return all images within a heirarchical list
		protected void CalculateVirtualGridFromList(List<CrystalImageItem> crystalList, ref int xOffset, ref int yOffset, ref int numImagesWidth) {
			// Groups and images advance the same offsets, so each placement depends on everything
			// laid out before it in list order.
			foreach (CrystalImageItem theImage in crystalList) {
				if (theImage is CrystalGroupItem) {
					CalculateGroupCell(ref xOffset, ref yOffset, (CrystalGroupItem) theImage, ref numImagesWidth);
				} else {
					CalculateImageCell(ref xOffset, ref yOffset, theImage, ref numImagesWidth);
				}
			}
			// Horizontal layout is one row, so the width is the final xOffset. Vertical adds one
			// CellHeight to yOffset to cover the last row: with 3 per row, margin 5 and height
			// 100, seven images leave yOffset 205, giving height 305.
			if (View.Orientation == Orientation.Horizontal) {
				_virtualSize = View.CellSize;
				_virtualSize.Width = xOffset;
			} else {
				_virtualSize = new Size(View.DisplayCellsHoriz*View.CellSize.Width, yOffset+View.CellHeight);
			}
		}

			
			// set the image and border rectangles for use by the draw method
		protected virtual void CalculateImageCell(ref int xOffset, ref int yOffset, CrystalImageItem theImage, ref int numImagesWidth) {

			// Images under a collapsed group keep their previous rectangles and take no grid
			// space, since the offsets are not moved.
			if (theImage.Parent != null && theImage.Parent.Collapsed) {
				return;
			}

			// The rectangle is stored unzoomed; hit tests apply zoom later through
			// View.GetZoomedRect.
			Rectangle cellRect = new Rectangle(xOffset, yOffset, View.CellSize.Width, View.CellSize.Height);
			
			// this part sets cell rect unzoomed!
			theImage.CellRect = cellRect;
			CalculateCellRects(theImage, View.BorderWidth, View.TextMargin, View.TextHeight, View.ShowText);
			
			// calculate the next offset
			numImagesWidth++;
			// Vertically, the row wraps once the counter reaches DisplayCellsHoriz: with 3 per
			// row, the third image resets x to GridMargin, moves y down one CellHeight and zeroes
			// the counter.
			if (View.Orientation == Orientation.Horizontal) {
				// Set the xOffset
				xOffset += View.CellWidth;
				// Dont do anything to the yOffset
			} else {
				if (numImagesWidth >= View.DisplayCellsHoriz) {
					xOffset = View.GridMargin;
					yOffset += View.CellHeight;
					numImagesWidth = 0;
				} else {
					xOffset += View.CellWidth;
				}
			}
		}

		protected virtual void CalculateGroupCell(ref int xOffset, ref int yOffset, CrystalGroupItem theGroupHeader, ref int numImagesWidth) {
			// Headers get layout only in vertical mode with headers shown; otherwise they take no
			// space and keep their old rectangles.
			if (View.Orientation == Orientation.Vertical && View.ShowHeaders) {
				// Dont do anything if a group header was just rendered
				if (xOffset != View.GridMargin) {
					// A partly filled row is closed first so the header gets its own line;
					// straight after another header x is already at the margin, so no blank row is
					// added.
					xOffset = View.GridMargin;
					yOffset += View.CellHeight;
				}
				// The header spans the view's client width, not the grid width, and uses the
				// header style's height.
				theGroupHeader.CellRect = new Rectangle(xOffset, yOffset, View.ClientRectangle.Width, View.HeaderStyle.HeaderSize.Height);
				int tempOffset = theGroupHeader.CellRect.X;
				// Parts run left to right with a GridMargin gap: with margin 5 the toggle sits at
				// x 5, the icon at 26 and the text at 47.
				int iconSize = 16;
				// Toggle Collapse button
				theGroupHeader.ToggleRect = new Rectangle(tempOffset, theGroupHeader.CellRect.Y, iconSize, iconSize);
				tempOffset += iconSize + View.GridMargin;
				// The group icon symbol
				theGroupHeader.ImageRect = new Rectangle(tempOffset, theGroupHeader.CellRect.Y, iconSize, iconSize);
				tempOffset += iconSize+View.GridMargin;
				// Set the main text rect
				theGroupHeader.TextRect = new Rectangle(tempOffset, theGroupHeader.CellRect.Y, View.ClientRectangle.Width, View.HeaderStyle.HeaderSize.Height);
				

				// Set the normal xOffset for the next image cell
				xOffset = View.GridMargin;
				// Images after a header start on a fresh row below it with the row counter reset.
				yOffset += View.HeaderStyle.HeaderSize.Height;
				numImagesWidth = 0;
			}
		}

		/// <summary>
		/// Repeats the CalculateCellRects arithmetic for a cell at the origin, using the unscaled
		/// text height, and returns what the ImageRect size would be.
		/// </summary>
		public virtual Size GetUnscaledImageSize() {
			Rectangle cellRect = new Rectangle(0, 0, View.CellSize.Width, View.CellSize.Height);
			int imageHeight;
			if (View.ShowText) {
				imageHeight = cellRect.Height - View.BorderWidth - View.GetUnscaledTextHeight() - View.TextMargin;
			} else {
				imageHeight = cellRect.Height - View.BorderWidth;
			}
			return new Size(cellRect.Width - View.BorderWidth, imageHeight);
		}

		#endregion

		// margin is usually the grid margin
		public int PointToIndex(Point location, int margin) {
			// With no list every point maps to -1.
			if (CrystalImageList == null) {
				return -1;
			}
			// Negative coordinates are folded to positive, so a negated scroll position maps the
			// same as its positive value.
			int absX = Math.Abs(location.X);
			int absY = Math.Abs(location.Y);
			int xIndex = 0;
			int yIndex = 0;
			if (absX != 0) {
				// Estimates the column from the zoomed cell width: CellWidth 100 at zoom 1.5 is
				// 150, so x 320 gives column 2.
				xIndex = absX/Convert.ToInt32(View.CellWidth*View.ZoomFactor);
			}
			if (absY != 0) {
				yIndex = absY/Convert.ToInt32(View.CellHeight*View.ZoomFactor);
			}
			// The estimate assumes a plain grid, e.g. row 1, column 2 with 4 per row gives 6.
			// Headers and collapsed items break that assumption, which is why ShowHeaders resets
			// it to 0.
			int actualIndex = xIndex + yIndex * View.DisplayCellsHoriz;
			// Automatically set the index to be the top image item
			if (View.ShowHeaders) {
				actualIndex = 0;
			}
			// Under ShowHeaders the start index is always 0, so the search below runs from the
			// first item over the whole list.
			if (actualIndex > -1 && actualIndex < CrystalImageList.Count) {
				// Loop within a certain range to find the appropriate cell first index
				// optimizes actual index, starting from certain index
				Point origPoint = new Point(absX, absY);
				// just cap it to the max rectangle
				int maxIndex = View.ShowHeaders ? CrystalImageList.Count : actualIndex + View.DisplayCellsHoriz * View.DisplayCellsVert;
				// The cap keeps maxIndex a valid list index.
				if (maxIndex >= CrystalImageList.Count) {
					maxIndex = CrystalImageList.Count - 1;
				}
				// Scans from the estimate and skips items in collapsed groups; a positive margin
				// grows each zoomed rect on all sides so points in the gaps count as hits. The
				// scan stops before maxIndex, and if nothing contains the point, maxIndex itself
				// is returned instead of -1.
				for (int i = actualIndex; i < maxIndex; i++) {
					CrystalImageItem theImage = CrystalImageList[i];
					if (theImage.Parent == null || !theImage.Parent.Collapsed) {
						Rectangle testRect = View.GetZoomedRect(theImage.CellRect);
						if (margin > 0) {
							testRect.Inflate(margin, margin);
						}
						if (testRect.Contains(origPoint)) {
							return i;
						}
					}
				}
				// return end of looping to ensure that all offset of cell rect is returned
				return maxIndex;
			}
			// Reached when the estimate lies past the end of the list, including an empty list
			// under ShowHeaders.
			return -1;
		}

		protected int GetScrollIndex(Point scrollPos) {
			// Uses the zoomed grid margin so that a scroll position inside the grid's outer margin
			// still resolves to a cell.
			return this.PointToIndex(scrollPos, View.GetZoomedGridMargin());
		}

		public int GetImageIndex(CrystalImageItem theImage) {
			if (theImage == null) {
				return -1;
			}
			// Matches by name, not by reference: unnamed items never match, and with duplicate
			// names the first one wins.
			return this.CrystalImageList.FindIndex(imageItem => !string.IsNullOrEmpty(imageItem.ImageName) && imageItem.ImageName == theImage.ImageName);
		}

		public bool ImageVisible(Point scrollPos, CrystalImageItem theImage, bool bothCorners) {
			// The item at the scroll position anchors a client-sized window, and theImage's zoomed
			// corners are tested against it.
			int imageIndex = PointToIndex(scrollPos, View.GetZoomedGridMargin());
			if (imageIndex > -1 && imageIndex < CrystalImageList.Count) {
				CrystalImageItem refImage = CrystalImageList[imageIndex];
				Rectangle refRect = View.GetZoomedRect(refImage.CellRect);
				Rectangle testRect = View.ClientRectangle;
				testRect.Location = refRect.Location;
				// The bottom-right corner uses the reference cell's zoomed size, not theImage's
				// own rectangle.
				Point loc1 = View.GetZoomedLocation(theImage);
				Point loc2 = View.GetZoomedLocation(theImage);
				loc2.X += refRect.Width - 1;
				loc2.Y += refRect.Height - 1;
				// bothCorners requires the whole cell to be inside; otherwise one corner showing
				// is enough.
				if (bothCorners) {
					return testRect.Contains(loc1) && testRect.Contains(loc2);
				} else {
					return testRect.Contains(loc1) || testRect.Contains(loc2);
				}
			}

			// False whenever the scroll position maps to no item.
			return false;
		}
		// test whether specified image is currently visible in test
		public bool ImageVisible(Point scrollPos, CrystalImageItem theImage) {
			// Defaults to requiring full visibility.
			return ImageVisible(scrollPos, theImage, true);
		}
		
		public List<CrystalImageItem> GetImages(Point scrollPos, int numImages) {
			if (CrystalImageList == null) {
				return null;
			}
			// Items in collapsed groups are skipped and do not count toward numImages, and fewer
			// are returned near the end of the list.
			int imageOffset = GetScrollIndex(scrollPos);
			if (imageOffset > -1) {
				List<CrystalImageItem> crystalList = new List<CrystalImageItem>();
				int count = 0;
				for (int i = imageOffset; i < CrystalImageList.Count; i++) {
					CrystalImageItem theImage = CrystalImageList[i];
					// Just assume that this is only for grid views anyway
					if (theImage.Parent == null || !theImage.Parent.Collapsed) {
						crystalList.Add(theImage);
						count++;
						if (count >= numImages) {
							break;
						}
					}
				}
				return crystalList;
			}
			return null;
		}

		// Gets an image depending on the location on the scroll
		public CrystalImageItem GetImage(Point selectLocation) {
			if (CrystalImageList == null) {
				return null;
			}
			// A margin of 0 leaves the cells uninflated; the result still includes PointToIndex's
			// fallback when no cell contains the point.
			int index = PointToIndex(selectLocation, 0);
			if (index > -1 && index < CrystalImageList.Count) {
				return CrystalImageList[index];
			} else {
				return null;
			}
		}
		#region CrystalImage Search
		/// <summary>
		/// Scans the whole list, including items hidden in collapsed groups.
		/// </summary>
		public List<CrystalImageItem> GetSelectedImageList() {
			if (CrystalImageList == null) {
				return null;
			}
			List<CrystalImageItem> theList = new List<CrystalImageItem>();
			foreach (CrystalImageItem p in CrystalImageList) {
				if (p.Selected) {
					theList.Add(p);
				}
			}
			return theList;
		}
		/// <summary>
		/// Like the selection scan, covers every item regardless of collapse state.
		/// </summary>
		public List<CrystalImageItem> GetModifiedImageList() {
			if (CrystalImageList == null) {
				return null;
			}
			List<CrystalImageItem> theList = new List<CrystalImageItem>();
			foreach (CrystalImageItem p in CrystalImageList) {
				if (p.Modified) {
					theList.Add(p);
				}
			}
			return theList;
		}
		#endregion

		#region Selection Handling
		// Clears all selected images from the image list
		public void ClearSelectedImageList() {
			// Focus is cleared along with selection.
			if (CrystalImageList == null) {
				return;
			}
			foreach (CrystalImageItem p in CrystalImageList) {
				p.Focused = false;
				p.Selected = false;
			}
		}
		/// <summary>
		/// Sets only Selected, leaving Focused as it is, and also selects group items and hidden
		/// items.
		/// </summary>
		public void SelectAllImages() {
			if (CrystalImageList == null) {
				return;
			}
			foreach (CrystalImageItem p in CrystalImageList) {
				p.Selected = true;
			}
		}
		// Multi select
		// Do not clear the list, just add the images in
		public void SelectImages(int startIndex, int endIndex) {
			// The range is inclusive and adds to any existing selection: 2..4 selects three items,
			// and indices at or past Count are ignored.
			if (CrystalImageList == null) {
				return;
			}
			for (int i = startIndex; i <= endIndex; i++) {
				if (i < CrystalImageList.Count) {
					CrystalImageList[i].Selected = true;
				}
			}
		}
		#endregion
				
		// Search for a crystal image based on the string given
		public virtual CrystalImageItem FindImage(string imageName, bool bIgnoreCase, bool bPartialSearch) {
			// Returns the first match in list order. With ignoreCase the search text is lowercased
			// once and compared with lowercased names, so a partial search for "Cat" finds
			// "wildcat.jpg".
			if (CrystalImageList == null) {
				return null;
			}
			CrystalImageItem thePhoto = null;
			if (bIgnoreCase) {
				imageName = imageName.ToLower();
			}
			if (bPartialSearch) {
				thePhoto = CrystalImageList.Find(p => {
					if (!string.IsNullOrEmpty(p.ImageName)) {
						string currentName;
						if (bIgnoreCase) {
							currentName = p.ImageName.ToLower();
						} else {
							currentName = p.ImageName;
						}
						// A partial match is true when the item's name contains the searched
						// string.
						return currentName.Contains(imageName);
					}
					return false;
				});
			} else {
				thePhoto = CrystalImageList.Find(p => !string.IsNullOrEmpty(p.ImageName) && (!bIgnoreCase ? p.ImageName == imageName : p.ImageName.ToLower() == imageName));
			}
			return thePhoto;
		}
		/// <summary>
		/// Headers here are group items; images flagged as corrupted are skipped as well. Each of
		/// these helpers returns -1 when nothing qualifies.
		/// </summary>
		public virtual int FirstNonHeaderIndex() {
			return this.NextNonHeaderIndex(0);
		}
		public virtual int LastNonHeaderIndex() {
			if (this.CrystalImageList != null) {
				// On an empty list this passes -1, the loop never runs, and the result is -1.
				return PrevNonHeaderIndex(this.CrystalImageList.Count - 1);
			}
			return -1;
		}
		public virtual int PrevNonHeaderIndex(int startingIndex) {
			// A start at or past Count returns -1 rather than clamping; the start index itself is
			// included in the search.
			if (this.CrystalImageList != null && startingIndex < this.CrystalImageList.Count) {
				for (int i = startingIndex; i > - 1; i--) {
					if (!(this[i] is CrystalGroupItem) && !this[i].ImageCorrupted) {
						return i;
					}
				}
			}
			return -1;
		}
		public virtual int NextNonHeaderIndex(int startingIndex) {
			// The start index is inclusive, so a qualifying item at startingIndex returns itself.
			if (this.CrystalImageList != null && this.CrystalImageList.Count > startingIndex) {
				for (int i = startingIndex; i < this.CrystalImageList.Count; i++) {
					if (!(this[i] is CrystalGroupItem) && !this[i].ImageCorrupted) {
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Each item is disposed before the list is dropped, and the view is told to deselect only
		/// after the list is already null. A second call finds no list, so it neither logs nor
		/// notifies the view.
		/// </summary>
		public virtual void ClearModel() {
			if (CrystalImageList != null) {
				CrystalLogger.LogEvent("CrystalImageGridModel clearing all data.");
				foreach(CrystalImageItem image in CrystalImageList) {
					image.Dispose();
				}
				CrystalImageList.Clear();
				CrystalImageList = null;
				if (View != null) {
                    View.SelectImage((CrystalImageItem)null);
				}
			}
		}

		// Important implementation of IDisposable
		public virtual void Dispose() {
			// A repeated Dispose logs again, but ClearModel then has nothing to clear.
			ClearModel();
			CrystalLogger.LogEvent("CrystalImageGridModel getting disposed.");
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Holds the same list object the model passes in, so changes made to that list during
	/// enumeration are seen by position.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalImageEnum : IEnumerator<CrystalImageItem> {
		public List<CrystalImageItem> _crystalList;
		bool disposed = false;
		int _position = -1;
		public CrystalImageEnum(List<CrystalImageItem> crystalList) {
			this._crystalList = crystalList;
		}
		public bool MoveNext() {
			// The position moves before the check, so the first call goes from -1 to 0; a null
			// list always ends enumeration.
			_position++;
			return (_crystalList != null && _position < _crystalList.Count);
		}
		public void Reset() {
			_position = -1;
		}
		
		#region IEnumerator Members
		public CrystalImageItem Current {
			get {
				// Reading Current before MoveNext or after it returns false indexes out of range.
				return _crystalList[_position];
			}
		}
		object IEnumerator.Current {
			get {
				return Current;
			}
		}
		#endregion
		#region IDisposable Members
		/// <summary>
		/// Once disposed, the list reference is gone and MoveNext keeps returning false.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					// dispose of the managed resources
					this._crystalList = null;
				}
				disposed = true;
			}
		}
		#endregion
	}

	/// <summary>
	/// Event argument to be fired when an image is selected.
	/// </summary>
	[DesignerCategory("code"), ToolboxItem(false)]
	public class CrystalImageSelectEventArgs : EventArgs {
		public bool MultiSelect;
		public CrystalImageItem selectedImage;
		/// <summary>
		/// Both indices stay -1 unless whoever raises the event sets them.
		/// </summary>
		public int EndIndex = -1;
		public int StartIndex = -1;
		public CrystalImageSelectEventArgs(CrystalImageItem theImage) {
			selectedImage = theImage;
		}
	}
	[DesignerCategory("code"), ToolboxItem(false)]
	public class CrystalSelectionChangedEventArgs : EventArgs {
		public int NumItemsSelected;
		public List<CrystalImageItem> ListSelectedImageItems;
		/// <summary>
		/// The count mirrors the list and is 0 when no list is given.
		/// </summary>
		public CrystalSelectionChangedEventArgs(List<CrystalImageItem> selectedImageItems) {
			ListSelectedImageItems = selectedImageItems;
			if (ListSelectedImageItems != null) {
				NumItemsSelected = ListSelectedImageItems.Count;
			} else {
				NumItemsSelected = 0;
			}
		}
	}
}
