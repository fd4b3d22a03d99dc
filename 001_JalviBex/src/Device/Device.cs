/*
 * Supplies Windows CE drawing and device helpers. GdiTextRenderer draws text, boxes, bitmaps and
 * icons into an off-screen memory DC and copies the result to another DC. DeviceInfo reads the OS
 * version, the UI language, and the line device's id and name through TAPI. IconHandleCache maps
 * file extensions to shell icon handles, and LabelPainter draws framed and centered labels and
 * scales coordinates by screen DPI. IconFactory turns an icon handle into a managed Icon by
 * writing a one-image .ico stream; each class releases the GDI or TAPI handles it creates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JalviBex.Common.PInvokeLibrary;
using Rect = Device.Wingdi.RECT;

#region Device Helper 

namespace Device
{
	//
	// Summary:
	//	Renders text easily in double-buffered mode
	public class GdiTextRenderer : IDisposable
	{
		/// <summary>
		/// This is the device-caps index passed to GetDeviceCaps to read vertical logical pixels
		/// per inch for font sizing.
		/// </summary>
		private const int LOGPIXELSY = 90;

		/// <summary>
		/// Every drawing call targets this memory DC. Only the sizing constructor creates it; the
		/// default constructor leaves it zero.
		/// </summary>
		private IntPtr	m_OffscreenDC;
		private int		m_Width;
		private int		m_Height;
		private bool	m_Disposed;
		/// <summary>
		/// m_IsSetup, m_IsClean (pen), m_IsBrushSetup and m_IsFontSetup each record that the DC's
		/// original object of that kind is saved in the matching m_Old field. Later selections
		/// therefore delete the object they replace, and ReleaseResources puts the original back.
		/// </summary>
		private bool	m_IsFontSetup;
		private bool	m_IsSetup;
		private bool	m_IsClean;
		private bool	m_IsBrushSetup;
		private IntPtr	m_OldBitmap;
		private IntPtr	m_OldPen;
		private IntPtr	m_OldBrush;
		private IntPtr	m_OldFont;
		/// <summary>
		/// These fields cache the current font, colors and pen and brush state, so the Setup
		/// methods and DrawText skip GDI calls when asked for the same value again.
		/// </summary>
		private Font	m_Font;
		private Color	m_FontForeColor;
		private Color	m_FontBackColor;
		private Color	m_PenColor;
		private Color	m_BrushColor;
		private bool	m_IsHollow;
		private readonly Size m_Size;

		public GdiTextRenderer()
		{
			m_IsSetup = false;
			m_IsClean = false;
			m_IsFontSetup = false;
			m_Disposed = false;
		}

		//
		// Summary:
		//	Off-screen buffer of the given size, compatible with the device context hdc
		public GdiTextRenderer(IntPtr hdc, int width, int height) : this()
		{
			m_OffscreenDC = Winuser.CreateCompatibleDC(hdc);
			// The DC gets a bitmap of the requested size that is compatible with hdc. The bitmap
			// it came with is kept in m_OldBitmap so that release can reselect it and delete ours.
			m_OldBitmap = Wingdi.SelectObject(m_OffscreenDC, Wingdi.CreateCompatibleBitmap(hdc, width, height));
			m_IsSetup = true;
			m_Width = width;
			m_Height = height;
		}

		/// <summary>
		/// The finalizer runs only when Dispose was not called; it still releases the GDI handles,
		/// because they are not managed objects.
		/// </summary>
		~GdiTextRenderer()
		{
			ReleaseResources(false);
		}

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}

		#region protected routines

		protected virtual void ReleaseResources(bool disposing)
		{
			// Each created object is swapped back out for the original it replaced and then
			// deleted, because an object still selected into a DC should not be deleted. The DC
			// itself is deleted last. m_Disposed makes repeat calls do nothing.
			if (!m_Disposed)
			{
				if (m_IsSetup)
				{
					Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, m_OldBitmap));
				}
				if (m_IsClean)
				{
					Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, m_OldPen));
				}
				if (m_IsBrushSetup)
				{
					Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, m_OldBrush));
				}
				if (m_IsFontSetup)
				{
					Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, m_OldFont));
				}
				Wingdi.DeleteDC(m_OffscreenDC);
			}    
			m_Disposed = true;
		}

		#endregion

		#region Public routines 
		// 
		// Summary:
		//	Measures a text 
		public Size MeasureText(string text, Font font)
		{
			SetupFont(font);

			Wingdi.SIZE size = new Wingdi.SIZE();
			// A zero maximum extent and null arrays ask only for the total width and height of the
			// whole string in the current font.
			Wingdi.GetTextExtentExPoint(m_OffscreenDC, text, text.Length, 0, IntPtr.Zero, IntPtr.Zero, ref size);
			return new Size(size.cx, size.cy);
		}
	
		//
		// Summary:
		//	Renders text
		public void DrawText(string text, Font font, Color foreColor, Color backColor, Rectangle rc)
		{
			SetupFont(font);

			// Text and background colors persist in the DC between calls, so they are set only
			// when they differ from the last ones used.
			if (foreColor != m_FontForeColor) 
			{ 
				Wingdi.SetTextColor(m_OffscreenDC, Win32Color(foreColor));
				m_FontForeColor = foreColor;
			}
			if (backColor != m_FontBackColor) 
			{ 
				Wingdi.SetBkColor(m_OffscreenDC, Win32Color(backColor));
				m_FontBackColor = backColor;
			}

			Rect r = new Rect(rc.Left, rc.Top, rc.Right, rc.Bottom);
			Wingdi.DrawText(m_OffscreenDC, text, text.Length, ref r, 32u);
		}
	
		//
		// Summary:
		//	Set off-screeen device spec
		public void SetClipSize(int width, int height)
		{
			// The new bitmap is selected and the one it replaces is deleted. m_OldBitmap still
			// holds the DC's original, so release stays correct after any number of resizes. The
			// old pixels are not copied over.
			IntPtr bitmap = Wingdi.CreateCompatibleBitmap(m_OffscreenDC, width, height);
			Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, bitmap));
			m_Width = width;
			m_Height = height;
		}
		
		//
		// Summary:
		//	Flushing in-memory data to screen
		public void CopyTo(IntPtr drawDC )
		{
			// Copies only an m_Width by m_Height area, from the buffer's top-left corner to the
			// destination's top-left corner.
			Wingdi.BitBlt(drawDC,
				0,
				0,
				m_Width,
				m_Height,
				m_OffscreenDC,
				0,
				0,
				0x00CC0020u);
		}

		// 
		// Summary:
		//	Draws a rectangle frame.
		public void DrawBox(Color color, Rectangle rect)
		{
			this.DrawRectangle(color, rect, false);
		}

		// 
		// Summary:
		//	Draws a filled rectangle.
		public void DrawSelectedBox(Color color, Rectangle rect)
		{
			this.DrawRectangle(color, rect, true);
		}

		// 
		// Summary:
		//	Draws a bitmap, using its top-left pixel as transparent color.
		//
		// Parameters:
		//	hBitmap	: Source bitmap
		//	xDest	: X of destination
		//	yDest	: Y of destination
		public void DrawImage(IntPtr hBitmap, int xDest, int yDest)
		{
			Wingdi.BITMAP bitmap = new Wingdi.BITMAP();

			// Get image data
			Wingdi.GetObject(hBitmap, Marshal.SizeOf(bitmap), ref bitmap);

			// TransparentImage reads from a DC, so the bitmap is selected into a temporary one.
			// hBitmap stays owned by the caller; it is deselected before the temporary DC is
			// deleted.
			IntPtr currentDC = Winuser.CreateCompatibleDC(m_OffscreenDC);
			// The source pixel at (0,0) becomes the transparent key, so every pixel of exactly
			// that color is left undrawn.
			IntPtr originalBitmap = Wingdi.SelectObject(currentDC, hBitmap);

			// Copy image
			Wingdi.TransparentImage(m_OffscreenDC, xDest, yDest, bitmap.bmWidth, bitmap.bmHeight, currentDC, 0, 0, bitmap.bmWidth, bitmap.bmHeight, Wingdi.GetPixel(currentDC, 0, 0));

			// Restore originalBitmap
			Wingdi.SelectObject(currentDC, originalBitmap);
			Wingdi.DeleteDC(currentDC);
		}

		// 
		// Summary:
		//	Draws an icon at the given position.
		public void DrawIconAt(IntPtr hIcon, int xDest, int yDest)
		{
			Winuser.DrawIconEx(m_OffscreenDC, xDest, yDest, hIcon, 0, 0, 0u, 0, Winuser.DI_Flags.DI_NORMAL);
		}
		
		#endregion

		#region Private routines

		private void DrawRectangle(Color color, Rectangle rect, bool filled)
		{
			SetupPen(color);
			if (filled)
			{
				SetupSolidBrush(color);
			}
			else
			{
				SetupHollowBrush();
			}
			// Rectangle takes the right and bottom edges, not width and height. The pen draws the
			// outline, and the selected brush either fills the inside or, as the null brush,
			// leaves it untouched.
			Wingdi.Rectangle(m_OffscreenDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		private void SetupPen(Color color)
		{
			// Pens are cached by color, so a new pen is created only when the color changes.
			if (color == m_PenColor) return;

			IntPtr hpen = Wingdi.CreatePen(0, 0, Win32Color(color));
			// For the first pen, the DC's default pen is kept for release. For later pens,
			// SelectObject hands back the pen created before, which is then deleted.
			if (!m_IsClean)
			{
				m_OldPen = Wingdi.SelectObject(m_OffscreenDC, hpen);
				m_IsClean = true;
			}
			else 
			{
				Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, hpen));
			}
			m_PenColor = color;
		}

		private void SetupSolidBrush(Color color)
		{
			// A solid brush is reused only when the color matches and the hollow brush is not the
			// one currently selected.
			if (color == m_BrushColor && !m_IsHollow) return;

			IntPtr hbrush = Wingdi.CreateSolidBrush(Win32Color(color));
			if (!m_IsBrushSetup)
			{
				m_OldBrush = Wingdi.SelectObject(m_OffscreenDC, hbrush);
				m_IsBrushSetup = true;
			}
			else 
			{
				Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, hbrush));
			}
			m_BrushColor = color;
			m_IsHollow = false;
		}

		private void SetupHollowBrush()
		{
			// The null brush is a stock object, so it is fetched rather than created.
			if (m_IsHollow) return;

			IntPtr hbrush = Wingdi.GetStockObject(Wingdi.NULL_BRUSH);
			if (!m_IsBrushSetup)
			{
				m_OldBrush = Wingdi.SelectObject(m_OffscreenDC, hbrush);
				m_IsBrushSetup = true;
			}
			else 
			{
				Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, hbrush));
			}
			m_IsHollow = true;
		}

		//
		// Summary:
		//	Selects font by Win32 API
	
		private void SetupFont(Font font)
		{
			if (font == m_Font) return;

			// Build LOGFONT formatted data
			Wingdi.LOGFONT logfont = new Wingdi.LOGFONT();
			IntPtr screenDC = Winuser.GetDC(IntPtr.Zero);
			int pixelsPerInch = Winuser.GetDeviceCaps(screenDC, LOGPIXELSY);
			Winuser.ReleaseDC(IntPtr.Zero, screenDC);
			// Converts points to pixels, where one point is 1/72 inch. At 96 dpi an 8 pt font
			// gives 8 * 96 / 72 = 10.67; adding 0.5 and truncating gives 11, and lfHeight becomes
			// -11. A negative height asks GDI to match the character height rather than the cell
			// height.
			float emHeight = font.Size * pixelsPerInch / 72f;
			int height = (int)(emHeight + 0.5);
			logfont.lfHeight = -height;
			logfont.lfWidth = 0;
			logfont.lfEscapement = 0;
			logfont.lfOrientation = 0;
			// Bold maps to weight 700 and anything else to 400. Italic, underline and strikeout
			// become flag bytes of 1 or 0.
			logfont.lfWeight = (font.Style & FontStyle.Bold) == FontStyle.Bold ? 700 : 400; 
			logfont.lfItalic = (font.Style & FontStyle.Italic) == FontStyle.Italic ? (byte)1 : (byte)0;
			logfont.lfUnderline = (font.Style & FontStyle.Underline) == FontStyle.Underline ? (byte)1 : (byte)0;
			logfont.lfStrikeOut = (font.Style & FontStyle.Strikeout) == FontStyle.Strikeout ? (byte)1 : (byte)0;
			logfont.lfCharSet = 1;
			logfont.lfOutPrecision = 0;
			logfont.lfClipPrecision = 0;
			logfont.lfQuality = 0;
			logfont.lfPitchAndFamily = 0;
			logfont.lfFaceName = font.Name;

			// Follows the same pattern as SetupPen: the first font saves the DC's original, and
			// later fonts delete the font they replace.
			IntPtr win32Font = Wingdi.CreateFontIndirect(ref logfont);
			if (!m_IsFontSetup)
			{
				m_OldFont = Wingdi.SelectObject(m_OffscreenDC, win32Font);
				m_IsFontSetup = true;
			}
			else
			{
				Wingdi.DeleteObject(Wingdi.SelectObject(m_OffscreenDC, win32Font));
			}

			m_Font = font;
		}

		private uint Win32Color(Color color)
		{
			// Packs the color into a COLORREF with red in the low byte. For example, R=0x12,
			// G=0x34, B=0x56 gives 0x00563412; alpha is dropped.
			return ((uint)color.R | 
				((uint)color.G << 8) | 
				((uint)color.B << 16));
		}

		#endregion
	}
}
#endregion

#region DeviceInformation

namespace Device 
{	
	/// <summary>
	/// Holds device facts that ReadDeviceInfo fills in. Every field starts as an empty string, and
	/// Manufacturer, Platform and Model are only ever set to "-".
	/// </summary>
	public class DeviceInfo 
	{
		#region Variables
		string	m_DeviceId = "";
		string	m_DeviceName = "";
		string	m_Manufacturer = "";
		string	m_OsVersion = "";
		string	m_Platform = "";
		string	m_Model = "";
		string	m_Language = "";
		#endregion
		#region Properties
		public string DeviceId
		{
			get
			{
				return m_DeviceId;
			}
		}

		public string DeviceName
		{
			get
			{
				return m_DeviceName;
			}
		}

		public string Manufacturer
		{
			get
			{
				return m_Manufacturer;
			}
		}

		public string OsVersion
		{
			get
			{
				return m_OsVersion;
			}
		}

		public string Platform
		{
			get
			{
				return m_Platform;
			}
		}

		public string Language
		{
			get
			{
				return m_Language;
			}
		}

		public string Model
		{
			get
			{
				return m_Model;
			}
		}
		#endregion

		#region Public functions
		public bool ReadDeviceInfo()
		{
			m_Manufacturer = "-";
			m_Platform = "-";
			m_Model = "-";
			// The first 4 bytes are set to the buffer's size before GetVersionEx reads that size
			// field; the MemoryStream only serves to write those 4 bytes.
			byte[] buffer = new byte[148];
			MemoryStream ms = new MemoryStream(buffer, 0, buffer.Length, true, true);
			ms.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
			Winbase.GetVersionEx(buffer);
			// Major, minor and build are read as 32-bit values at offsets 4, 8 and 12. For
			// example, 5, 2 and 1235 become "5.2.1235".
			uint majorVersion = BitConverter.ToUInt32(buffer, 4);
			uint minorVersion = BitConverter.ToUInt32(buffer, 8);
			uint buildNumber = BitConverter.ToUInt32(buffer, 12);
			m_OsVersion = majorVersion.ToString() + '.' + minorVersion.ToString() + '.' + buildNumber.ToString();
			// OsVersion and Language are set before any TAPI call, so they keep their values even
			// when the method later returns false.
			m_Language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			
			IntPtr systemRoot = IntPtr.Zero, platform1 = IntPtr.Zero;
			try
			{
				Tapi.LINEINITIALIZEEXPARAMS platformCriteria = new Tapi.LINEINITIALIZEEXPARAMS();
				platformCriteria.dwTotalSize = (uint)Marshal.SizeOf(typeof(Tapi.LINEINITIALIZEEXPARAMS));
				platformCriteria.dwOptions = 2u;

				uint flags = 0;
				uint mask = 0x00020002u;
				int error = 0;
				// Each TAPI step runs only if the previous one returned 0, and any failure returns
				// false. The finally block still closes the line and shuts TAPI down if either was
				// opened.
				error = Tapi.lineInitializeEx(ref systemRoot, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref flags, ref mask, ref platformCriteria);

				uint platformFlags = 0;
				Tapi.LINEEXTENSIONID platformSpec = new Tapi.LINEEXTENSIONID();
				if (error == 0) error = Tapi.lineNegotiateAPIVersion(systemRoot, 0u, 0u, uint.MaxValue, ref platformFlags, ref platformSpec);

				Tapi.LINECALLPARAMS platformEnum = new Tapi.LINECALLPARAMS();
				platformEnum.dwTotalSize = (uint)Marshal.SizeOf(typeof(Tapi.LINECALLPARAMS));
				if (error == 0) error = Tapi.lineOpen(systemRoot, 0u, ref platform1, platformFlags, 0u, 0u, 1u, 0u, ref platformEnum);
				if (error != 0) return false;

				if (error == 0) 
				{
					byte[] buffer2 = new byte[52];
					MemoryStream ms2 = new MemoryStream(buffer2, 0, buffer2.Length, true, true);
					ms2.Write(BitConverter.GetBytes(buffer2.Length), 0, 4);

					// The general-info buffer starts at 52 bytes with its size in the first 4.
					// TAPI reports the size it needs at offset 4; while that exceeds the buffer, a
					// buffer of that size is allocated and the call is repeated.
					while (true)
					{
						error = Tapi.lineGetGeneralInfo(platform1, buffer2);
						if (error != 0) 
						{
							return false;
						}
						uint dwSize = BitConverter.ToUInt32(buffer2, 4);
						if (dwSize <= buffer2.Length) break;
						buffer2 = new byte[dwSize];
						ms2 = new MemoryStream(buffer2, 0, buffer2.Length, true, true);
						ms2.Write(BitConverter.GetBytes(buffer2.Length), 0, 4);
					}
					// The id and the name are length/offset pairs, at offsets 36/40 and 44/48,
					// pointing into the same buffer, and are decoded as UTF-16. The id loses its
					// dashes, and both strings are cut to 15 characters.
					uint dwDeviceIDLength = BitConverter.ToUInt32(buffer2, 36);
					uint dwDeviceIDOffset = BitConverter.ToUInt32(buffer2, 40);
					m_DeviceId = System.Text.Encoding.Unicode.GetString(buffer2, (int)dwDeviceIDOffset, (int)dwDeviceIDLength);
					m_DeviceId = m_DeviceId.Replace("-", "");
					if (m_DeviceId.Length > 15) m_DeviceId = m_DeviceId.Substring(0, 15);

					uint dwNameLength = BitConverter.ToUInt32(buffer2, 44);
					uint dwNameOffset = BitConverter.ToUInt32(buffer2, 48);
					m_DeviceName = System.Text.Encoding.Unicode.GetString(buffer2, (int)dwNameOffset, (int)dwNameLength);
					if (m_DeviceName.Length > 15) m_DeviceName = m_DeviceName.Substring(0, 15);
				}
			}
			finally
			{
				// The line handle is closed before the TAPI instance is shut down, the reverse of
				// the order in which they were opened.
				if (platform1 != IntPtr.Zero) { Tapi.lineClose(platform1); }
				if (systemRoot != IntPtr.Zero) { Tapi.lineShutdown(systemRoot); }
			}
			return true;

		}
		#endregion
	}
}
#endregion

#region Icons cache
namespace Device 
{
	/// <summary>
	/// Caches shell icon handles by file extension. The cache owns them, so a caller must not
	/// destroy a returned handle, which stays valid until the cache is flushed or disposed.
	/// </summary>
	public class IconHandleCache : IDisposable
	{
		private bool m_Disposed = false;

		private Hashtable cache = new Hashtable();

		public IconHandleCache()
		{
		}

		~IconHandleCache()
		{
			ReleaseResources(false);
		}

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}

		#region protected routines

		protected virtual void ReleaseResources(bool disposing)
		{
			if (!m_Disposed)
			{
				// Icons are destroyed only through Dispose; the finalizer path skips Reset.
				if (disposing)
				{
					this.Reset();
				}
			}    

			m_Disposed = true;
		}

		#endregion

		public IntPtr GetIconHandle(string filename, bool large)
		{
			// Large and small icons of one extension are cached apart.
			string ext = Path.GetExtension(filename) + (large ? "" : ":small");

			// Keys look like ".txt" for a large icon and ".txt:small" for a small one. All files
			// with no extension share the key "" or ":small".
			if (!cache.Contains(ext))
			{
				// At 100 entries the whole cache is flushed and its icons are destroyed before the
				// new one is added, so every handle returned earlier becomes invalid.
				if (cache.Count >= 100)
				{
					Reset();
				}
				byte[] fileInfo = new byte[692];
				uint flags = Shellapi.SHGFI_ICON;
				if (!large) flags = flags | Shellapi.SHGFI_SMALLICON;
				// A failed lookup returns IntPtr.Zero and is not cached, so the next call for that
				// extension tries again.
				if (Shellapi.SHGetFileInfo(filename, 0u, fileInfo, (uint)fileInfo.Length, flags) == 0)
				{
					return IntPtr.Zero;
				}

				// The icon handle is read as a 32-bit value from the first 4 bytes of the info
				// buffer.
				IntPtr hIcon = new IntPtr(BitConverter.ToInt32(fileInfo, 0));
				cache.Add(ext, hIcon);
				return hIcon;
			}

			return (IntPtr)cache[ext];
		}

		private void Reset()
		{
			IntPtr hIcon;
			foreach (Object key in cache.Keys)
			{
				hIcon = (IntPtr)cache[key as String];
				Winuser.DestroyIcon(hIcon);
			}
			cache.Clear();
		}
	}
}
#endregion

#region Window and drawing
namespace Device 
{
	public class LabelPainter 
	{
		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;

		/// <summary>
		/// These hold the ratio of screen DPI to 96, set once in the static constructor. At 192 dpi
		/// the ratio is 2.0 and ScaleX(10) returns 20; results are truncated toward zero.
		/// </summary>
		static readonly double DOT_PER_INCH_X;
		static readonly double DOT_PER_INCH_Y;

		static LabelPainter()
		{
			IntPtr hdc = Winuser.GetDC(IntPtr.Zero);
			DOT_PER_INCH_X = Winuser.GetDeviceCaps(hdc, LOGPIXELSX) / 96.0;
			DOT_PER_INCH_Y = Winuser.GetDeviceCaps(hdc, LOGPIXELSY) / 96.0;
			Winuser.ReleaseDC(IntPtr.Zero, hdc);
		}

		public static void DrawLabel(Graphics g, Rectangle rect, string header, Color color)
		{
			// The font is created anew on each call and disposed after drawing.
			Font boldFont = new Font("Tahoma", 8, FontStyle.Bold);
			DrawLabelWithFont(g, rect, header, color, boldFont);
			boldFont.Dispose();
		}

		public static void DrawLabelWithFont(Graphics g, Rectangle rect, string header, Color color, Font font)
		{
			SizeF titleSize = g.MeasureString(header, font);
			// Draws a frame whose top edge has a gap for the header. The text starts at Left+8,
			// and the top line resumes 4 px after the text, at half the text height, so the line
			// meets the text's middle. From there it runs right, down, across the bottom, up the
			// left side, and back to Left+4. With Left=0 and a text width of 50, the gap spans x=4
			// to x=62.
			Point p1 = new Point(rect.Left + 4 + 4 + (int)titleSize.Width + 4, rect.Top + (int)(titleSize.Height / 2));
			Point p2 = new Point(rect.Right, p1.Y);
			Point p3 = new Point(p2.X, rect.Bottom);
			Point p4 = new Point(rect.Left, p3.Y);
			Point p5 = new Point(rect.Left, p1.Y);
			Point p6 = new Point(rect.Left + 4, p1.Y);
			Pen framePen = new Pen(color);
			g.DrawLine(framePen, p1.X, p1.Y, p2.X, p2.Y);
			g.DrawLine(framePen, p2.X, p2.Y, p3.X, p3.Y);
			g.DrawLine(framePen, p3.X, p3.Y, p4.X, p4.Y);
			g.DrawLine(framePen, p4.X, p4.Y, p5.X, p5.Y);
			g.DrawLine(framePen, p5.X, p5.Y, p6.X, p6.Y);
			Brush textBrush = new SolidBrush(color);
			g.DrawString(header, font, textBrush, (float)rect.Left + 4 + 4, (float)rect.Top);
			textBrush.Dispose();
			framePen.Dispose();
		}

		public static void DrawCenteredLabel(string sText, Font oFont, Control oForm, DrawMode nMode, int nTop)
		{
			using (Graphics g = oForm.CreateGraphics())
			{
				DrawAlignedLabel(sText, oFont, oForm, nMode, nTop, g);
			}
		}

		public static void DrawAlignedLabel(string sText, Font oFont, Control oForm, DrawMode nMode, int nTop, Graphics g)
		{
			// Only Centered draws anything; Disabled and Hidden produce no output.
			switch(nMode) 
			{
			case DrawMode.Centered:
				int width = (int)g.MeasureString(sText, oFont).Width;
				// The text is centered on the control's width, so text wider than the control gets
				// a negative left edge.
				int left = (oForm.Width - width) / 2;
				using (Brush textBrush = new SolidBrush(Color.Black))
				{
					g.DrawString(sText, oFont, textBrush, left, nTop);
				}
				break;
			}
		}

		public static void DrawIcon(Icon icon, int left, int top, Graphics g)
		{
			// The icon goes through an ImageList to obtain an Image at the icon's size. The
			// attributes, the image and the list are disposed after drawing.
			ImageList imgList = new ImageList();
			imgList.ImageSize = new System.Drawing.Size(icon.Width, icon.Height);
			imgList.Images.Add(icon);
			Image img = imgList.Images[0];

			Color transColor = System.Drawing.Color.Empty;
			System.Drawing.Imaging.ImageAttributes ImgAttributes = new System.Drawing.Imaging.ImageAttributes();
			ImgAttributes.SetColorKey(transColor, transColor);

			System.Drawing.Rectangle ImageRect = new System.Drawing.Rectangle(left, top, img.Width, img.Height);
			g.DrawImage(img, ImageRect, 0, 0, img.Width, img.Height, System.Drawing.GraphicsUnit.Pixel, ImgAttributes);
			ImgAttributes.Dispose();
			img.Dispose();
			imgList.Dispose();
		}

		public static int ScaleX(int x)
		{
			return (int)(x * DOT_PER_INCH_X);
		}

		public static int ScaleY(int y)
		{
			return (int)(y * DOT_PER_INCH_Y);
		}
	
		private LabelPainter() { }

		#region Enumeration declaration

		public enum DrawMode
		{
			Disabled = 0,
			Centered = 1,
			Hidden = 2,
		}

		#endregion
	}
}
#endregion

#region Icon factory
namespace Device 
{
	public class IconFactory
	{
		private const int SM_CXICON = 11;
		private const int SM_CYICON = 12;
		private const int SM_CXSMICON = 49;
		private const int SM_CYSMICON = 50;

		#region Public

		public static Icon CreateIconFromBitmap(IntPtr hIcon, bool large)
		{
			// Builds an in-memory .ico from the handle and loads it as a managed Icon.
			return new Icon(new MemoryStream(ExtractIconData(hIcon, large)));
		}
		#endregion

		#region Private
		private static byte[] ExtractIconData(IntPtr hIcon, bool large)
		{
			MemoryStream iconStream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(iconStream);

			IntPtr hdc = Winuser.GetDC(IntPtr.Zero);
			int width, height;
			// The size comes from system metrics, not from hIcon, so the icon is drawn at the
			// system's large or small icon size.
			if (large)
			{
				width = Winuser.GetSystemMetrics(SM_CXICON);
				height = Winuser.GetSystemMetrics(SM_CYICON);
			}
			else
			{
				width = Winuser.GetSystemMetrics(SM_CXSMICON);
				height = Winuser.GetSystemMetrics(SM_CYSMICON);
			}
			
			Wingdi.BITMAPINFOHEADER bitmapHeader = new Wingdi.BITMAPINFOHEADER();
			bitmapHeader.biCompression = 0;
			bitmapHeader.biHeight = height;
			bitmapHeader.biWidth = width;
			bitmapHeader.biSize = (uint)Marshal.SizeOf(typeof(Wingdi.BITMAPINFOHEADER));
			bitmapHeader.biPlanesAndBitCount = 0x00080001;	// 1 plane, 8 bits per pixel
			// Rows are padded to 4 bytes. For width 32 at 8 bpp, (256 + 31) & ~31 gives 256 bits,
			// or 32 bytes per row, and 32 rows give 1024 bytes.
			bitmapHeader.biSizeImage = (uint)((((width * 8 + 31) & ~31) >> 3) * height);
			bitmapHeader.biXPelsPerMeter = 2834;
			bitmapHeader.biYPelsPerMeter = 2834;
			IntPtr bits;
			IntPtr hbmColor = Wingdi.CreateDIBSection(hdc, bitmapHeader, 1u, out bits, IntPtr.Zero, 0u);
			IntPtr PaintDC = Winuser.CreateCompatibleDC(hdc);
			IntPtr oldBitmap = Wingdi.SelectObject(PaintDC, hbmColor);
			// Only the color part of the icon is drawn into the 8-bit DIB section; its pixels are
			// then read through bits.
			Winuser.DrawIconEx(PaintDC, 0, 0, hIcon, 0, 0, 0u, 0, Winuser.DI_Flags.DI_IMAGE);
			Wingdi.SelectObject(PaintDC, oldBitmap);

			// Writes the icon directory: reserved 0, type 1, one image. Then comes the single
			// entry, with width and height as bytes and a zero color count and reserved byte.
			writer.Write((short)0);
			writer.Write((short)1);
			writer.Write((short)1);
			writer.Write((byte)width);
			writer.Write((byte)height);
			writer.Write((byte)0);
			writer.Write((byte)0);
			writer.Write((ushort)1);	// Number of color planes
			writer.Write((ushort)8);	// Number of bits per pixel
			// The size field is written as 0 and patched at the end once dataLength is known. The
			// image offset is bsStartpos + 8 = 22, the first byte after the 14 bytes so far plus
			// the 8-byte size and offset pair.
			int bsStartpos = (int)iconStream.Position;
			int dataLength = Marshal.SizeOf(typeof(Wingdi.BITMAPINFOHEADER));
			writer.Write(0);
			writer.Write(bsStartpos + 8);

			int[] rgb = new int[256];
			IntPtr palette = Wingdi.GetStockObject(Wingdi.DEFAULT_PALETTE);
			// Takes the stock default palette's colors, up to 256. Their count goes into biClrUsed
			// and, at 4 bytes each, into dataLength.
			uint nCols = Wingdi.GetPaletteEntries(palette, 0u, 256u, rgb);

			dataLength += (int)(nCols * 4);

			writer.Write(bitmapHeader.biSize);				// biSize
			writer.Write(bitmapHeader.biWidth);				// biWidth
			// Icon bitmaps record twice the height, because the mask rows follow the color rows.
			writer.Write(bitmapHeader.biHeight * 2);			// biHeight * 2
			writer.Write(bitmapHeader.biPlanesAndBitCount);				// biPlanes and biBitCount
			writer.Write(bitmapHeader.biCompression);				// biCompression
			writer.Write(bitmapHeader.biSizeImage);				// biSizeImage
			writer.Write(bitmapHeader.biXPelsPerMeter);				// biXPelsPerMeter
			writer.Write(bitmapHeader.biYPelsPerMeter);				// biYPelsPerMeter
			writer.Write(nCols);						// biClrUsed
			writer.Write(0);						// biClrImportant

			for(int j =0; j<nCols; j++)
			{
				// Each palette entry is written as bits 16-23, then 8-15, then 0-7, then a zero
				// byte, giving the four bytes per color counted in dataLength.
				writer.Write((byte)(((rgb[j])>>16)&0xFF));
				writer.Write((byte)(((rgb[j])>>8)&0xFF));
				writer.Write((byte)(((rgb[j])>>0)&0xFF));
				writer.Write((byte)0);
			}

			//Fill image data.
			byte[] data = new byte[bitmapHeader.biSizeImage];
			Marshal.Copy(bits, data, 0, (int)bitmapHeader.biSizeImage);
			writer.Write(data, 0, (int)bitmapHeader.biSizeImage);
			dataLength += (int)bitmapHeader.biSizeImage;

			// mask
			bitmapHeader.biPlanesAndBitCount = 0x00010001;	// 1 plane, 1 bit per pixel
			// The mask is 1 bit per pixel with the same row padding: width 32 gives 4 bytes per
			// row and 128 bytes for 32 rows.
			bitmapHeader.biSizeImage = (uint)((((width + 31) & ~31) >> 3) * height);
			IntPtr hbmMask = Wingdi.CreateDIBSection(hdc, bitmapHeader, 0u, out bits, IntPtr.Zero, 0u);
			oldBitmap = Wingdi.SelectObject(PaintDC, hbmMask);
			Winuser.DrawIconEx(PaintDC, 0, 0, hIcon, 0, 0, 0u, 0, Winuser.DI_Flags.DI_MASK);
			Wingdi.SelectObject(PaintDC, oldBitmap);

			//Fill image data.
			data = new byte[bitmapHeader.biSizeImage];
			Marshal.Copy(bits, data, 0, (int)bitmapHeader.biSizeImage);
			writer.Write(data, 0, (int)bitmapHeader.biSizeImage);
			dataLength += (int)bitmapHeader.biSizeImage;
			// Seeks back to patch in the size: header size + 4 * palette colors + color bits +
			// mask bits. For 32x32 that is the header + 4 * nCols + 1024 + 128.
			writer.BaseStream.Position = bsStartpos;
			writer.Write(dataLength);
			Wingdi.DeleteObject(hbmColor);
			Wingdi.DeleteObject(hbmMask);
			Wingdi.DeleteDC(PaintDC);
			Winuser.ReleaseDC(IntPtr.Zero, hdc);

			return iconStream.ToArray();
		}

		public static bool DrawPicture(IntPtr hIcon, IntPtr hDC, int x, int y)
		{
			// Returns whatever DrawIconEx returns; the DC obtained for hDC is released before
			// returning.
			IntPtr hMaskDC = Winuser.GetDC(hDC);
			bool result = Winuser.DrawIconEx(hMaskDC, x, y, hIcon, 0, 0, 0u, 0, Winuser.DI_Flags.DI_NORMAL);
			Winuser.ReleaseDC(hDC, hMaskDC);
			return result;
		}

	}
	#endregion
}
#endregion
