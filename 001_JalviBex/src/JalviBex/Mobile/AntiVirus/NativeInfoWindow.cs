/*
 * A message-only window that registers its handle with the native scan library so that it can
 * receive info messages. initialized is set only on a Success result, and Close unregisters only
 * in that case. When the Info message arrives, WndProc fetches the info into a buffer.
 */
#region Using directives

using Microsoft.WindowsCE.Forms;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    public class NativeInfoWindow : MessageWindow, INativeInfo
    {
        private HostContext context;
        private bool initialized = false;
        public NativeInfoWindow(HostContext host)
        {
            context = host;
            // Warning, Failure, Timeout and any unknown code all leave initialized false, so
            // IsReady returns false and Close skips Unregister.
            switch (NativeScanApi.Register(Hwnd))
            {
                case (int)NativeScanApi.ResultCode.Success:
                    break;
                case (int)NativeScanApi.ResultCode.Warning:
                case (int)NativeScanApi.ResultCode.Failure:
                case (int)NativeScanApi.ResultCode.Timeout:
                default:
                    return;
            }
            initialized = true;
        }

        public void Close()
        {
            if (initialized)
            {
                // Some errors like e.g. failure to stop RtS may occur in a case system has been hunged.
                // Catch any exceptions so that the call exits gracefully.
                try { NativeScanApi.Unregister(); }
                catch { }
            }
        }

        public bool IsReady()
        {
            return context != null && initialized;
        }

        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
        {
            if (context == null)
            {
                base.WndProc(ref m);
                return;
            }

            switch (m.Msg)
            {
                case (int)NativeScanApi.InfoMessage.Info:
                    // A fixed 1000-byte buffer; length starts at zero and is passed by reference
                    // to the native call.
                    byte[] buffer = new byte[1000];
                    uint length = 0;

                    NativeScanApi.GetInfo(buffer, ref length);
                    break;
            }
            base.WndProc(ref m);
        }
    }
}
