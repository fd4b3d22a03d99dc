/*
 * An owner-drawn list control that leaves drawing each row to ItemPaint handlers while it keeps
 * the row count, top row and selection as plain indexes. All drawing goes into a GdiTextRenderer
 * built on the window's device context. Refresh marks a full repaint and invalidates; OnPaint then
 * fills the renderer with BackColor, raises ItemPaint for rows TopIndex through one past
 * LastVisibleIndex, draws the border and copies the image to the screen. A selection change
 * repaints only the old and new rows. A scroll bar on the right edge shows when the rows outnumber
 * VisibleRowCount and moves TopIndex. No painting happens until OnResize has created the renderer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalviBex.Common.PInvokeLibrary;

namespace Device
{
	public abstract class IListControl : Control
	{
		public event EventHandler SelectionChanged;

		public event ItemPaintHandler ItemPaint;

		/// <summary>
		/// This is the size at the last handled resize, and OnResize returns early while it is
		/// unchanged.
		/// </summary>
		private Size lastSize;

		private BorderStyle borderStyle;

		/// <summary>
		/// Pixels the border takes on each side: 0 with no border, otherwise 1; row bounds and
		/// VisibleRowCount subtract it.
		/// </summary>
		private int inset;

		private int itemCount;

		private int topIndex;

		private int selectedIndex;

		/// <summary>
		/// SetSelectedIndex saves the previous selection here so the old row can be repainted
		/// without its highlight.
		/// </summary>
		private int lastSelected;

		protected VScrollBar scrollBar;

		private GdiTextRenderer renderer;

		private nint windowHandle;

		/// <summary>
		/// Taken in the constructor and released in Dispose, this device context is where the
		/// renderer copies its image at the end of each paint.
		/// </summary>
		private nint deviceContext;

		private bool paintSuspended;

		/// <summary>
		/// When this is false, OnPaint only redraws the border and copies the renderer's current
		/// image, so rows drawn directly by PaintItem appear without a full repaint.
		/// </summary>
		private bool needsFullPaint;

		private bool disposed;

		/// <summary>
		/// Creates the hidden scroll bar, takes the window's device context for the renderer and
		/// gives rows a default height, so that layout works before a form sets ItemHeight.
		/// </summary>
		protected IListControl()
		{
			itemHeight = LabelPainter.ScaleY(20);
			scrollBar = new VScrollBar();
			scrollBar.Visible = false;
			scrollBar.ValueChanged += new EventHandler(this.OnScroll);
			this.Controls.Add(scrollBar);
			// Reading Handle creates the window here, so the device context exists before OnResize
			// builds the renderer from it.
			windowHandle = this.Handle;
			deviceContext = Winuser.GetDC(windowHandle);
		}

		public BorderStyle Border
		{
			get
			{
				return borderStyle;
			}
			set
			{
				if (value != borderStyle)
				{
					borderStyle = value;
					switch (borderStyle)
					{
						case BorderStyle.None:
							inset = 0;
							break;
						case BorderStyle.FixedSingle:
							// Both bordered styles take one pixel, and PaintBorder draws the same
							// flat box for either.
							inset = 1;
							break;
						case BorderStyle.Fixed3D:
							inset = 1;
							break;
					}
					this.Refresh();
				}
			}
		}

		public int ItemCount
		{
			get
			{
				return itemCount;
			}
			set
			{
				if (value != itemCount)
				{
					itemCount = value;
					// When the bar goes away because every row now fits, the view scrolls back to
					// the top first.
					if (scrollBar.Visible && itemCount <= VisibleRowCount)
					{
						TopIndex = 0;
					}
					scrollBar.Visible = (itemCount > VisibleRowCount);
					scrollBar.LargeChange = VisibleRowCount;
					// Maximum is the last index and LargeChange is one page. For example, 30 items
					// and 8 visible rows give Maximum 29 and LargeChange 8, so the bar reaches
					// value 22, the top that shows rows 22 to 29.
					scrollBar.Maximum = (itemCount - 1);
					// Top and selection are clamped to the new last index, and an empty list
					// leaves top at 0 and selection at -1.
					if (topIndex > itemCount - 1)
					{
						topIndex = Math.Max(0, itemCount - 1);
					}
					if (selectedIndex > itemCount - 1)
					{
						selectedIndex = itemCount - 1;
					}
					this.Refresh();
				}
			}
		}

		public int TopIndex
		{
			get
			{
				return topIndex;
			}
			set
			{
				if (value != topIndex)
				{
					// With fewer rows than fit, the top stays at 0. Otherwise the value is clamped
					// to 0 through ItemCount - 1, so even the last row alone can sit at the top.
					if (itemCount < this.VisibleRowCount)
					{
						topIndex = 0;
					}
					else if (value < 0)
					{
						topIndex = 0;
					}
					else if (value > itemCount - 1)
					{
						topIndex = itemCount - 1;
					}
					else
					{
						topIndex = value;
					}
					this.Refresh();
				}
			}
		}

		public int LastVisibleIndex
		{
			get
			{
				// The result is the last row the view can show and never falls below TopIndex. For
				// example, top 5, 8 visible rows and 10 items give max(5, min(12, 9)) = 9; with no
				// items the result is TopIndex.
				return Math.Max(this.TopIndex, Math.Min(this.TopIndex + this.VisibleRowCount - 1, this.ItemCount - 1));
			}
		}

		private int itemHeight;
		public virtual int ItemHeight
		{
			get
			{
				return itemHeight;
			}
			set
			{
				if (value != itemHeight)
				{
					itemHeight = value;
					this.Refresh();
				}
			}
		}

		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
		}
		public void SelectItem(int index)
		{
			// Re-selecting the current row does nothing, and SelectionChanged fires only if the
			// clamped index differs from the previous selection.
			if (index != selectedIndex)
			{
				SetSelectedIndex(index);
				if (selectedIndex != lastSelected)
				{
					this.OnSelectionChanged();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The disposed flag stops the device context from being released twice, and
			// base.Dispose runs even if the release throws.
			if (!disposed)
			{
				try
				{
					if (disposing && renderer != null)
					{
						renderer.Dispose();
					}
					Winuser.ReleaseDC(windowHandle, deviceContext);
					windowHandle = IntPtr.Zero;
					deviceContext = IntPtr.Zero;
					disposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public void EnsureVisible(int index)
		{
			// Out-of-range indexes are ignored. A row above the view becomes the top, and a row
			// below it becomes the bottom row, so index 12 with 8 visible rows sets top to 5.
			if (index < 0 || index > itemCount - 1)
			{
				return;
			}
			if (index < topIndex)
			{
				this.TopIndex = index;
				return;
			}
			if (index > this.LastVisibleIndex)
			{
				this.TopIndex = index - this.VisibleRowCount + 1;
			}
		}
		public void SuspendPaint()
		{
			// While paint is suspended, OnPaint skips everything, the copy to the screen included,
			// and ResumePaint asks for a full repaint to catch up.
			paintSuspended = true;
		}
		public void ResumePaint()
		{
			paintSuspended = false;
			Refresh();
		}

		public override void Refresh()
		{
			// This only queues a paint, marked as full so that every visible row is redrawn.
			needsFullPaint = true;
			this.Invalidate();
		}

		public virtual void ClearSelection()
		{
			// Clearing the selection does not raise SelectionChanged.
			selectedIndex = -1;
			Refresh();
		}

		public void RepaintItem(int index)
		{
			// The row is drawn into the renderer at once, and the invalidation lets OnPaint copy
			// it to the screen without a full repaint unless one is already pending.
			this.PaintItem(index);
			this.Invalidate();
		}

		protected int ScrollBarWidth
		{
			get
			{
				return scrollBar.Width;
			}
		}
		protected int Inset
		{
			get
			{
				return inset;
			}
		}
		protected int LastSelected
		{
			get
			{
				return lastSelected;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// A resize to the same size is ignored, and a zero width or height records the size
			// but builds nothing, so the renderer first appears at the first real size.
			if (Size == lastSize)
			{
				return;
			}
			lastSize = Size;
			if (Width < 1 || Height < 1)
			{
				return;
			}
			// The bar covers the right edge for the full client height, and ContentWidth keeps row
			// bounds clear of it while it is shown.
			scrollBar.Bounds = new Rectangle(this.ClientSize.Width - scrollBar.Width, 0, scrollBar.Width, this.ClientSize.Height);
			if (renderer == null)
			{
				renderer = new GdiTextRenderer(deviceContext, ClientRectangle.Width, ClientRectangle.Height);
			}
			else
			{
				renderer.SetClipSize(ClientRectangle.Width, ClientRectangle.Height);
			}
			scrollBar.Visible = (itemCount > this.VisibleRowCount);
			needsFullPaint = true;
			Invalidate();
		}

		/// <summary>
		/// This override is empty, so the background is never erased; OnPaint fills the area from
		/// the renderer instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!paintSuspended && renderer != null)
			{
				if (needsFullPaint)
				{
					// The BackColor fill removes rows left over from an earlier scroll position
					// before the visible rows are painted again.
					renderer.DrawSelectedBox(this.BackColor, ClientRectangle);
					PaintAllItems();
				}
				PaintBorder();
				renderer.CopyTo(deviceContext);
			}
		}
        protected virtual void OnItemPaint(object sender, ItemPaintEventArgs e)
        {
            if (ItemPaint != null)
            {
                ItemPaint(sender, e);
            }
        }

		protected virtual void OnSelectionChanged()
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, EventArgs.Empty);
			}
		}
		protected int IndexAt(int y)
		{
			// Rows are ItemHeight tall from the inset down, offset by TopIndex. For example, inset
			// 1, height 20, top 10 and y 45 give 10 + 44 / 20 = 12; a point past the last row
			// gives -1.
			int index = this.TopIndex + (y - inset) / this.ItemHeight;
			if (index < 0 || index > this.ItemCount - 1)
			{
				return -1;
			}
			return index;
		}
		/// <summary>
		/// A press selects the row under it before the Click that the tap raises runs.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			int index = IndexAt(e.Y);
			if (index != -1)
			{
				SelectItem(index);
			}
			base.OnMouseDown(e);
		}
		public void SetSelectedIndex(int index)
		{
			// An empty list sets the selection to -1 and skips the repaint and focus steps, while
			// any other index is clamped to 0 through ItemCount - 1.
			if (itemCount < 1)
			{
				selectedIndex = -1;
				return;
			}
			if (index < 0)
			{
				index = 0;
			}
			else if (index > itemCount - 1)
			{
				index = itemCount - 1;
			}
			lastSelected = selectedIndex;
			selectedIndex = index;
			// Only the previous row, to drop its highlight, and the new row are redrawn.
			if (lastSelected != -1)
			{
				this.PaintItem(lastSelected);
			}
			this.PaintItem(selectedIndex);
			Invalidate();
			// Selecting a row takes focus, so later arrow keys reach OnKeyDown.
			if (!Focused)
			{
				Focus();
			}
		}

		private void OnScroll(object sender, EventArgs e)
		{
			this.TopIndex = scrollBar.Value;
		}

		private bool IsVisible(int index)
		{
			return index >= this.TopIndex && index <= this.LastVisibleIndex;
		}

		private void PaintBorder()
		{
			if (borderStyle != BorderStyle.None)
			{
				renderer.DrawBox(ForeColor, ClientRectangle);
			}
		}
        private void PaintItem(int index)
        {
            // A row starts at y = inset + (index - top) * ItemHeight, so row 7 with top 5, height
            // 20 and inset 1 starts at y 41. Rows wholly outside the client area are skipped.
            Rectangle bounds = new Rectangle(this.inset, this.inset + (index - topIndex) * itemHeight, ContentWidth, itemHeight);
            if (bounds.Bottom <= inset || bounds.Top >= Height - 1 - inset)
            {
                return;
            }
            // Existing rows up to one past LastVisibleIndex go to ItemPaint, and that extra row
            // covers a partly visible bottom row. Slots past the last item are filled with the
            // window colour.
            if (index >= TopIndex && index <= itemCount - 1 && index <= LastVisibleIndex + 1)
            {
                ItemState state;
                if (index == selectedIndex)
                {
                    state = ItemState.Selected;
                }
                else
                {
                    state = ItemState.Normal;
                }
                ItemPaintEventArgs args = new ItemPaintEventArgs(renderer, bounds, index, state);
                this.OnItemPaint(this, args);
            }
            else
            {
                renderer.DrawSelectedBox(System.Drawing.SystemColors.Window, bounds);
            }
        }

		private void PaintAllItems()
		{
			for (int index = this.TopIndex; index <= this.LastVisibleIndex + 1; index++)
			{
				this.PaintItem(index);
			}
			// The flag is cleared only after a full pass, and OnPaint reads it to choose between
			// repainting rows and just copying.
			needsFullPaint = false;
		}
		internal int VisibleRowCount
		{
			get
			{
				// Only whole rows count, so height 170, inset 1 and ItemHeight 20 give 168 / 20 =
				// 8.
				return (Height - 2 * inset) / this.ItemHeight;
			}
		}
		protected int ContentWidth
		{
			get
			{
				// With the bar shown, the left inset and the bar's width are taken off; otherwise
				// both insets are.
				if (scrollBar.Visible)
				{
					return Width - inset - scrollBar.Width;
				}
				return Width - 2 * inset;
			}
		}

		public delegate void ItemPaintHandler(object sender, ItemPaintEventArgs e);

		/// <summary>
		/// A handler gets the shared renderer, the row's rectangle in client coordinates, its index
		/// and whether it is the selected row.
		/// </summary>
		public class ItemPaintEventArgs : EventArgs
		{
			private System.Drawing.Rectangle bounds;
			public System.Drawing.Rectangle Bounds
			{
				get
				{
					return bounds;
				}
			}

			private int index;
			public int Index
			{
				get
				{
					return index;
				}
			}

			private ItemState state;
			public ItemState State
			{
				get
				{
					return state;
				}
			}

			private GdiTextRenderer renderer;
			public GdiTextRenderer Renderer
			{
				get
				{
					return renderer;
				}
			}
			public ItemPaintEventArgs(GdiTextRenderer renderer, System.Drawing.Rectangle bounds, int index, ItemState state)
			{
				this.renderer = renderer;
				this.bounds = bounds;
				this.index = index;
				this.state = state;
			}
		}

		public enum ItemState
		{
			Normal,
			Selected
		}
	}
}
