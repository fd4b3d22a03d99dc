#region Using directives

using System;
using System.Collections;
using System.IO;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// What was done with an infected file: moved into quarantine, or left (or put back) where it
    /// was found.
    /// </summary>
    public enum FileAction
    {
        Quarantined,
        Released
    }

    /// <summary>
    /// The infections the engine reported, oldest first, kept in the data folder's infected.dat.
    /// Each entry has its own id, the file's path, its threat names, the action state, whether the
    /// file is still infected where it was found, and whether it is recent (not yet viewed).
    /// StatusChanged is raised when entries are added or removed, ItemsChanged when an entry's
    /// state changes.
    /// </summary>
    public class InfectionRegister
    {
        private class Entry
        {
            public uint Id;
            public FileAction Action;
            public bool CurrentlyInfected;
            public bool Recent;
            public string Path;
            public ArrayList ThreatNames = new ArrayList();
        }

        private HostContext engine;
        private string fileName;
        private string quarantineFolder;
        private ArrayList entries = new ArrayList();
        private uint nextId = 1;
        private object syncRoot = new object();
        private EventHandler itemsChanged;
        private EventHandler statusChanged;

        public InfectionRegister(HostContext engine, string dataFolder)
        {
            this.engine = engine;
            fileName = Path.Combine(dataFolder, "infected.dat");
            quarantineFolder = Path.Combine(dataFolder, "Quarantine");
            Load();
        }

        public object GetSyncRoot() { return syncRoot; }

        public int GetCount()
        {
            lock (syncRoot) return entries.Count;
        }

        /// <summary>
        /// Entries whose file is still infected where it was found.
        /// </summary>
        public int GetPendingCount()
        {
            int pending = 0;
            lock (syncRoot)
                foreach (Entry entry in entries)
                    if (entry.CurrentlyInfected)
                        pending++;
            return pending;
        }

        /// <summary>
        /// The user has seen the first count entries: they are no longer recent.
        /// </summary>
        public void SetViewedCount(int count)
        {
            lock (syncRoot)
            {
                for (int i = 0; i < count && i < entries.Count; i++)
                    ((Entry)entries[i]).Recent = false;
                Save();
            }
        }

        /// <summary>
        /// The user has seen the entry (its details view). The recent flag is kept per entry, so
        /// every infection index (-1 = all) clears it.
        /// </summary>
        public void MarkViewed(uint id, int infection)
        {
            lock (syncRoot)
            {
                Entry entry = Find(id);
                if (entry == null || !entry.Recent) return;
                entry.Recent = false;
                Save();
            }
        }

        public ArrayList GetAllIds()
        {
            ArrayList ids = new ArrayList();
            lock (syncRoot)
                foreach (Entry entry in entries)
                    ids.Add(entry.Id);
            return ids;
        }

        /// <summary>
        /// Reads the entry at position (0 = oldest). Out of range gives a null path.
        /// </summary>
        public void GetEntry(int position, out uint id, out string path, out FileAction action, out bool recent, bool withThreatNames, out string[] threatNames, out bool currentlyInfected)
        {
            lock (syncRoot)
            {
                Entry entry = position >= 0 && position < entries.Count ? (Entry)entries[position] : null;
                id = entry == null ? 0 : entry.Id;
                path = entry == null ? null : entry.Path;
                action = entry == null ? FileAction.Released : entry.Action;
                recent = entry != null && entry.Recent;
                currentlyInfected = entry != null && entry.CurrentlyInfected;
                threatNames = entry != null && withThreatNames ? ThreatNames(entry, -1) : null;
            }
        }

        /// <summary>
        /// Reads the entry with this id; false when there is none. infection -1 gives every threat
        /// name, else only that one.
        /// </summary>
        public bool GetEntryById(uint id, int infection, out string path, out FileAction action, out bool resolved, bool withThreatNames, out string[] threatNames)
        {
            lock (syncRoot)
            {
                Entry entry = Find(id);
                path = entry == null ? null : entry.Path;
                action = entry == null ? FileAction.Released : entry.Action;
                resolved = entry != null && !entry.CurrentlyInfected;
                threatNames = entry != null && withThreatNames ? ThreatNames(entry, infection) : null;
                return entry != null;
            }
        }

        /// <summary>
        /// An infection the engine reported (manual scan hit or real-time scan): path and threat
        /// name come from the engine. A file already in the register gets the threat added and is
        /// infected and recent again. Id 0 or no threats means a clean file; reports of the
        /// register's own quarantined copies are not entries. False when no entry was taken.
        /// </summary>
        public bool AddInfection(uint engineInfectionId, uint threatCount)
        {
            string path;
            string threatName;
            if (engineInfectionId == 0 || threatCount == 0 || !ScanEngine.GetInfection(engineInfectionId, out path, out threatName))
                return false;
            if (IsQuarantinePath(path))
                return false;
            bool added;
            lock (syncRoot)
            {
                Entry entry = FindByPath(path);
                added = entry == null;
                if (added)
                {
                    entry = new Entry();
                    entry.Id = nextId++;
                    entry.Path = path;
                    entries.Add(entry);
                }
                if (!entry.ThreatNames.Contains(threatName))
                    entry.ThreatNames.Add(threatName);
                entry.Action = FileAction.Released;
                entry.CurrentlyInfected = true;
                entry.Recent = true;
                Save();
            }
            if (added && engine != null)
            {
                engine.GetSettings().SetNewInfections(true);
                engine.GetSettings().ApplySettings();
            }
            Raise(added ? statusChanged : itemsChanged);
            return true;
        }

        /// <summary>
        /// A real-time infection (WM_FLSHIELD_INFECT): the entry for the engine's infection is
        /// made sure of, and the user is alerted.
        /// </summary>
        public void ShowInfectionAlert(uint engineInfectionId)
        {
            string path;
            string threatName;
            if (!ScanEngine.GetInfection(engineInfectionId, out path, out threatName) || IsQuarantinePath(path))
                return;
            Entry entry;
            lock (syncRoot) entry = FindByPath(path);
            if (entry == null)
            {
                AddInfection(engineInfectionId, 1);
                lock (syncRoot) entry = FindByPath(path);
            }
            engine.GetActivityLog().Add(DateTime.Now, ActivityKind.RealTimeInfectionFound, new string[] { path, threatName });
            InfectionActions.ShowAlert(engine, entry.Id, path, threatName);
        }

        /// <summary>
        /// Moves the file into the program's quarantine folder. A file that is no longer where it
        /// was found is only marked.
        /// </summary>
        public void Quarantine(uint id)
        {
            SetAction(id, FileAction.Quarantined);
        }

        /// <summary>
        /// Puts a quarantined file back where it was found; it counts as infected again.
        /// </summary>
        public void Release(uint id)
        {
            SetAction(id, FileAction.Released);
        }

        /// <summary>
        /// Deletes the file (or its quarantined copy) and removes the entry.
        /// </summary>
        public void Delete(uint id)
        {
            lock (syncRoot)
            {
                Entry entry = Find(id);
                if (entry == null) return;
                File.Delete(entry.Action == FileAction.Quarantined ? QuarantinePath(entry) : entry.Path);
                entries.Remove(entry);
                Save();
            }
            Raise(statusChanged);
        }

        /// <summary>
        /// Reads the register again from the device; entries whose file is gone both from where it
        /// was found and from quarantine are dropped.
        /// </summary>
        public void Reload()
        {
            lock (syncRoot)
            {
                Load();
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    Entry entry = (Entry)entries[i];
                    if (!File.Exists(entry.Path) && !File.Exists(QuarantinePath(entry)))
                        entries.RemoveAt(i);
                }
                Save();
            }
            Raise(statusChanged);
        }

        public void AddItemsChanged(EventHandler handler) { lock (syncRoot) itemsChanged += handler; }
        public void RemoveItemsChanged(EventHandler handler) { lock (syncRoot) itemsChanged -= handler; }
        public void AddStatusChanged(EventHandler handler) { lock (syncRoot) statusChanged += handler; }
        public void RemoveStatusChanged(EventHandler handler) { lock (syncRoot) statusChanged -= handler; }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void SetAction(uint id, FileAction action)
        {
            lock (syncRoot)
            {
                Entry entry = Find(id);
                if (entry == null || entry.Action == action) return;
                string from = action == FileAction.Quarantined ? entry.Path : QuarantinePath(entry);
                string to = action == FileAction.Quarantined ? QuarantinePath(entry) : entry.Path;
                Directory.CreateDirectory(quarantineFolder);
                if (File.Exists(from))
                    File.Move(from, to);
                entry.Action = action;
                entry.CurrentlyInfected = action == FileAction.Released;
                Save();
            }
            Raise(itemsChanged);
        }

        private Entry Find(uint id)
        {
            foreach (Entry entry in entries)
                if (entry.Id == id)
                    return entry;
            return null;
        }

        private Entry FindByPath(string path)
        {
            foreach (Entry entry in entries)
                if (string.Compare(entry.Path, path, true) == 0)
                    return entry;
            return null;
        }

        private static string[] ThreatNames(Entry entry, int infection)
        {
            if (infection >= 0 && infection < entry.ThreatNames.Count)
                return new string[] { (string)entry.ThreatNames[infection] };
            return (string[])entry.ThreatNames.ToArray(typeof(string));
        }

        private string QuarantinePath(Entry entry)
        {
            return Path.Combine(quarantineFolder, entry.Id.ToString());
        }

        private bool IsQuarantinePath(string path)
        {
            return path.Replace('/', '\\').StartsWith(quarantineFolder.Replace('/', '\\') + "\\", StringComparison.OrdinalIgnoreCase);
        }

        // infected.dat: first line the next id, then one line per entry:
        // id, action, currently infected, recent, path, threat names (tab separated).
        private void Load()
        {
            entries.Clear();
            if (!File.Exists(fileName)) return;
            string[] lines = File.ReadAllLines(fileName);
            nextId = uint.Parse(lines[0]);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('\t');
                Entry entry = new Entry();
                entry.Id = uint.Parse(fields[0]);
                entry.Action = (FileAction)int.Parse(fields[1]);
                entry.CurrentlyInfected = fields[2] == "1";
                entry.Recent = fields[3] == "1";
                entry.Path = fields[4];
                for (int j = 5; j < fields.Length; j++)
                    entry.ThreatNames.Add(fields[j]);
                entries.Add(entry);
            }
        }

        private void Save()
        {
            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                writer.WriteLine(nextId);
                foreach (Entry entry in entries)
                    writer.WriteLine(entry.Id + "\t" + (int)entry.Action + "\t" + (entry.CurrentlyInfected ? "1" : "0") + "\t"
                        + (entry.Recent ? "1" : "0") + "\t" + entry.Path + "\t" + string.Join("\t", (string[])entry.ThreatNames.ToArray(typeof(string))));
            }
        }
    }
}
