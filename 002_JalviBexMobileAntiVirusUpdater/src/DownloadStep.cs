using System;
using System.IO;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Download: fetches the signature database and, for a client install, the client package
    /// into the install folder, with progress over both.
    /// </summary>
    public class DownloadStep : UpdateStep {
        public DownloadStep(UpdateWindow window) : base(window) {
        }

        /// <summary>
        /// Where the new database waits for the main program (message 0x404).
        /// </summary>
        public static string DatabaseUpdateFile {
            get { return AppPaths.GetInstallFolder() + "\\fsavppc.upd"; }
        }

        public static string ClientPackageFile {
            get { return AppPaths.GetInstallFolder() + "\\client.upd"; }
        }

        public override void Run() {
            UpdateInfo info = window.Info;
            int databaseSize = Convert.ToInt32(info.DatabaseSize);
            int softwareSize = window.InstallClient ? Convert.ToInt32(info.SoftwareSize) : 0;
            window.Progress.SetDownloadTotal(databaseSize + softwareSize);

            Download(info.DatabaseFileName, DatabaseUpdateFile, databaseSize, 0);
            if (window.InstallClient) {
                Download(info.SoftwareFileName, ClientPackageFile, softwareSize, databaseSize);
            }
        }

        private void Download(string fileName, string target, int size, int receivedBefore) {
            using (FileStream file = new FileStream(target, FileMode.Create, FileAccess.Write)) {
                Fetch(ServerUrl + "?action=download&file=" + Uri.EscapeDataString(fileName), file, size,
                    delegate(int received) { window.Progress.UpdateProgress(receivedBefore + received); });
            }
        }
    }
}
