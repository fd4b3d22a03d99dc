#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Feature for on-demand scanning. It registers which activity kinds it logs and reacts to the
    /// end of a manual scan.
    /// </summary>
    public class ManualScanFeature : FeatureBase
    {
        private bool started;

        public ManualScanFeature(ScanEngine2 engine) : base(engine) { }

        public override bool Start()
        {
            // Cleared first, so finish events raised before Start succeeds are ignored.
            started = false;
            ActivityKind[] primaryKinds = { 
                ActivityKind.b,
                ActivityKind.e,
                ActivityKind.f,
                ActivityKind.g,
            };
            i().b().a(primaryKinds);
            ActivityKind[] secondaryKinds = { 
                default(ActivityKind),
                ActivityKind.C,
                ActivityKind.c,
                ActivityKind.D,
                ActivityKind.d,
                ActivityKind.E,
                ActivityKind.G,
            };
            i().b().B(secondaryKinds);
            // Subscribed before the start call below, so the handler exists even if that call
            // fails. Stop removes it.
            i().c().ManualScanFinished += OnManualScanFinished;

            if (!i().C().d(FeatureId.a, null, OnManualScanFinished))
                return false;
            started = true;
            return true;
        }

        public override void Stop()
        {
            i().c().ManualScanFinished -= OnManualScanFinished;
            // After a completed manual scan, the setting from i().B() is turned off only while
            // i().D().A() is zero.
            if (i().B().a() && i().c().IsScanPerformed() && i().D().A() == 0)
            {
                i().B().A(false);
                i().B().vr();
            }
        }

        public override bool AppliesTo(ActivityKind kind)
        {
            return kind == ActivityKind.H || kind == ActivityKind.g || kind == ActivityKind.F;
        }

        protected override void OnManualScanFinished(object sender, EventArgs e)
        {
            // Forwarded only after Start has fully succeeded.
            if (started)
                base.OnManualScanFinished(sender, e);
        }
    }
}
