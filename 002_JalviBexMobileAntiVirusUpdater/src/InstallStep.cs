using System.IO;
using System.IO.Compression;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Verify: reads every file of the downloaded client package through, so a damaged package
    /// fails here before anything is replaced.
    /// </summary>
    public class InstallStep : UpdateStep {
        public InstallStep(UpdateWindow window) : base(window) {
        }

        public override void Run() {
            using (ZipArchive package = ZipFile.OpenRead(DownloadStep.ClientPackageFile)) {
                window.Progress.SetCheckTotal(package.Entries.Count);
                byte[] buffer = new byte[8192];
                for (int i = 0; i < package.Entries.Count; i++) {
                    using (Stream entry = package.Entries[i].Open()) {
                        while (entry.Read(buffer, 0, buffer.Length) > 0) {
                        }
                    }
                    window.Progress.UpdateProgress(i + 1);
                    if (window.CancelRequested) {
                        throw new UpdateWindow.UpdateCancelledException();
                    }
                }
            }
        }
    }
}
