using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using JalviBex.Common.PInvokeLibrary;


namespace JalviBex.Common
{
	/// <summary>
	/// Static helpers for DPI-scaled drawing; the scale factors are read once, when the class is
	/// first used.
	/// </summary>
	public class GraphicalUtilities
	{
		private static readonly double SCREEN_RESOLUTION_X;
		private static readonly double SCREEN_RESOLUTION_Y;

		static GraphicalUtilities()
		{
			// Get the screen resolution of the device
			IntPtr hdc = Winuser.GetDC(IntPtr.Zero);
			// Factor relative to 96 DPI; a 192 DPI screen gives 2.0, so ScaleX(8) returns 16.
			SCREEN_RESOLUTION_X = Winuser.GetDeviceCaps(hdc, Winuser.LOGPIXELSX) / 96.0;
			SCREEN_RESOLUTION_Y = Winuser.GetDeviceCaps(hdc, Winuser.LOGPIXELSY) / 96.0;
			// The screen DC is released at once because only the two DPI readings are kept.
			Winuser.ReleaseDC(IntPtr.Zero, hdc);
		}

		#region Private constructor

		// Private constructor to stop the class being instantiated
		private GraphicalUtilities()
		{
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Draws a frame to the given graphics object.
		/// A caption is drawn to the top left corner of the frame.
		/// Caption is drawn with bold Tahoma size 8 font.
		/// </summary>
		/// <param name="graphics">Graphics object on which frame is drawn</param>
		/// <param name="rectangle">Rectangle on which frame is drawn</param>
		/// <param name="caption">Caption string</param>
    /// <param name="color">Lines color</param>
    public static void DrawFrameWithCaption(Graphics graphics, Rectangle rectangle, string caption, Color color)
    {
      // Convenience overload that fixes the caption font at Tahoma 8 bold.
      Font font = new Font("Tahoma", 8, FontStyle.Bold);
      DrawFrameWithCaption(graphics, rectangle, caption, color, font);
      font.Dispose();
    }  //end DrawFrameWithCaption

    /// <summary>
    /// Draws a frame to the given graphics object.
    /// A caption is drawn to the top left corner of the frame.
    /// </summary>
    /// <param name="graphics">Graphics object on which frame is drawn</param>
    /// <param name="rectangle">Rectangle on which frame is drawn</param>
    /// <param name="caption">Caption string</param>
    /// <param name="color">Lines color</param>
    /// <param name="font">Font to be used with caption</param>
    public static void DrawFrameWithCaption(Graphics graphics, Rectangle rectangle, string caption, Color color, Font font)
		{
			// Calculate the lenght of the caption with the font
			SizeF captionSize = graphics.MeasureString(caption, font);
						
			// Calculate the corner points
			Point corner1 = new Point(rectangle.Left+4+4+(int)captionSize.Width+4,
				rectangle.Top+(int)(captionSize.Height/2));
			// The top line starts right of the caption (8 px inset, text width, 4 px gap) at half
			// the text height, so the line passes behind the caption's vertical centre.
			Point corner2 = new Point(rectangle.Right, corner1.Y);
			Point corner3 = new Point(corner2.X, rectangle.Bottom);
			Point corner4 = new Point(rectangle.Left, corner3.Y);
			Point corner5 = new Point(rectangle.Left, corner1.Y);
			// The short top-left segment ends 4 px from the left edge, leaving the caption gap
			// open.
			Point corner6 = new Point(rectangle.Left+4, corner1.Y);
			// Draw the frame
			Pen blackPen = new Pen(color);
			graphics.DrawLine(blackPen, corner1.X, corner1.Y, corner2.X, corner2.Y);
			graphics.DrawLine(blackPen, corner2.X, corner2.Y, corner3.X, corner3.Y);
			graphics.DrawLine(blackPen, corner3.X, corner3.Y, corner4.X, corner4.Y);
			graphics.DrawLine(blackPen, corner4.X, corner4.Y, corner5.X, corner5.Y);
			graphics.DrawLine(blackPen, corner5.X, corner5.Y, corner6.X, corner6.Y);

			// Draw the caption
      Brush brush = new SolidBrush(color);
			// The caption is drawn 8 px in from the left edge, which matches the gap left in the
			// top line.
			graphics.DrawString(caption, font, brush, rectangle.Left+4+4, rectangle.Top);
			brush.Dispose();
			blackPen.Dispose();
    }  //end DrawFrameWithCaption

		#region DrawString public methods
		/// <summary>
		/// Draws a string to the specified Graphics object with Graphics.CreateGraphics method.
		/// </summary>
		/// <param name="text">Drawn text</param>
		/// <param name="font">Font to be used</param>
		/// <param name="control">Control whose position and width determine the drawing position on y axel and on which string is drawn</param>
		/// <param name="alignment">Text alignment (HTextAlignment.AlignCenter)</param>
		/// <param name="positionY">Drawing position on the y axel</param>
		public static void DrawString(string text, Font font, Control control, HTextAlignment alignment, int positionY)
		{
			// The graphics object is created here and disposed after drawing.
			using ( Graphics graphics = control.CreateGraphics() )
			{
				DrawString (text, font, control, alignment, positionY, graphics);
			}
		}
	
		/// <summary>
		/// Draws a string to the specified Graphics object.
		/// </summary>
		/// <param name="text">Drawn text</param>
		/// <param name="font">Font to be used</param>
		/// <param name="control">Control whose position and width determine the drawing position on y axel and on which string is drawn</param>
		/// <param name="alignment">Text alignment (HTextAlignment.AlignCenter)</param>
		/// <param name="positionY">Drawing position on the y axel</param>
		/// <param name="graphics">Graphics object on which the string is drawn</param>
		public static void DrawString(string text, Font font, Control control, HTextAlignment alignment, int positionY, Graphics graphics)
		{
			// Only AlignCenter draws anything; AlignLeft and AlignRight fall through with no
			// output.
			switch (alignment)
			{
				case HTextAlignment.AlignCenter:
				{
					//calculate the width of the string on specified font
					int iStringWidth = (int)graphics.MeasureString(text, font).Width;
					// Centred in the control's own width; text wider than the control gets a
					// negative X and is clipped on both sides.
					int iXPosition = (control.Width - iStringWidth) / 2;
					// draw text
					using (Brush brush = new SolidBrush(Color.Black))
					{
						graphics.DrawString(text, font, brush, iXPosition, positionY);
					}
					break;
				}
			}
		}
		#endregion

		/// <summary>
		/// Convert the given icon to an image and draw it to the given point.
		/// </summary>
		/// <param name="icon">Icon to be drawn</param>
    /// <param name="iconLeftPosition">Left position of drawing area</param>
    /// <param name="iconTopPosition">Top position of drawing area</param>
		/// <param name="graphics">Graphics object on which the icon is drawn.</param>
		public static void DrawIconAsImage(Icon icon, int iconLeftPosition, int iconTopPosition, Graphics graphics)
		{
			// Create an image from the icon
			ImageList imageList = new ImageList();
			imageList.ImageSize = new Size(icon.Width, icon.Height);
			imageList.Images.Add(icon);
			Image image = imageList.Images[0];

			// Create ImageAttributes for the image
			Color transparentColor = Color.Empty;  // Transparent color
			ImageAttributes imageAttributes = new ImageAttributes();
			// Color.Empty is used as the colour key for both the low and the high bound.
			imageAttributes.SetColorKey(transparentColor, transparentColor);

			// Draw the image
			Rectangle destRect = new Rectangle(iconLeftPosition, iconTopPosition, image.Width, image.Height);
			// The whole source image is drawn at its own size, with no scaling.
			graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
			imageAttributes.Dispose();
			image.Dispose();
			imageList.Dispose();
		}
		#endregion // Public methods

    #region Enumerations
    #region TextAlignment
    /// <summary>
    /// Horizontal text alignment
    /// </summary>
    public enum HTextAlignment
		{
			AlignLeft,
			AlignCenter,
			AlignRight
    }  //end HTextAlignment
    #endregion TextAlignment
    #endregion Enumerations

		#region Unit Conversions
		/// <summary>
		///  Converts the (independent) horizontal screen coordinate to the actual pixel.
		/// </summary>
		/// <param name="x">The horizontal, independent screen coordinate.</param>
		/// <returns>The corresponding horizontal pixel.</returns>
		public static int ScaleX(int x)
		{
			// Fractional pixels are truncated: 5 at a factor of 1.5 gives 7, not 8.
			return (int)(x * SCREEN_RESOLUTION_X);
		}

		/// <summary>
		///  Converts the (independent) vertical screen coordinate to the actual pixel.
		/// </summary>
		/// <param name="y">The vertical, independent screen coordinate.</param>
		/// <returns>The corresponding vertical pixel.</returns>
		public static int ScaleY(int y)
		{
			return (int)(y * SCREEN_RESOLUTION_Y);
		}
		#endregion
	}  //end GraphicalUtilities
}  //end namespace JalviBex.Common
