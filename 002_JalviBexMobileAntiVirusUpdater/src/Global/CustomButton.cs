using System.Drawing;

namespace JalviBex.Mobile.AntiVirus.Global.PlatformCommon {
    /// <summary>
    /// The row marks of the update screen. Each is a blank placeholder bitmap of the mark's size
    /// (16x16), made once.
    /// </summary>
    public class CustomButton {
        private const int MarkSize = 16;

        private static readonly Image cross = new Bitmap(MarkSize, MarkSize);
        private static readonly Image delta = new Bitmap(MarkSize, MarkSize);
        private static readonly Image cancel = new Bitmap(MarkSize, MarkSize);
        private static readonly Image error = new Bitmap(MarkSize, MarkSize);
        private static readonly Image blank = new Bitmap(MarkSize, MarkSize);

        private CustomButton() {
        }

        /// <summary>A row that finished.</summary>
        public static Image Cross() {
            return cross;
        }

        /// <summary>The row that is running.</summary>
        public static Image Delta() {
            return delta;
        }

        /// <summary>The row that was running when the run ended in UpdatePhase.Aborted.</summary>
        public static Image Cancel() {
            return cancel;
        }

        /// <summary>The row that was running when the run ended in UpdatePhase.Failed.</summary>
        public static Image Error() {
            return error;
        }

        /// <summary>No mark.</summary>
        public static Image Blank() {
            return blank;
        }
    }
}
