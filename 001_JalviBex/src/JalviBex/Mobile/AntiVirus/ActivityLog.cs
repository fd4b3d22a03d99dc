using System;
using System.Collections;
using System.IO;

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Kinds of events in the activity log. The first fifteen are named from where the code logs
    /// them; where the code only registers a kind (ManualScanFeature) or matches it (AppliesTo),
    /// the name follows that list.
    /// </summary>
    public enum ActivityKind
    {
        Information,
        RealTimeScanned,
        RealTimeInvalidated,
        ManualScanStarted,
        ManualScanCancelled,
        ManualScanFileSkipped,
        DatabaseUpdateNotApplied,
        DatabaseUpdated,
        DatabaseUpdateFailed,
        LiveUpdateStoppedIdle,
        InfectionsChanged,
        ManualScanFinished,
        EngineNotStarted,
        ManualScanInfectionFound,
        RealTimeInfectionFound,
        ERROR,
        Infected,
        RealTimeScanCleaned,
        ManualScanCleaned,
        FileSafeCleaned,
        RealTimeScanDeleted,
        ManualScanDeleted,
        FileSafeDeleted,
        RealTimeScanQuarantined,
        ManualScanQuarantined,
        FileSafeQuarantined,
        CleanedOnReboot,
        None
    }

    /// <summary>
    /// The program's activity log on the device: one line per event (time, P/S/- for a primary,
    /// secondary or unregistered kind, the kind, the arguments), appended to its file.
    /// </summary>
    public class ActivityLog
    {
        private string fileName;
        private ArrayList primaryKinds = new ArrayList();
        private ArrayList secondaryKinds = new ArrayList();

        public ActivityLog(string fileName)
        {
            this.fileName = fileName;
        }

        public void Add(DateTime when, ActivityKind kind, string[] args)
        {
            lock (this)
            {
                string mark = primaryKinds.Contains(kind) ? "P" : secondaryKinds.Contains(kind) ? "S" : "-";
                string text = when.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + mark + "\t" + kind;
                if (args != null)
                    text += "\t" + string.Join("\t", args);
                using (StreamWriter writer = File.AppendText(fileName))
                    writer.WriteLine(text);
            }
        }

        public void RegisterPrimaryKinds(ActivityKind[] kinds)
        {
            lock (this)
                Register(primaryKinds, kinds);
        }

        public void RegisterSecondaryKinds(ActivityKind[] kinds)
        {
            lock (this)
                Register(secondaryKinds, kinds);
        }

        private static void Register(ArrayList list, ActivityKind[] kinds)
        {
            foreach (ActivityKind kind in kinds)
                if (!list.Contains(kind))
                    list.Add(kind);
        }
    }
}
