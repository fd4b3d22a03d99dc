namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The root form the message pump runs with: the main screen of this process's context,
	/// known to its view manager. Closing it ends the loop.
	/// </summary>
	public class MainWindow : MainForm
	{
		public MainWindow() : base(HostContext.GetCurrent())
		{
			HostContext.GetCurrent().GetViews().Register(this);
		}
	}
}
