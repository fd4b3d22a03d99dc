/*
 * A placeholder feature whose start always succeeds, whose stop and reset do nothing, and which
 * claims no activity kind, so it never reacts to any event.
 */
#region Using directives

using System.Windows.Forms;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    public class DisabledFeature : FeatureBase
    {
        public DisabledFeature(HostContext engine) : base(engine) { }

        public override bool Start()
        {
            return true;
        }

        public override void Stop()
        {

        }

        public override void Reset()
        {
        }

        public override bool AppliesTo(ActivityKind kind)
        {
            return false;
        }
    }
}
