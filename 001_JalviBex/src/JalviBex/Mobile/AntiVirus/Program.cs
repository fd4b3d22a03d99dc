/*
 * Entry point that creates a named event, runs Initialize for resources, the reboot flag, license
 * acceptance and the host context, and then runs MainWindow's message pump. Startup is retried,
 * and an error is shown only once startup has got past Initialize or on the last attempt.
 */
namespace JalviBex.Mobile.AntiVirus
{
  using System;
  using System.Windows.Forms;
	using System.IO;
  using System.Reflection;
  using System.Resources;
	using System.Runtime.InteropServices;

	public class Program
	{
		/// <summary>
		/// Checked by Initialize: while this file exists, the stored Reboot flag is kept.
		/// </summary>
		private const string RebootMarkerFile = "\\Windows\\FilesToBeDeleted\\fsavreboot";

		private static void Main(string[] args)
		{
			// retries counts 4, 3, 2, 1, 0 and the loop runs while it is at least 0, so there are
			// at most five attempts.
			int retries = 4;
			bool started = false;
			do
			{
				IntPtr mutex = IntPtr.Zero;
				string errorMessage = null;
				try
				{
					mutex = JalviBex.Common.PInvokeLibrary.Winbase.CreateEvent(IntPtr.Zero, false, false, "8E4DFA1513074922B3480E2DE078FAD1");
					// If the last error after the create call is 183, the loop ends at once;
					// finally still closes the handle and shows nothing because errorMessage is
					// null.
					if (Marshal.GetLastWin32Error() == 183)
					{
						break;
					}
					bool shouldRun = Initialize(args);
					// started is set only after Initialize returns, so a failure inside Initialize
					// is retried quietly, while a failure in the pump ends the loop with a
					// message.
					started = true;
					if (shouldRun)
					{
						global::Device.MessagePump.RunWithForm(new MainWindow());
					}
				}
				catch(OutOfMemoryException)
				{
          errorMessage = global::Device.Resources.GetString("M.Error.NotEnoughMemoryToCompleteTheOperation");
				}
        catch(Exception exception)
        {
          errorMessage = exception.Message;
        }
        catch
        {
					errorMessage = "Application terminated abnormally";
				}
				finally
				{
					// If Initialize throws on every attempt, only the fifth one, where retries is
					// 0, shows the message, and then retries falls to -1 and the loop ends.
					if (errorMessage != null && (started || retries == 0))
					{
            MessageBox.Show(errorMessage, global::Device.Resources.GetString("ApplicationTitle"));
					}
					JalviBex.Common.PInvokeLibrary.Winbase.CloseHandle(mutex);
				}
				if (started)
				{
					break;
				}
				retries--;
			}
			while (retries >= 0);
		}

		private static bool Initialize(string[] args)
		{
      ResourceManager resourceManager = new ResourceManager("JalviBex.Mobile.AntiVirus.Resource.Common.strings", System.Reflection.Assembly.GetExecutingAssembly());
			global::Device.Resources.ResourceManager = resourceManager;
			
			uint rebootFlag = 0;            
			// The Reboot value is deleted and flushed only when it reads as 1 and the marker file
			// is absent; if it can't be read, nothing changes.
			if (global::Device.RegistryStore.GetValue(global::Device.RegistryStore.RootKey, HostContext.GetRegistryPath(), "Reboot", ref rebootFlag) && rebootFlag == 1 && !File.Exists(RebootMarkerFile))
			{
				global::Device.RegistryStore.DeleteValue(global::Device.RegistryStore.RootKey, HostContext.GetRegistryPath(), "Reboot");
				global::Device.RegistryStore.Flush(global::Device.RegistryStore.RootKey);
			}
			
			// Declining returns false, so Main skips the window but still counts the start as done
			// and does not retry.
			if (!HostContext.AcceptLicenseTerms())
			{
				return false;
			}

			DefaultSettings defaultSettings = new DefaultSettings();
			HostContext context = new HostContext(args, defaultSettings);
			global::Device.MessagePump.AddMessageFilter(new HostMessageFilter(context));
			return true;
    }

		private Program()
		{
		}
	}
}
