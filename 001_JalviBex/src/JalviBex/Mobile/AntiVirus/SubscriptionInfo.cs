namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using System.IO;
	using System.Reflection;
	using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;

	/// <summary>
	/// The operator's subscription plug-in (ixsavex.dll in the plug-in folder): loaded once, it runs the
	/// purchase and the cancellation of the subscription and reports their result to the licence.
	/// </summary>
	public class SubscriptionInfo : MessageHooks.IMessageFilter
	{
		private enum Operation
		{
			None,
			Purchase,
			Cancellation
		}

		private static SubscriptionInfo instance;

		private SubscriptionPluginV1 plugin;
		private HostContext engine;
		private Operation pending = Operation.None;

		private SubscriptionInfo(SubscriptionPluginV1 plugin)
		{
			this.plugin = plugin;
			this.plugin.OperationCompleted += new EventHandler(this.OnOperationCompleted);
		}

		/// <summary>
		/// Whether the installed plug-in can cancel the subscription. Without a plug-in it cannot.
		/// </summary>
		public static bool IsCancellable()
		{
			SubscriptionInfo subscription = GetInstance();
			return subscription != null && subscription.plugin.CanCancelSubscription();
		}

		/// <summary>
		/// Starts the plug-in's purchase with the subscription number, licence state and expiry date.
		/// </summary>
		public static void StartPurchase(HostContext engine)
		{
			SubscriptionInfo subscription = GetInstance();
			if (subscription != null)
			{
				subscription.Start(engine, Operation.Purchase);
			}
		}

		/// <summary>
		/// Starts the plug-in's cancellation.
		/// </summary>
		public static void StartCancel(HostContext engine)
		{
			SubscriptionInfo subscription = GetInstance();
			if (subscription != null)
			{
				subscription.Start(engine, Operation.Cancellation);
			}
		}

		/// <summary>
		/// The plug-in sees each message first while one of its operations runs.
		/// </summary>
		public bool ProcessMessage(ref Microsoft.WindowsCE.Forms.Message message)
		{
			return this.pending != Operation.None && this.plugin.FilterMessage(ref message);
		}

		private static SubscriptionInfo GetInstance()
		{
			if (instance == null)
			{
				string path = FileNameProvider.PluginFolderPath + "\\" + FileNameProvider.PluginFileName;
				if (!File.Exists(path))
				{
					return null;
				}
				foreach (Type type in Assembly.LoadFrom(path).GetTypes())
				{
					if (type.IsSubclassOf(typeof(SubscriptionPluginV1)) && !type.IsAbstract)
					{
						instance = new SubscriptionInfo((SubscriptionPluginV1) Activator.CreateInstance(type));
						break;
					}
				}
			}
			return instance;
		}

		private void Start(HostContext engine, Operation operation)
		{
			// An operation already running is shown again rather than started twice.
			if (this.pending != Operation.None)
			{
				this.plugin.BringUiToFront();
				return;
			}
			if (this.engine == null)
			{
				global::Device.MessagePump.AddMessageFilter(this);
			}
			this.engine = engine;
			this.pending = operation;
			string subscriptionNumber = engine.GetSettings().GetSubscriptionNumber();
			string clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if (operation == Operation.Purchase)
			{
				DateTime expires;
				engine.GetLicense().GetSubscriptionState(out expires);
				this.plugin.StartPurchase(subscriptionNumber, (int) engine.GetLicense().GetLicenseState(), expires, clientVersion);
			}
			else
			{
				this.plugin.StartCancelSubscription(subscriptionNumber, clientVersion);
			}
		}

		/// <summary>
		/// Only a successful operation changes the licence; an unpaid purchase or a refused
		/// cancellation leaves it as it was.
		/// </summary>
		private void OnOperationCompleted(object sender, EventArgs e)
		{
			Operation completed = this.pending;
			this.pending = Operation.None;
			if (!this.plugin.WasLastOperationSuccessful())
			{
				return;
			}
			if (completed == Operation.Purchase)
			{
				this.engine.GetLicense().ApplyPurchase(this.plugin.GetSubscriptionNumber());
			}
			else if (completed == Operation.Cancellation)
			{
				this.engine.GetLicense().ApplyCancellation();
			}
		}
	}
}
