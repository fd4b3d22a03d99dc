using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using C;
using Gdi = FileEncryption.b;
using GdiTypes = CryptoApi.b;
using Shell = B.b;
using Rect = B.a.A;
using DeviceApi = C.A;
using SystemApi = StreamEncryption.A;

#region Device Helper 

namespace Device
{
	//
	// Summary:
	//	Renders text easily in double-buffered mode
	public class GdiTextRenderer : IDisposable
	{
		private const int LOGPIXELSY = 90;

		private IntPtr	m_OffscreenDC;
		private int		m_Width;
		private int		m_Height;
		private bool	m_Disposed;
		private bool	m_IsFontSetup;
		private bool	m_IsSetup;
		private bool	m_IsClean;
		private bool	m_IsBrushSetup;
		private IntPtr	m_OldBitmap;
		private IntPtr	m_OldPen;
		private IntPtr	m_OldBrush;
		private IntPtr	m_OldFont;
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
			if (!m_Disposed)
			{
				if (m_IsSetup)
				{
					Gdi.a(Gdi.A(m_OffscreenDC, m_OldBitmap));
				}
				if (m_IsClean)
				{
					Gdi.a(Gdi.A(m_OffscreenDC, m_OldPen));
				}
				if (m_IsBrushSetup)
				{
					Gdi.a(Gdi.A(m_OffscreenDC, m_OldBrush));
				}
				if (m_IsFontSetup)
				{
					Gdi.a(Gdi.A(m_OffscreenDC, m_OldFont));
				}
				Gdi.uz(m_OffscreenDC);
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

			Gdi.au size = new Gdi.au();
			Gdi.A(m_OffscreenDC, text, text.Length, 0, IntPtr.Zero, IntPtr.Zero, ref size);
			return new Size(size.A, size.a);
		}
	
		//
		// Summary:
		//	Renders text
		public void DrawText(string text, Font font, Color foreColor, Color backColor, Rectangle rc)
		{
			SetupFont(font);

			if (foreColor != m_FontForeColor) 
			{ 
				Gdi.A(m_OffscreenDC, Win32Color(foreColor));
				m_FontForeColor = foreColor;
			}
			if (backColor != m_FontBackColor) 
			{ 
				Gdi.a(m_OffscreenDC, Win32Color(backColor));
				m_FontBackColor = backColor;
			}

			Rect r = new Rect(rc.Left, rc.Top, rc.Right, rc.Bottom);
			Gdi.A(m_OffscreenDC, text, text.Length, ref r, 32u);
		}
	
		//
		// Summary:
		//	Set off-screeen device spec
		public void SetClipSize(int width, int height)
		{
			IntPtr bitmap = Gdi.ux(m_OffscreenDC, width, height);
			Gdi.a(Gdi.A(m_OffscreenDC, bitmap));
			m_Width = width;
			m_Height = height;
		}
		
