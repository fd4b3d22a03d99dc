using System.Drawing;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Status images of the main screen rows and the scan results, in the order Ok, Warning, Error,
	/// Disabled. The product's artwork is not part of the source, so each image is a blank
	/// placeholder of the small-icon size (16 x 16, SM_CYSMICON) the lists centre icons by. Each
	/// getter returns the same instance every time.
	/// </summary>
	public static class Icons
	{
		private static readonly Bitmap okImage = new Bitmap(16, 16);
		private static readonly Bitmap warningImage = new Bitmap(16, 16);
		private static readonly Bitmap errorImage = new Bitmap(16, 16);
		private static readonly Bitmap disabledImage = new Bitmap(16, 16);

		public static Bitmap GetOkImage()
		{
			return okImage;
		}

		public static Bitmap GetWarningImage()
		{
			return warningImage;
		}

		public static Bitmap GetErrorImage()
		{
			return errorImage;
		}

		public static Bitmap GetDisabledImage()
		{
			return disabledImage;
		}
	}
}
