// The program's licence state is the subscription plug-in contract's status: one type, the same
// numbers are handed to the plug-in.
global using LicenseState = JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPluginV1.SubscriptionStatus;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// How close the subscription is to its end date.
	/// </summary>
	public enum SubscriptionState
	{
		Valid,
		ExpiringSoon,
		Expired
	}

	/// <summary>
	/// Age of the virus definitions; any value but PossiblyObsolete and UpToDate shows an error.
	/// </summary>
	public enum DefinitionStatus
	{
		NotUpdated,
		UpToDate,
		PossiblyObsolete,
		Obsolete
	}
}
