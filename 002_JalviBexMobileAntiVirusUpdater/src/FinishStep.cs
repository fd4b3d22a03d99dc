using System;
using System.Threading;
using Device;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Install: hands the downloaded database to the main program (0x404), waits for its answer
    /// (0x408) and records the installed database's id and the update date.
    /// </summary>
    public class FinishStep : UpdateStep {
        private const int DatabaseReadyMessage = 0x404;
        private const int ReplyTimeoutMilliseconds = 60000;

        public FinishStep(UpdateWindow window) : base(window) {
        }

        public override void Run() {
            window.Send(DatabaseReadyMessage);
            int waited = 0;
            while (!window.ReplyReceived && waited < ReplyTimeoutMilliseconds) {
                Thread.Sleep(100);
                waited += 100;
            }
            // The main program answers 1 when it put the database in place.
            if (!window.ReplyReceived || window.ReplyValue != 1) {
                throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"), "24"));
            }
            RegistryStore.SetValue(RegistryStore.RootKey, HostContext.GetRegistryPath(), "SignatureId", window.Info.LastSignatureId);
            RegistryStore.SetValue(RegistryStore.RootKey, HostContext.GetRegistryPath(), "LastUpdateDate", DateTime.Now.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture));
            RegistryStore.Flush(RegistryStore.RootKey);
            window.SettingsChanged = true;
        }
    }
}
