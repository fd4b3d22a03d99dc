#region Using directives

using System;
using System.Collections;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// A part of the program that the context starts and stops. Features added by
    /// AddStartupFeature are returned by GetFeatures for the context to start and stop with it.
    /// </summary>
    public abstract class FeatureBase
    {
        private HostContext engine;
        private ArrayList features = new ArrayList();

        protected FeatureBase(HostContext engine)
        {
            this.engine = engine;
        }

        public abstract bool Start();

        public abstract void Stop();

        /// <summary>
        /// Restarts the feature.
        /// </summary>
        public virtual void Reset()
        {
            Stop();
            Start();
        }

        public abstract bool AppliesTo(ActivityKind kind);

        /// <summary>
        /// Features that run beside this one override this and call AddFeature; by default there
        /// are none.
        /// </summary>
        public virtual void AddStartupFeature()
        {
        }

        public ArrayList GetFeatures()
        {
            return features;
        }

        /// <summary>
        /// The end of a manual scan (or the closing of its view) stops the feature.
        /// </summary>
        protected virtual void OnManualScanFinished(object sender, EventArgs e)
        {
            Stop();
        }

        protected HostContext GetEngine()
        {
            return engine;
        }

        protected void AddFeature(FeatureBase feature)
        {
            features.Add(feature);
        }
    }

    /// <summary>
    /// Real-time scanning: registers the kinds the engine's notifications log, and turns real-time
    /// scanning on as the settings say; Stop turns it off.
    /// </summary>
    public class ScanFeature : FeatureBase
    {
        public ScanFeature(HostContext engine) : base(engine) { }

        public override bool Start()
        {
            ActivityKind[] kinds = {
                ActivityKind.RealTimeScanned,
                ActivityKind.RealTimeInvalidated,
                ActivityKind.LiveUpdateStoppedIdle,
                ActivityKind.InfectionsChanged,
                ActivityKind.RealTimeInfectionFound,
            };
            GetEngine().GetActivityLog().RegisterPrimaryKinds(kinds);
            GetEngine().GetScanner().RealTimeScanningEnabled = GetEngine().GetSettings().IsRealTimeEnabled();
            return GetEngine().GetScanner().IsInitialized();
        }

        public override void Stop()
        {
            GetEngine().GetScanner().RealTimeScanningEnabled = false;
        }

        public override bool AppliesTo(ActivityKind kind)
        {
            return kind == ActivityKind.RealTimeScanned || kind == ActivityKind.RealTimeInvalidated
                || kind == ActivityKind.LiveUpdateStoppedIdle || kind == ActivityKind.InfectionsChanged
                || kind == ActivityKind.RealTimeInfectionFound;
        }
    }
}
