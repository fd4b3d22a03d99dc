using System;
using Microsoft.WindowsCE.Forms;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
  /// <summary>
  /// Base class of the subscription plugins, interface version 1.
  /// </summary>
  public abstract class SubscriptionPluginV1
  {
    /// <summary>
    /// Order defines the integer values, so reordering changes the status ints passed to
    /// StartPurchase.
    /// </summary>
    public enum SubscriptionStatus
    {
      Expired,
      Valid,
      Trial,
      Subscribed,
      Resigned,
      Undefined,
      NotActivated,
      Unknown //this from the client side only
    }

		/// <summary>
		/// Fires after an operation of the plugin has completed
		/// </summary>
		public abstract event EventHandler OperationCompleted;

		/// <summary>
		/// Gets the interface version. The current version is 1.
		/// </summary>
		/// <returns></returns>
		public abstract int GetInterfaceVersion();

		/// <summary>
		/// Gets the platform ID of the MSP this plugin supports
		/// </summary>
    /// <returns>Referred MSP platform ID (i.e. CE212 or CE300)</returns>
		public abstract string GetMspPlatformId();

		/// <summary>
		/// Determines if this software package requires pre-positioning.
		/// </summary>
    /// <returns>True if prepositioning is needed</returns>
		public abstract bool IsPreparingActivationNeeded();

    /// <summary>
    /// Starts the purchase.
    /// </summary>
    /// <param name="subscriptionNumber">subscription number, including possibly hyphens</param>
    /// <param name="status">current status</param>
    /// <param name="expirationDate">expiration date of the subscription</param>
    /// <param name="clientVersion">optional client version</param>
    public abstract void StartPurchase(string subscriptionNumber, int status, DateTime expirationDate, string clientVersion);

		/// <summary>
		/// Tells whether this plugin is capable of cancelling the subscription
		/// </summary>
    /// <returns>False if this plugin is not capable to cancel the subscription</returns>
		public abstract bool CanCancelSubscription();


    /// <summary>
    /// Since everything is processed in the background (no progress event)
    /// this is used to ensure that result codes maps to correct operation
    /// </summary>
    public abstract bool WasLastOperationSuccessful();

    /// <summary>
    /// Subclasses must return the stored subscription number.
    /// </summary>
    public abstract string GetSubscriptionNumber();

    public abstract void BringUiToFront();

    /// <summary>
    /// Starts the prepare activation.
    /// </summary>
    /// <remarks>
    /// This step is required only if prepositioning is needed (<see cref="IsPreparingActivationNeeded">IsPreparingActivationNeeded</see>).
    /// </remarks>
    public virtual void StartPrepareActivation()
    {
    }

    /// <summary>
    /// Starts the cancel subscription.
    /// </summary>
    /// <param name="subscriptionNumber">subscription number, including possibly hyphens</param>
    /// <param name="clientVersion">optional client version</param>
    public virtual void StartCancelSubscription(string subscriptionNumber, string clientVersion)
    {
    }

    /// <summary>
    /// Tells whether the specified IMSI (International Mobile Subscriber Identity)
    /// can be used with this plugin.
    /// </summary>
    /// <param name="imsi">IMSI of the SIM card</param>
    /// <returns>true if IMSI was considered to be valid by this plugin</returns>
    public virtual bool IsImsiInRange(string imsi)
    {
      // Default accepts every IMSI; override to restrict.
      return true;
    }

		/// <summary>
		/// Queryies if the MSP application should filter messages before this has processed them.
		/// </summary>
		/// <param name="message">Current message</param>
		/// <returns>
		/// True: MSP does not process the message
		/// False: MSP processes the message
		/// </returns>
		public virtual bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message message)
		{
			// Default lets the host process every message.
			return false;
		}
	}
}
