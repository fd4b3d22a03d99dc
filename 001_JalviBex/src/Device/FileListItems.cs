/*
 * Adds an item store and arrow-key handling to the list control. In Items, a null slot stands for
 * a row that is filled on demand through ItemRequested when it is painted; RequestItem wraps that
 * event and yields null when nobody handles it. Pressing Down clears the slot just above the top
 * row, and pressing Up clears the last visible slot, so those rows are requested again when they
 * come back into view. OnKeyDown also keeps the scroll bar in step with TopIndex and raises
 * TopReached for Up on the first row.
 */
using System;
using System.Collections;

namespace Device
{
	public class FileListItems : IListControl
	{
		public event ItemFillHandler ItemRequested;

		public event EventHandler TopReached;

		private ArrayList items;
		public ArrayList Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
				// Assigning a new list also resets ItemCount, recomputes the layout and repaints
				// every row.
				this.ItemCount = items.Count;
				OnResize(EventArgs.Empty);
				this.Refresh();
			}
		}

		public FileListItems()
		{
			items = new ArrayList();
		}
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			int previousTop = this.TopIndex;
			switch (e.KeyCode)
			{
				case System.Windows.Forms.Keys.Down:
					// Slots are cleared only when a handler exists, because only ItemRequested can
					// refill them on the next paint.
					if (this.TopIndex > 0 && this.TopIndex - 1 < this.Items.Count && ItemRequested != null)
					{
						this.Items[this.TopIndex - 1] = null;
					}
					this.SelectItem(this.SelectedIndex + 1);
					this.EnsureVisible(this.SelectedIndex);
					break;
				case System.Windows.Forms.Keys.Up:
					if (this.LastVisibleIndex > this.VisibleRowCount && ItemRequested != null)
					{
						this.Items[this.LastVisibleIndex] = null;
					}
					this.SelectItem(this.SelectedIndex - 1);
					this.EnsureVisible(this.SelectedIndex);
					// SelectItem(-1) from row 0 clamps to 0 and records LastSelected as 0, so this
					// holds only when Up is pressed while row 0 was already selected.
					if (this.SelectedIndex == 0 && this.LastSelected == 0)
					{
						this.OnTopReached();
					}
					break;
				case System.Windows.Forms.Keys.Right:
					break;
				case System.Windows.Forms.Keys.Enter:
					// Enter raises Click, the same event a tap on a row raises.
					base.OnClick(EventArgs.Empty);
					break;
			}
			if (this.TopIndex != previousTop)
			{
				// Setting the bar raises its ValueChanged event, which sets TopIndex to the value
				// it already has, so nothing changes.
				scrollBar.Value = this.TopIndex;
			}
			base.OnKeyDown(e);
		}
		protected void RequestItem(int index, out FileListItem item)
		{
			item = null;
			if (ItemRequested != null)
			{
				ItemRequested(index, out item);
			}
		}

		private void OnTopReached()
		{
			if (TopReached != null)
			{
				TopReached(this, EventArgs.Empty);
			}
		}

		public delegate void ItemFillHandler(int index, out FileListItem item);
	}
}