		//
		// Summary:
		//	Flushing in-memory data to screen
		public void CopyTo(IntPtr drawDC )
		{
			Gdi.A(drawDC,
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
			GdiTypes.ay bitmap = new GdiTypes.ay();

			// Get image data
			Gdi.A(hBitmap, Marshal.SizeOf(bitmap), ref bitmap);

			IntPtr currentDC = Gdi.A(m_OffscreenDC);
			IntPtr originalBitmap = Gdi.A(currentDC, hBitmap);

			// Copy image
			Gdi.A(m_OffscreenDC, xDest, yDest, bitmap.a, bitmap.B, currentDC, 0, 0, bitmap.a, bitmap.B, Gdi.A(currentDC, 0, 0));

			// Restore originalBitmap
			Gdi.A(currentDC, originalBitmap);
			Gdi.uz(currentDC);
		}

		// 
		// Summary:
		//	Draws an icon at the given position.
		public void DrawBitmapAt(IntPtr hIcon, int xDest, int yDest)
		{
			CursorInfo.A(m_OffscreenDC, xDest, yDest, hIcon, 0, 0, 0u, 0, CursorInfo.B.B);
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
			Gdi.A(m_OffscreenDC, rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		private void SetupPen(Color color)
		{
			if (color == m_PenColor) return;

			IntPtr hpen = Gdi.A(0, 0, Win32Color(color));
			if (!m_IsClean)
			{
				m_OldPen = Gdi.A(m_OffscreenDC, hpen);
				m_IsClean = true;
			}
			else 
			{
				Gdi.a(Gdi.A(m_OffscreenDC, hpen));
			}
			m_PenColor = color;
		}

		private void SetupSolidBrush(Color color)
		{
			if (color == m_BrushColor && !m_IsHollow) return;

			IntPtr hbrush = Gdi.A(Win32Color(color));
			if (!m_IsBrushSetup)
			{
				m_OldBrush = Gdi.A(m_OffscreenDC, hbrush);
				m_IsBrushSetup = true;
			}
			else 
			{
				Gdi.a(Gdi.A(m_OffscreenDC, hbrush));
			}
			m_BrushColor = color;
			m_IsHollow = false;
		}

		private void SetupHollowBrush()
		{
			if (m_IsHollow) return;

			IntPtr hbrush = Gdi.A(5);
			if (!m_IsBrushSetup)
			{
				m_OldBrush = Gdi.A(m_OffscreenDC, hbrush);
				m_IsBrushSetup = true;
			}
			else 
			{
				Gdi.a(Gdi.A(m_OffscreenDC, hbrush));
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
			GdiTypes.ax logfont = new GdiTypes.ax();
			IntPtr screenDC = CursorInfo.vf(IntPtr.Zero);
			int pixelsPerInch = Gdi.uw(screenDC, LOGPIXELSY);
			CursorInfo.A(IntPtr.Zero, screenDC);
			float emHeight = font.Size * pixelsPerInch / 72f;
			int height = (int)(emHeight + 0.5);
			logfont.ip = -height;
			logfont.a = 0;
			logfont.B = 0;
			logfont.b = 0;
			logfont.C = (font.Style & FontStyle.Bold) == FontStyle.Bold ? 700 : 400; 
			logfont.iq = (font.Style & FontStyle.Italic) == FontStyle.Italic ? (byte)1 : (byte)0;
			logfont.ir = (font.Style & FontStyle.Underline) == FontStyle.Underline ? (byte)1 : (byte)0;
			logfont.it = (font.Style & FontStyle.Strikeout) == FontStyle.Strikeout ? (byte)1 : (byte)0;
			logfont.iu = 1;
			logfont.iv = 0;
			logfont.c = 0;
			logfont.D = 0;
			logfont.d = 0;
			logfont.iw = font.Name;

			IntPtr win32Font = Gdi.A(logfont.A());
			if (!m_IsFontSetup)
			{
				m_OldFont = Gdi.A(m_OffscreenDC, win32Font);
				m_IsFontSetup = true;
			}
			else
			{
				Gdi.a(Gdi.A(m_OffscreenDC, win32Font));
			}

			m_Font = font;
		}

		private uint Win32Color(Color color)
		{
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
			byte[] buffer = new byte[148];
			MemoryStream ms = new MemoryStream(buffer, 0, buffer.Length, true, true);
			ms.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
			SystemApi.hq(buffer);
			uint dw1 = BitConverter.ToUInt32(buffer, 4);
			uint dw2 = BitConverter.ToUInt32(buffer, 8);
			uint dw3 = BitConverter.ToUInt32(buffer, 12);
			m_OsVersion = dw1.ToString() + '.' + dw2.ToString() + '.' + dw3.ToString();
			m_Language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			
			IntPtr systemRoot = IntPtr.Zero, platform1 = IntPtr.Zero;
			try
			{
				DeviceApi.ao platformCriteria = new DeviceApi.ao();
				platformCriteria.A = (uint)Marshal.SizeOf(typeof(DeviceApi.ao));
				platformCriteria.b = 2u;

				uint flags = 0;
				uint mask = 0x00020002u;
				int error = 0;
				error = DeviceApi.hg(ref systemRoot, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref flags, ref mask, ref platformCriteria);

				uint platformFlags = 0;
				DeviceApi.ap platformSpec = new DeviceApi.ap();
				if (error == 0) error = DeviceApi.hg(systemRoot, 0u, 0u, uint.MaxValue, ref platformFlags, ref platformSpec);

				DeviceApi.b platformEnum = new DeviceApi.b();
				platformEnum.A = (uint)Marshal.SizeOf(typeof(DeviceApi.b));
				if (error == 0) error = DeviceApi.hg(systemRoot, 0u, ref platform1, platformFlags, 0u, 0u, 1u, 0u, ref platformEnum);

				if (error == 0) 
				{
					byte[] buffer2 = new byte[52];
					MemoryStream ms2 = new MemoryStream(buffer2, 0, buffer2.Length, true, true);
					ms2.Write(BitConverter.GetBytes(buffer2.Length), 0, 4);

					while (true)
					{
						error = DeviceApi.hg(platform1, buffer2);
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
				if (platform1 != IntPtr.Zero) { DeviceApi.a(platform1); }
				if (systemRoot != IntPtr.Zero) { DeviceApi.hg(systemRoot); }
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
			string ext = Path.GetExtension(filename);

			if (!cache.Contains(ext))
			{
				if (cache.Count >= 100)
				{
					Reset();
				}
				byte[] fileInfo = new byte[692];
				uint flags = 0x100;
				if (!large) flags = flags | 1;
				if (Shell.A(filename, 0u, fileInfo, (uint)fileInfo.Length, flags) == 0)
				{
					return IntPtr.Zero;
				}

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
				CursorInfo.vh(hIcon);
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

		static readonly double DOT_PER_INCH_X;
		static readonly double DOT_PER_INCH_Y;

		static LabelPainter()
		{
			IntPtr hdc = CursorInfo.vf(IntPtr.Zero);
			DOT_PER_INCH_X = CursorInfo.ve(hdc, LOGPIXELSX) / 96.0;
			DOT_PER_INCH_Y = CursorInfo.ve(hdc, LOGPIXELSY) / 96.0;
			CursorInfo.A(IntPtr.Zero, hdc);
		}

		public static void DrawLabel(Graphics g, Rectangle rect, string header, Color color)
		{
			Font boldFont = new Font("Tahoma", 8, FontStyle.Bold);
			DrawLabelWithFont(g, rect, header, color, boldFont);
		}

		public static void DrawLabelWithFont(Graphics g, Rectangle rect, string header, Color color, Font font)
		{
			SizeF titleSize = g.MeasureString(header, font);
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
			switch(nMode) 
			{
			case DrawMode.Centered:
				int width = (int)g.MeasureString(sText, oFont).Width;
				int left = (oForm.Width - width) / 2;
				g.DrawString(sText, oFont, new SolidBrush(Color.Black), left, nTop);
				break;
			}
		}

		public static void DrawIcon(Icon icon, int left, int top, Graphics g)
		{
			ImageList imgList = new ImageList();
			imgList.ImageSize = new System.Drawing.Size(icon.Height, icon.Width);
			imgList.Images.Add(icon);
			Image img = imgList.Images[0];

			Color transColor = System.Drawing.Color.Empty;
			System.Drawing.Imaging.ImageAttributes ImgAttributes = new System.Drawing.Imaging.ImageAttributes();
			ImgAttributes.SetColorKey(transColor, transColor);

			System.Drawing.Rectangle ImageRect = new System.Drawing.Rectangle(left, top, img.Width, img.Height);
			g.DrawImage(img, ImageRect, 0, 0, img.Width, img.Height, System.Drawing.GraphicsUnit.Pixel, ImgAttributes);
		}

		public static int ScaleX(int cd)
		{
			return (int)(cd * DOT_PER_INCH_X);
		}

		public static int ScaleY(int cd)
		{
			return (int)(cd * DOT_PER_INCH_Y);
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
			return new Icon(new MemoryStream(ExtractIconData(hIcon, large)));
		}
		#endregion

		#region Private
		private static byte[] ExtractIconData(IntPtr hIcon, bool large)
		{
			MemoryStream iconStream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(iconStream);

			IntPtr hdc = CursorInfo.vf(IntPtr.Zero);
			int width, height;
			if (large)
			{
				width = CursorInfo.vc(SM_CXICON);
				height = CursorInfo.vc(SM_CYICON);
			}
			else
			{
				width = CursorInfo.vc(SM_CXSMICON);
				height = CursorInfo.vc(SM_CYSMICON);
			}
			
			GdiTypes.B bitmapHeader = new GdiTypes.B();
			bitmapHeader.jc = 0;
			bitmapHeader.a = height;
			bitmapHeader.ja = width;
			bitmapHeader.A = (uint)Marshal.SizeOf(typeof(GdiTypes.B));
			bitmapHeader.jb = 0x00080001;	// 1 plane, 8 bits per pixel
			bitmapHeader.b = (uint)((((width * 8 + 31) & ~31) >> 3) * height);
			bitmapHeader.jd = 2834;
			bitmapHeader.je = 2834;
			IntPtr bits;
			IntPtr hbmColor = GdiTypes.A(hdc, bitmapHeader, 1u, out bits, IntPtr.Zero, 0u);
			IntPtr PaintDC = GdiTypes.A(hdc);
			IntPtr oldBitmap = GdiTypes.A(PaintDC, hbmColor);
			CursorInfo.A(PaintDC, 0, 0, hIcon, 0, 0, 0u, 0, CursorInfo.B.a);
			GdiTypes.A(PaintDC, oldBitmap);

			writer.Write((short)0);
			writer.Write((short)1);
			writer.Write((short)1);
			writer.Write((byte)width);
			writer.Write((byte)height);
			writer.Write((byte)0);
			writer.Write((byte)0);
			writer.Write((ushort)1);	// Number of color planes
			writer.Write((ushort)8);	// Number of bits per pixel
			int bsStartpos = (int)iconStream.Position;
			int dataLength = Marshal.SizeOf(typeof(GdiTypes.B));
			writer.Write(0);
			writer.Write(bsStartpos + 8);

			int[] rgb = new int[256];
			IntPtr q = GdiTypes.A(15);
			uint nCols = GdiTypes.A(q, 0u, 256u, rgb);

			dataLength += (int)(nCols * 4);

			writer.Write(bitmapHeader.A);				// biSize
			writer.Write(bitmapHeader.ja);				// biWidth
			writer.Write(bitmapHeader.a * 2);			// biHeight * 2
			writer.Write(bitmapHeader.jb);				// biPlanes and biBitCount
			writer.Write(bitmapHeader.jc);				// biCompression
			writer.Write(bitmapHeader.b);				// biSizeImage
			writer.Write(bitmapHeader.jd);				// biXPelsPerMeter
			writer.Write(bitmapHeader.je);				// biYPelsPerMeter
			writer.Write(nCols);						// biClrUsed
			writer.Write((int)0);						// biClrImportant

			for(int j =0; j<nCols; j++)
			{
				writer.Write((byte)(((rgb[j])>>16)&0xFF));
				writer.Write((byte)(((rgb[j])>>8)&0xFF));
				writer.Write((byte)(((rgb[j])>>0)&0xFF));
				writer.Write((byte)0);
			}

			//Fill image data.
			byte[] data = new byte[bitmapHeader.b];
			Marshal.Copy(bits, data, 0, (int)bitmapHeader.b);
			writer.Write(data, 0, (int)bitmapHeader.b);
			dataLength += (int)bitmapHeader.b;

			// mask
			bitmapHeader.jb = 0x00010001;	// 1 plane, 1 bit per pixel
			bitmapHeader.b = (uint)((((width + 31) & ~31) >> 3) * height);
			IntPtr hbmMask = GdiTypes.A(hdc, bitmapHeader, 0u, out bits, IntPtr.Zero, 0u);
			oldBitmap = GdiTypes.A(PaintDC, hbmMask);
			CursorInfo.A(PaintDC, 0, 0, hIcon, 0, 0, 0u, 0, CursorInfo.B.A);
			GdiTypes.A(PaintDC, oldBitmap);

			//Fill image data.
			data = new byte[bitmapHeader.b];
			Marshal.Copy(bits, data, 0, (int)bitmapHeader.b);
			writer.Write(data, 0, (int)bitmapHeader.b);
			dataLength += (int)bitmapHeader.b;
			writer.BaseStream.Position = bsStartpos;
			writer.Write(dataLength);
			GdiTypes.va(hbmColor);
			GdiTypes.va(hbmMask);
			GdiTypes.a(PaintDC);
			CursorInfo.A(IntPtr.Zero, hdc);

			byte[] payload = iconStream.ToArray();
			return payload;
		}

		public static bool DrawPicture(IntPtr hIcon, IntPtr hDC, int x, int y)
		{
			IntPtr hMaskDC = CursorInfo.vf(hDC);
			bool result = CursorInfo.A(hMaskDC, x, y, hIcon, 0, 0, 0u, 0, CursorInfo.B.B);
			CursorInfo.A(hDC, hMaskDC);
			return result;
		}

	}
	#endregion
}
#endregion
