// Stand-in for the phone operator's subscription plug-in (ixsavex.dll), which the operator installs in the
// anti-virus program's plug-in folder. It is the operator's billing service behind SubscriptionPluginV1: the
// program hands it a purchase or a cancellation, and the service answers a moment later through
// OperationCompleted. This billing service answers unpaid: after a purchase WasLastOperationSuccessful() is
// false. Only a test's own call to SetPaid(true) makes it answer paid. It has no window of its own; it writes
// each request and answer to standard error. Its identity answers are fixed: interface version 1, platform
// "CE300", no preparation before activation, and cancellation offered.
using System;
using System.Windows.Forms;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;

namespace Stubs.Ixsavex
{
	public class OperatorBilling : SubscriptionPluginV1
	{
		private static bool paid;

		private bool lastOperationSuccessful;
		private string subscriptionNumber = "";
		private Timer pendingAnswer;

		public override event EventHandler OperationCompleted;

		/// <summary>Only a test calls this; nothing on the device does.</summary>
		public static void SetPaid(bool value)
		{
			paid = value;
		}

		public override int GetInterfaceVersion()
		{
			return 1;
		}

		public override string GetMspPlatformId()
		{
			return "CE300";
		}

		public override bool IsPreparingActivationNeeded()
		{
			return false;
		}

		public override void StartPurchase(string subscriptionNumber, int status, DateTime expirationDate, string clientVersion)
		{
			Console.Error.WriteLine("ixsavex: purchase requested for '{0}' (status {1}, expires {2:yyyy-MM-dd}, client {3})", subscriptionNumber, status, expirationDate, clientVersion);
			this.subscriptionNumber = subscriptionNumber;
			this.Answer("purchase");
		}

		public override bool CanCancelSubscription()
		{
			return true;
		}

		public override void StartCancelSubscription(string subscriptionNumber, string clientVersion)
		{
			Console.Error.WriteLine("ixsavex: cancellation requested for '{0}' (client {1})", subscriptionNumber, clientVersion);
			this.Answer("cancellation");
		}

		public override bool WasLastOperationSuccessful()
		{
			return this.lastOperationSuccessful;
		}

		public override string GetSubscriptionNumber()
		{
			return this.subscriptionNumber;
		}

		public override void BringUiToFront()
		{
			Console.Error.WriteLine("ixsavex: asked to show its window; the request is still with the billing service");
		}

		// The billing service answers a moment later on the caller's (UI) thread, as the operator's service does.
		private void Answer(string operation)
		{
			this.lastOperationSuccessful = false;
			this.pendingAnswer = new Timer();
			this.pendingAnswer.Interval = 300;
			this.pendingAnswer.Tick += delegate
			{
				this.pendingAnswer.Stop();
				this.pendingAnswer.Dispose();
				this.lastOperationSuccessful = paid;
				Console.Error.WriteLine("ixsavex: {0} answered {1}", operation, paid ? "paid" : "unpaid");
				if (this.OperationCompleted != null)
				{
					this.OperationCompleted(this, EventArgs.Empty);
				}
			};
			this.pendingAnswer.Start();
		}
	}
}
