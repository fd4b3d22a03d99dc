using System.Drawing;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus.Updater.Lib {
    /// <summary>
    /// One row of the update screen: a status mark at the left and the row's text after it.
    /// </summary>
    public class JalviBexStatusLabel : Control {
        public enum StatusType {
            NotChecked
        }

        private Image mark;
        private StatusType status;

        /// <summary>
        /// The row's mark, drawn once at the left edge rather than tiled.
        /// </summary>
        public new Image BackgroundImage {
            get { return mark; }
            set {
                mark = value;
                Invalidate();
            }
        }

        /// <summary>
        /// NotChecked clears the mark.
        /// </summary>
        public StatusType Status {
            get { return status; }
            set {
                status = value;
                if (status == StatusType.NotChecked) {
                    BackgroundImage = null;
                }
            }
        }

        protected override void OnTextChanged(System.EventArgs e) {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            int textLeft = Height;
            if (mark != null) {
                e.Graphics.DrawImage(mark, (Height - mark.Width) / 2, (Height - mark.Height) / 2);
            }
            using (Brush brush = new SolidBrush(ForeColor)) {
                SizeF textSize = e.Graphics.MeasureString(Text, Font);
                e.Graphics.DrawString(Text, Font, brush, textLeft, (Height - textSize.Height) / 2);
            }
        }
    }
}
