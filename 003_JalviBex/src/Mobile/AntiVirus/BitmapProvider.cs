using System.Drawing;

namespace JalviBex.Mobile.AntiVirus
{
  /// <summary>
  /// Images drawn by the UI. The product's artwork is not part of the source, so each image
  /// is a blank placeholder bitmap of the size the code draws.
  /// </summary>
  public class BitmapProvider
  {
    private static readonly Bitmap jalvibexLogo = new Bitmap( 176, 32 );

    /// <summary>
    /// Logo at the left of the title bar: 176 logical units wide (the separator DisplayHelper.DrawTitle
    /// draws below it), tall enough for the 11 point title drawn 12 units from the top.
    /// </summary>
    public static Image JalviBexLogo
    {
      get
      {
        return jalvibexLogo;
      }
    }
  }
}
