using System.Drawing;
using JalviBex.Common;

namespace JalviBex.Mobile.AntiVirus
{
  /// <summary>
  /// Helper class used for stuff between different dialog
  /// in UI plugin
  /// </summary>
  public class DisplayHelper
  {

    /// <summary>
    /// Height of the title bar
    /// </summary>
    public static int Height
    {
      get
      {
        return BitmapProvider.JalviBexLogo.Height;
      }
    }

    /// <summary>
    /// Draws the logo, a line below it and the form title.
    /// </summary>
    /// <param name="g">Graphics object on which the title bar is drawn</param>
    /// <param name="formTitle">Title text</param>
    public static void DrawTitle( Graphics g, string formTitle )
    {
      // The brush is created outside the using blocks and serves only the title text.
      Brush brush = new SolidBrush( Color.Black );

      Image bitmap = BitmapProvider.JalviBexLogo;
      using ( Pen blackPen = new Pen( Color.Black ) )
      {
        // The separator runs along the bottom edge of the logo bitmap, 176 logical units wide,
        // scaled to the screen DPI.
        g.DrawLine( blackPen,
                    0,
                    bitmap.Height,
                    GraphicalUtilities.ScaleX( 176 ),
                    bitmap.Height );
      }

      g.DrawImage( bitmap, 0, 0 );

      // Title font is fixed at 11 point bold; only the text position is scaled.
      using ( Font jalvibexTitleFont = new Font( "Nina", 11f, FontStyle.Bold ) )
      {
        g.DrawString( formTitle,
                      jalvibexTitleFont,
                      brush,
                      GraphicalUtilities.ScaleX( 8 ),
                      GraphicalUtilities.ScaleY( 12 ) );
      }
      brush.Dispose();
    }

  }
}
