/*
 * Declares the GDI functions exported by coredll as P/Invoke entry points, together with the
 * structs they marshal. The class holds no state: each call goes straight to the native function,
 * and callers own every handle they get back. By the usual GDI rules, objects from CreatePen,
 * CreateSolidBrush, CreateFontIndirect, CreateCompatibleBitmap and CreateDIBSection are released
 * with DeleteObject once they are no longer selected into a device context. Stock objects from
 * GetStockObject are not deleted.
 */
using System;
using System.Runtime.InteropServices;

namespace Device
{
	/// <summary>
	/// GDI calls of coredll used by GdiTextRenderer and IconFactory. CreateCompatibleDC and
	/// GetDeviceCaps are in Winuser.
	/// </summary>
	public class Wingdi
	{
		/// <summary>
		/// The private constructor leaves only the static members usable.
		/// </summary>
		private Wingdi() {}

		/// <summary>
		/// Indices passed to GetStockObject.
		/// </summary>
		public const int NULL_BRUSH = 5;
		public const int DEFAULT_PALETTE = 15;

		/// <summary>
		/// Returns the object that was selected before, which a caller selects back in before it
		/// deletes the object it selected.
		/// </summary>
		[DllImport("coredll", EntryPoint = "SelectObject")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("coredll", EntryPoint = "DeleteObject")]
		public static extern bool DeleteObject(IntPtr hObject);

		[DllImport("coredll", EntryPoint = "DeleteDC")]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("coredll", EntryPoint = "CreateCompatibleBitmap")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

		[DllImport("coredll", EntryPoint = "BitBlt")]
		public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height,
			IntPtr hdcSrc, int xSrc, int ySrc, uint rop);

		/// <summary>
		/// Source pixels of transparentColor are not copied, and the source and destination sizes
		/// may differ.
		/// </summary>
		[DllImport("coredll", EntryPoint = "TransparentImage")]
		public static extern bool TransparentImage(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest,
			IntPtr hSrc, int xSrc, int ySrc, int cxSrc, int cySrc, uint transparentColor);

		/// <summary>
		/// The result is a COLORREF, so it can be compared directly with the uint colours passed to
		/// SetTextColor or CreatePen.
		/// </summary>
		[DllImport("coredll", EntryPoint = "GetPixel")]
		public static extern uint GetPixel(IntPtr hdc, int x, int y);

		[DllImport("coredll", EntryPoint = "Rectangle")]
		public static extern bool Rectangle(IntPtr hdc, int left, int top, int right, int bottom);

		[DllImport("coredll", EntryPoint = "CreatePen")]
		public static extern IntPtr CreatePen(int penStyle, int width, uint color);

		[DllImport("coredll", EntryPoint = "CreateSolidBrush")]
		public static extern IntPtr CreateSolidBrush(uint color);

		[DllImport("coredll", EntryPoint = "GetStockObject")]
		public static extern IntPtr GetStockObject(int index);

		[DllImport("coredll", EntryPoint = "SetTextColor")]
		public static extern uint SetTextColor(IntPtr hdc, uint color);

		[DllImport("coredll", EntryPoint = "SetBkColor")]
		public static extern uint SetBkColor(IntPtr hdc, uint color);

		/// <summary>
		/// A count of -1 means the string runs to its end; rect is passed by ref because some
		/// formats write the measured rectangle back into it.
		/// </summary>
		[DllImport("coredll", EntryPoint = "DrawTextW", CharSet = CharSet.Unicode)]
		public static extern int DrawText(IntPtr hdc, string text, int count, ref RECT rect, uint format);

		/// <summary>
		/// fit and extents are raw pointers so a caller can pass IntPtr.Zero when it only needs the
		/// total size in size.
		/// </summary>
		[DllImport("coredll", EntryPoint = "GetTextExtentExPointW", CharSet = CharSet.Unicode)]
		public static extern bool GetTextExtentExPoint(IntPtr hdc, string text, int count, int maxExtent,
			IntPtr fit, IntPtr extents, ref SIZE size);

		[DllImport("coredll", EntryPoint = "CreateFontIndirectW", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateFontIndirect(ref LOGFONT logfont);

		/// <summary>
		/// Only the BITMAP overload is declared, so size must be the marshalled size of BITMAP.
		/// </summary>
		[DllImport("coredll", EntryPoint = "GetObjectW")]
		public static extern int GetObject(IntPtr hgdiobj, int size, ref BITMAP bitmap);

		/// <summary>
		/// header is a class and so goes by reference; bits receives the pixel memory, which
		/// belongs to the returned bitmap and goes away when it is deleted.
		/// </summary>
		[DllImport("coredll", EntryPoint = "CreateDIBSection")]
		public static extern IntPtr CreateDIBSection(IntPtr hdc, BITMAPINFOHEADER header, uint usage,
			out IntPtr bits, IntPtr section, uint offset);

		/// <summary>
		/// Each palette entry arrives as one 4-byte int, so entries must hold at least count
		/// elements.
		/// </summary>
		[DllImport("coredll", EntryPoint = "GetPaletteEntries")]
		public static extern uint GetPaletteEntries(IntPtr hpal, uint start, uint count, int[] entries);

		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;

			/// <summary>
			/// Takes edges, not a size: RECT(0, 0, 176, 24) covers 176 by 24 pixels, because GDI
			/// excludes the right and bottom edges.
			/// </summary>
			public RECT(int left, int top, int right, int bottom)
			{
				this.left = left;
				this.top = top;
				this.right = right;
				this.bottom = bottom;
			}
		}

		public struct SIZE
		{
			public int cx;
			public int cy;
		}

		/// <summary>
		/// LOGFONTW.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct LOGFONT
		{
			/// <summary>
			/// Negative values request a character height, positive ones a cell height.
			/// </summary>
			public int lfHeight;
			public int lfWidth;
			public int lfEscapement;
			public int lfOrientation;
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			public byte lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
			/// <summary>
			/// Fixed at 32 UTF-16 characters including the terminator, so at most 31 characters of
			/// a face name reach GDI.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string lfFaceName;
		}

		public struct BITMAP
		{
			public int bmType;
			public int bmWidth;
			public int bmHeight;
			public int bmWidthBytes;
			public ushort bmPlanes;
			public ushort bmBitsPixel;
			/// <summary>
			/// Points at the pixels only for a DIB section; for other bitmaps it is zero.
			/// </summary>
			public IntPtr bmBits;
		}

		/// <summary>
		/// 40 bytes; a class so that CreateDIBSection gets a pointer. biPlanesAndBitCount holds the
		/// two WORDs biPlanes | biBitCount &lt;&lt; 16.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class BITMAPINFOHEADER
		{
			/// <summary>
			/// The caller must set this to 40, the size of the whole header.
			/// </summary>
			public uint biSize;
			public int biWidth;
			/// <summary>
			/// Positive means rows run bottom-up, negative means top-down.
			/// </summary>
			public int biHeight;
			/// <summary>
			/// One plane at 24 bits is 1 | 24 &lt;&lt; 16 = 0x00180001.
			/// </summary>
			public uint biPlanesAndBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		}
	}
}
