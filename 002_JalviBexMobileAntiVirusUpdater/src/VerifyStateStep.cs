using System;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Check: connects, asks the server what it offers this device and decides what the run does.
    /// </summary>
    public class VerifyStateStep : UpdateStep {
        public VerifyStateStep(UpdateWindow window) : base(window) {
        }

        public override void Run() {
            window.Connect();
            Query("check");
            UpdateInfo info = window.Info;
            window.Expired = !StoreServiceState(info.ServiceState);
            window.NewClientAvailable = IsNewer(info.SoftwareVersion, InstalledVersion);
            window.InstallClient = IsNewer(info.SoftwareVersionRequired, InstalledVersion);
            window.DownloadSignatures = NeedsSignatures(info.LastSignatureId, InstalledSignatureId);
        }

        /// <summary>
        /// The server's database is fetched when it names one that is not the installed one.
        /// </summary>
        private static bool NeedsSignatures(string offeredSignatureId, string installedSignatureId) {
            return offeredSignatureId != "" && offeredSignatureId != installedSignatureId;
        }
    }
}
