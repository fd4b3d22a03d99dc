using System;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The state of the virus definitions, from the last update the updater stored and whether
	/// the engine runs on them.
	/// </summary>
	public class Definitions : StoredState
	{
		/// <summary>
		/// Definitions older than this many days may miss new viruses.
		/// </summary>
		private const int PossiblyObsoleteDays = 7;

		private HostContext engine;

		public event EventHandler VirusDefinitionsStatusChanged
		{
			add { AddChanged(value); }
			remove { RemoveChanged(value); }
		}

		public Definitions(string path, HostContext engine) : base(path)
		{
			this.engine = engine;
		}

		/// <summary>
		/// total is the number of definitions the updater stored with the last update (0 if none).
		/// </summary>
		public DefinitionStatus GetVirusDefinitionsStatus(out int total)
		{
			uint count = 0;
			GetStoredValue("DefinitionsCount", ref count);
			total = (int)count;
			DateTime lastUpdate = engine.GetSettings().GetLastUpdateTime();
			if (lastUpdate == DateTime.MinValue)
			{
				return DefinitionStatus.NotUpdated;
			}
			if (!engine.GetScanner().IsInitialized())
			{
				return DefinitionStatus.Obsolete;
			}
			if (DateTime.Now - lastUpdate > TimeSpan.FromDays(PossiblyObsoleteDays))
			{
				return DefinitionStatus.PossiblyObsolete;
			}
			return DefinitionStatus.UpToDate;
		}
	}
}
