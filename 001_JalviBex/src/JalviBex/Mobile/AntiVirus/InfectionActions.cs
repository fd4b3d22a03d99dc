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
        public static void DeleteFile(HostContext engine, uint id)
        {
            engine.GetInfections().Delete(id);
        }

        public static void DeleteFiles(HostContext engine, ArrayList ids)
        {
            foreach (uint id in ids)
                DeleteFile(engine, id);
        }

        public static void ReleaseFile(HostContext engine, uint id)
        {
            engine.GetInfections().Release(id);
        }

        public static void ReleaseFiles(HostContext engine, ArrayList ids)
        {
            foreach (uint id in ids)
                ReleaseFile(engine, id);
        }

        /// <summary>
        /// Alerts wait here, oldest first, while another alert is open.
        /// </summary>
        private static ArrayList pendingAlerts = new ArrayList();
        private static InfectionAlert runningAlert;

        /// <summary>
        /// Opens the Notification view for an infection found by real-time scanning: the file, the
        /// threat and the question the program asks after a scan that found infections; Yes opens
        /// the infected files list (where the file can be deleted, quarantined or released), No
        /// keeps it in the register as it is. One alert is open at a time; the next opens when it
        /// is answered.
        /// </summary>
        public static void ShowAlert(HostContext engine, uint id, string path, string threatName)
        {
            InfectionAlert alert = new InfectionAlert(DateTime.Now, true);
            alert.SetEngine(engine);
            alert.SetItemId(id);
            alert.SetMessage(path + "\n\n" + Device.Resources.GetString("M.InfectionsDetected"));
            alert.SetCaption(threatName);
            alert.SetKind(ActivityKind.Infected);
            alert.AddProgressChanged(new ProgressHandler(OnAlertAnswered));
            pendingAlerts.Add(alert);
            pendingAlerts.Sort();
            if (runningAlert == null)
                StartNextAlert();
        }

        private static void StartNextAlert()
        {
            if (pendingAlerts.Count == 0) return;
            runningAlert = (InfectionAlert)pendingAlerts[0];
            pendingAlerts.RemoveAt(0);
            runningAlert.Start();
        }

        private static void OnAlertAnswered(object sender, ProgressEventArgs e)
        {
            InfectionAlert alert = (InfectionAlert)sender;
            alert.Stop();
            runningAlert = null;
            if ((DialogResult)e.GetProgress() == DialogResult.Yes)
                alert.GetEngine().ShowInfectedFiles();
            StartNextAlert();
        }
    }
}
