/*
 * Restart outcomes that a view is asked to present; None requests nothing.
 */
namespace JalviBex.Mobile.AntiVirus.Updater {
    public enum RestartChoice {
        None,
        Cancel,
        SubscriptionTransferred,
        RestartRequired
    }
}
