/*
 * A feature that drives a manual scan. On start it registers primary and secondary activity kinds
 * with the log, subscribes to the scanner's finish event and opens the scan-progress view. On stop
 * it unsubscribes and may clear the new-infections setting. The started flag gates finish
 * handling, so a finish that arrives after a failed view open is ignored.
 */
#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    public class ManualScanFeature : FeatureBase
    {
        private bool started;

        public ManualScanFeature(HostContext engine) : base(engine) { }

        public override bool Start()
        {
            // Cleared first so that a failed Open below leaves finish events ignored.
            started = false;
            ActivityKind[] primaryKinds = { 
                ActivityKind.ManualScanStarted,
                ActivityKind.LiveUpdateStoppedIdle,
                ActivityKind.ManualScanFinished,
                ActivityKind.ManualScanInfectionFound,
            };
            GetEngine().GetActivityLog().RegisterPrimaryKinds(primaryKinds);
            ActivityKind[] secondaryKinds = { 
                default(ActivityKind),
                ActivityKind.ManualScanCancelled,
                ActivityKind.ManualScanFileSkipped,
                ActivityKind.DatabaseUpdateNotApplied,
                ActivityKind.DatabaseUpdated,
                ActivityKind.DatabaseUpdateFailed,
                ActivityKind.EngineNotStarted,
            };
            GetEngine().GetActivityLog().RegisterSecondaryKinds(secondaryKinds);
            GetEngine().GetScanner().ManualScanFinished += OnManualScanFinished;

            // The same handler is also passed to the view as its callback; if the view cannot
            // open, Start fails and started stays false.
            if (!GetEngine().GetViews().Open(FeatureId.ScanProgress, null, OnManualScanFinished))
                return false;
            started = true;
            return true;
        }

        public override void Stop()
        {
            GetEngine().GetScanner().ManualScanFinished -= OnManualScanFinished;
            // After a completed manual scan, the new-infections setting is turned off only while
            // the register is empty.
            if (GetEngine().GetSettings().HasNewInfections() && GetEngine().GetScanner().IsScanPerformed() && GetEngine().GetInfections().GetCount() == 0)
            {
                GetEngine().GetSettings().SetNewInfections(false);
                GetEngine().GetSettings().ApplySettings();
            }
        }

        public override bool AppliesTo(ActivityKind kind)
        {
            return kind == ActivityKind.RealTimeInfectionFound || kind == ActivityKind.ManualScanInfectionFound || kind == ActivityKind.InfectionsChanged;
        }

        protected override void OnManualScanFinished(object sender, EventArgs e)
        {
            // Forwards to the base handler only once Start has fully succeeded.
            if (started)
                base.OnManualScanFinished(sender, e);
        }
    }
}
