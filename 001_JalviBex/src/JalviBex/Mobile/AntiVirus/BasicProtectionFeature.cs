/*
 * A feature that needs no start-up or shutdown work, reacts to real-time and manual-scan infection
 * kinds and to infection-register changes, and at start-up adds a ScanFeature built on the same
 * engine.
 */
#region Using directives

using System.Windows.Forms;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    public class BasicProtectionFeature : FeatureBase
    {
        public BasicProtectionFeature(HostContext engine) : base(engine) { }

        public override bool Start()
        {
            return true;
        }

        public override void Stop()
        {

        }

        public override bool AppliesTo(ActivityKind kind)
        {
            return kind == ActivityKind.RealTimeInfectionFound || kind == ActivityKind.ManualScanInfectionFound || kind == ActivityKind.InfectionsChanged;
        }

        public override void AddStartupFeature()
        {
            AddFeature(new ScanFeature(GetEngine()));
        }
    }
}
