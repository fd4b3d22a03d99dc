/*
 * Ways an update run can end, passed to ApplyPhase to set the form's final look.
 */
namespace JalviBex.Mobile.AntiVirus.Updater {
    public enum UpdatePhase {
        Aborted,
        Failed,
        Cancelled,
        Completed
    }
}
