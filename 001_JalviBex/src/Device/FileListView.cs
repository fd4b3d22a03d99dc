/*
 * Paints FileListItem rows for the list control in one of four layouts. The constructor hooks
 * OnPaintItem to ItemPaint. For each row the base control paints, OnPaintItem fills the background
 * and loads a missing item through RequestItem, storing the result. It then draws the name (bold
 * for a selected item, and shortened to fit), an optional subtitle or row number, an icon, and in
 * Detailed mode a separator. TextLeft moves the text right to leave room for the icon column or
 * the number column. AlwaysHighlight paints every row in the highlight colour until a key is
 * pressed or the selection is cleared.
 */
using FileEncryption;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Device
{
	public class FileListView : FileListItems
	{
        /// <summary>
        /// Numbered puts Rank + 1 in a column before the name, Plain shows only the name, Iconic
        /// adds an icon column, and Detailed adds the icon, a subtitle line and a separator below
        /// each row.
        /// </summary>
        public enum ListViewMode
        {
			Numbered = 0,
            Plain = 1,
            Iconic = 2,
            Detailed = 3
        }

        public enum TextAlignment
        {
			Left = 0,
            Center = 1
        }

        private ListViewMode displayMode;
		public ListViewMode DisplayMode
		{
			get
			{
				return displayMode;
			}
			set
			{
				displayMode = value;
			}
		}

		private TextAlignment alignment;
		public TextAlignment Alignment
		{
			get
			{
				return alignment;
			}
			set
			{
				alignment = value;
			}
		}

		/// <summary>
		/// regularFont and boldFont, not base.Font, are what rows are drawn with. The Font setter
		/// replaces both with the list's own copies.
		/// </summary>
		private Font regularFont = new Font("Nina", 10F, FontStyle.Regular);

		private Font boldFont = new Font("Nina", 10F, FontStyle.Bold);

		private Hashtable cache;

		public override Font Font
		{
			get
			{
				return regularFont;
			}
			set
			{
				// The list builds its own copy, so it never disposes the caller's Font, and the
				// bold companion keeps the same name and size.
				Font font = new Font(value.Name, value.Size, value.Style);
				regularFont.Dispose();
				boldFont.Dispose();
				regularFont = font;
				boldFont = new Font(regularFont.Name, regularFont.Size, FontStyle.Bold);
				this.Refresh();
			}
		}

		private bool alwaysHighlight;

		public bool AlwaysHighlight
		{
			get
			{
				return alwaysHighlight;
			}
			set
			{
				alwaysHighlight = value;
				this.Refresh();
			}
		}

		public FileListView()
		{
			this.AlwaysHighlight = false;
			alignment = TextAlignment.Left;
			displayMode = ListViewMode.Plain;
			this.ItemPaint += new ItemPaintHandler(this.OnPaintItem);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				regularFont.Dispose();
				boldFont.Dispose();
			}
			base.Dispose(disposing);
		}

		public override void ClearSelection()
		{
			base.ClearSelection();
			// The field is set after base.ClearSelection has queued a repaint; that paint runs
			// later, so it already sees the flag turned off.
			alwaysHighlight = false;
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			// Any key ends the all-rows highlight before the base moves the selection.
			if (this.AlwaysHighlight)
			{
				this.AlwaysHighlight = false;
			}
			base.OnKeyDown(e);
		}

		protected Color GetTextColor(ItemPaintEventArgs e)
		{
			Color back = this.GetBackColor(e);
			// The sum of the three channels runs from 0 to 765, and above 510 the background
			// counts as light and gets ForeColor. For example, white sums to 765 and gets
			// ForeColor, while pure blue (0, 0, 255) sums to 255 and gets white text.
			int brightness = back.R + back.G + back.B;
			if (brightness > 510)
			{
				return this.ForeColor;
			}
			return Color.White;
		}

		protected Color GetBackColor(ItemPaintEventArgs e)
		{
			Color color;
			// This test comes down to State == Selected or alwaysHighlight, the same choice
			// DrawItemBackground makes, so text is drawn on its own row's colour.
			if ((e.State == global::Device.IListControl.ItemState.Selected && !alwaysHighlight) || alwaysHighlight)
			{
				color = SystemColors.Highlight;
			}
			else
			{
				color = SystemColors.Window;
			}
			return color;
		}
		private void OnPaintItem(object sender, ItemPaintEventArgs e)
		{
			this.DrawItemBackground(e);
			// A stored item skips the request on later paints; if no item comes back, the row
			// keeps only its background.
			FileListItem item = (FileListItem)base.Items[e.Index];
			if (item == null)
			{
				this.RequestItem(e.Index, out item);
				if (item == null)
				{
					return;
				}
				base.Items[e.Index] = item;
			}
            this.DrawItemText(e);
			// Handle is drawn only in Iconic or Detailed mode, but a BitmapHandle is drawn in any
			// mode.
			if (((displayMode == ListViewMode.Iconic || displayMode == ListViewMode.Detailed) && item.Handle != IntPtr.Zero) || item.BitmapHandle != IntPtr.Zero)
			{
				this.DrawItemIcon(e);
			}
			if (displayMode == ListViewMode.Detailed)
			{
				this.DrawSeparator(e);
			}
		}
		private int IconLeft
		{
			get
			{
				return LabelPainter.ScaleX(5);
			}
		}
		private int TextLeft
		{
			get
			{
				// Text starts 5 scaled pixels in. Detailed and Iconic add 25 more for the icon
				// column, Numbered adds the measured width of the widest row number, and Plain
				// adds nothing.
				int left = LabelPainter.ScaleX(5);
				if (displayMode == ListViewMode.Detailed || displayMode == ListViewMode.Iconic)
				{
					left += LabelPainter.ScaleX(25);
				}
				else if (displayMode == ListViewMode.Numbered)
				{
					left += this.NumberWidth();
				}
				return left;
			}
		}
		private int TextWidth
		{
			get
			{
				return this.ContentWidth - this.TextLeft - 1;
			}
		}
        private void DrawItemIcon(ItemPaintEventArgs e)
        {
            FileListItem item = (FileListItem)base.Items[e.Index];
            // The system small-icon height is used only to centre the icon outside Detailed mode.
            // For example, a 40-pixel row and a 16-pixel icon give top = Top + 20 - 8 = Top + 12.
            // Detailed mode instead places the icon 4 scaled pixels below the row top, beside the
            // name line.
            int iconSize = global::JalviBex.Common.PInvokeLibrary.Winuser.GetSystemMetrics(global::JalviBex.Common.PInvokeLibrary.Winuser.SM_CYSMICON);
            int top;
            if (displayMode == ListViewMode.Detailed)
            {
                top = e.Bounds.Top + LabelPainter.ScaleY(4);
            }
            else
            {
                top = e.Bounds.Top + e.Bounds.Height / 2 - iconSize / 2;
            }
            // In Iconic and Detailed mode, Handle takes precedence over BitmapHandle, while in
            // Numbered and Plain mode only BitmapHandle can be drawn.
            if (item.Handle != IntPtr.Zero && (displayMode == ListViewMode.Iconic || displayMode == ListViewMode.Detailed))
            {
                e.Renderer.DrawIconAt(item.Handle, this.IconLeft, top);
                return;
            }
            if (item.BitmapHandle != IntPtr.Zero)
            {
                e.Renderer.DrawImage(item.BitmapHandle, this.IconLeft, top);
            }
        }

        private void DrawItemText(ItemPaintEventArgs e)
        {
            FileListItem item = (FileListItem)base.Items[e.Index];
            Rectangle area;
            Font font;
            if (item.Selected)
            {
                font = boldFont;
            }
            else
            {
                font = regularFont;
            }
            Color textColor = this.GetTextColor(e);
            Color backColor = this.GetBackColor(e);
            string name = item.Name;
            Size size = e.Renderer.MeasureText(name, font);
            if (size.Width > this.TextWidth)
            {
                // Appends "..." and then removes the character before it until the name fits or
                // only "..." is left. For example, "Report.txt..." becomes "Report.tx...". Only the
                // drawn name is shortened; the item keeps its whole name.
                name = name + "...";
                size = e.Renderer.MeasureText(name, font);
                while (size.Width > this.TextWidth && name.Length > 3)
                {
                    name = name.Remove(name.Length - 4, 1);
                    size = e.Renderer.MeasureText(name, font);
                }
            }
            if (alignment == TextAlignment.Center)
            {
                int textWidth = e.Renderer.MeasureText(name, font).Width;
                // Centred text ignores TextLeft and the 3-pixel drop. The margin splits the
                // leftover row width evenly, so a 200-pixel row and 120-pixel text give a margin
                // of 40 and an area 120 wide starting at x 40.
                int margin = (e.Bounds.Width - textWidth) / 2;
                area = new Rectangle(margin, e.Bounds.Top, e.Bounds.Width - 2 * margin, size.Height);
            }
            else
            {
                area = new Rectangle(this.TextLeft, e.Bounds.Top + LabelPainter.ScaleY(3), this.TextWidth, size.Height);
            }
            e.Renderer.DrawText(name, font, textColor, backColor, area);
            if (displayMode == ListViewMode.Detailed)
            {
                // The subtitle starts half a row down, so Detailed rows need an ItemHeight tall
                // enough for two lines. It reuses the name's measured height and always uses the
                // regular font.
                area = new Rectangle(this.TextLeft, e.Bounds.Top + this.ItemHeight / 2, this.TextWidth, size.Height);
                e.Renderer.DrawText(item.Subtitle, regularFont, textColor, backColor, area);
                return;
            }
            if (displayMode == ListViewMode.Numbered)
            {
                // The number sits in the column left of TextLeft, at the fixed 5-pixel start.
                area = new Rectangle(LabelPainter.ScaleX(5), e.Bounds.Top + LabelPainter.ScaleY(3), this.TextWidth, size.Height);
                e.Renderer.DrawText(System.Convert.ToString(item.Rank + 1), regularFont, textColor, backColor, area);
                return;
            }
        }

        private void DrawItemBackground(ItemPaintEventArgs e)
        {
            Color color;
            // The fill spans the client width up to the scroll bar, wider than ContentWidth, and
            // one full ItemHeight from the row top.
            Rectangle area = new Rectangle(0, e.Bounds.Top, base.ClientSize.Width - (base.scrollBar.Visible ?
                base.scrollBar.Width : 0), this.ItemHeight);
            if (e.State == global::Device.IListControl.ItemState.Selected || alwaysHighlight)
            {
                color = SystemColors.Highlight;
            }
            else
            {
                color = SystemColors.Window;
            }
            e.Renderer.DrawSelectedBox(color, area);
        }
        private void DrawSeparator(ItemPaintEventArgs e)
        {
            Color color;
            // White stands out against the highlight colour that AlwaysHighlight gives every row.
            if (this.AlwaysHighlight)
            {
                color = Color.White;
            }
            else
            {
                color = Color.DarkGray;
            }
            // This is a one-pixel line on the row's bottom pixel starting at x 1, and without a
            // scroll bar it is two pixels narrower than the client width.
            Rectangle area = new Rectangle(1, e.Bounds.Top + this.ItemHeight - 1,
                base.ClientSize.Width - (base.scrollBar.Visible ?
                base.scrollBar.Width : 2), 1);
            e.Renderer.DrawBox(color, area);
        }

        private int NumberWidth()
        {
            // Needs a non-empty list; a last item not loaded yet is requested. Width comes from the
            // digit count of Rank + 1; for example, Rank 99 gives "100" and measures "00.".
            FileListItem last = (FileListItem)base.Items[base.Items.Count - 1];
            if (last == null)
            {
                this.RequestItem(base.Items.Count - 1, out last);
            }
            string number = System.Convert.ToString(last.Rank + 1);
            char[] digits = number.ToCharArray();
			string padding = string.Empty;
            // One "0" goes in for each digit after the first, followed by ".", so the measured
            // string has as many characters as the number: "7" measures "." and "42" measures
            // "0.".
            for (int i = 0; i < digits.Length - 1; i++)
            {
                padding += "0";
            }
            // A fresh Graphics, disposed by the using block, does the measuring, and 10 scaled
            // pixels of gap are added.
            using (Graphics graphics = this.CreateGraphics())
            {
                return (int)graphics.MeasureString(padding + ".", this.regularFont).Width +
                    LabelPainter.ScaleX(10);
            }
        }
    }
}
