/*
 * Holds one row of the file list for FileListView to paint: the name and subtitle text, a rank
 * used for numbering, a selected flag, a free tag string and two native image handles. Handle is
 * set directly, while BitmapHandle is normally filled by SetImage from a managed Bitmap, which
 * keeps that Bitmap referenced next to its HBITMAP.
 */
using System;
using System.Drawing;

namespace Device
{
    public class FileListItem
    {
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        private string subtitle;
        public string Subtitle
        {
            get
            {
                return subtitle;
            }
            set
            {
                subtitle = value;
            }
        }

        private string tag;
        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// SetImage deletes the old HBITMAP only when this is non-null, so a handle assigned
        /// directly through BitmapHandle is never deleted there.
        /// </summary>
        private Bitmap bitmap = null;

        private nint bitmapHandle = IntPtr.Zero;

        private nint handle = IntPtr.Zero;

        /// <summary>
        /// This value is zero-based, and numbered mode draws Rank + 1, so rank 0 shows as "1".
        /// </summary>
        private int rank = 0;
        public int Rank
        {
            get
            {
                return rank;
            }
            set
            {
                rank = value;
            }
        }

        /// <summary>
        /// A selected item's name is drawn in the bold font, separately from whichever row the list
        /// highlights.
        /// </summary>
        private bool selected = false;
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }

        /// <summary>
        /// When this is non-zero, DrawItemIcon draws it and ignores BitmapHandle.
        /// </summary>
        public nint Handle
        {
            get
            {
                return handle;
            }
            set
            {
                handle = value;
            }
        }

        public nint BitmapHandle
        {
            get
            {
                return bitmapHandle;
            }
            set
            {
                bitmapHandle = value;
            }
        }

        /// <summary>
        /// Keeps the image and hands its HBITMAP to BitmapHandle, which DrawImage draws with the
        /// top-left pixel as the transparent colour. The HBITMAP of an earlier image is deleted.
        /// </summary>
        public void SetImage(Bitmap image)
        {
            if (bitmap != null && bitmapHandle != IntPtr.Zero)
            {
                Wingdi.DeleteObject(bitmapHandle);
            }
            bitmap = image;
            // A null image clears the handle, so the row stops drawing a bitmap.
            bitmapHandle = (image == null) ? IntPtr.Zero : image.GetHbitmap();
        }
    }
}
