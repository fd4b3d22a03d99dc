using System.IO;
using System.IO.Compression;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Reboot: puts the verified client package's files into the install folder; the new client
    /// runs after the restart the screen then asks for.
    /// </summary>
    public class ApplyUpdateStep : UpdateStep {
        public ApplyUpdateStep(UpdateWindow window) : base(window) {
        }

        public override void Run() {
            string folder = AppPaths.GetInstallFolder();
            using (ZipArchive package = ZipFile.OpenRead(DownloadStep.ClientPackageFile)) {
                foreach (ZipArchiveEntry entry in package.Entries) {
                    // The install folder is flat: only the file name of an entry is used.
                    entry.ExtractToFile(folder + "\\" + Path.GetFileName(entry.FullName), true);
                }
            }
            File.Delete(DownloadStep.ClientPackageFile);
        }
    }
}
