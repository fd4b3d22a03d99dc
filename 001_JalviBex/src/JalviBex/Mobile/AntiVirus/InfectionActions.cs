#region Using directives

using System;
using System.Collections;
using System.Windows.Forms;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// What the user can do with register entries (the infected files list, the details view and
    /// the infection alert). Failures of the file work are thrown to the caller.
    /// </summary>
    public static class InfectionActions
    {
        public static void DeleteFile(ScanEngine2 engine, uint id)
        {
            engine.GetInfections().Delete(id);
        }

        public static void DeleteFiles(ScanEngine2 engine, ArrayList ids)
        {
            foreach (uint id in ids)
                DeleteFile(engine, id);
        }

        public static void ReleaseFile(ScanEngine2 engine, uint id)
        {
            engine.GetInfections().Release(id);
        }

        public static void ReleaseFiles(ScanEngine2 engine, ArrayList ids)
        {
            foreach (uint id in ids)
                ReleaseFile(engine, id);
        }

        /// <summary>
        /// Opens the Notification view for an infection found by real-time scanning: the file and
        /// the threat, Yes deletes the file, No keeps it in the register as it is.
        /// </summary>
        public static void ShowAlert(ScanEngine2 engine, uint id, string path, string threatName)
        {
            ScheduledScan alert = new ScheduledScan(DateTime.Now, true);
            alert.SetEngine(engine);
            alert.SetItemId(id);
            alert.SetCaption(path);
            alert.SetMessage(threatName);
            alert.SetKind(ActivityKind.Infected);
            alert.AddProgressChanged(new ProgressHandler(OnAlertAnswered));
            alert.Start();
        }

        private static void OnAlertAnswered(object sender, ProgressEventArgs e)
        {
            ScheduledScan alert = (ScheduledScan)sender;
            alert.SetIsRunning(false);
            if ((DialogResult)e.GetProgress() == DialogResult.Yes)
                DeleteFile(alert.GetEngine(), alert.GetItemId());
        }
    }
}
