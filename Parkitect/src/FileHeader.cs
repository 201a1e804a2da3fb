using System.Collections.Generic;

/// <summary>
/// Save header that lists each mod whose content the saved objects come from.
/// </summary>
public class FileHeader : SerializedRawObject {
	[Serialized] public int savegameVersion;
	[Serialized] public int gameVersion;
	[Serialized] public string gameVersionName;
	[Serialized] public string name;
	[Serialized] public long date;
	[Serialized] private List<ActiveModEntry> activeMods = new List<ActiveModEntry>();

	public virtual void addSerializedObject(SerializedMonoBehaviour smb) {
		ModManager.ModEntry entry = ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(smb);
		// Each mod is recorded once, so only the first object seen from it adds its entry.
		if (entry != null && !containsMod(entry.mod.Identifier)) {
			ActiveModEntry modEntry = new ActiveModEntry();
			modEntry.identifier = entry.mod.Identifier;
			modEntry.name = entry.mod.Name;

			foreach (IContentProvider provider in entry.getContentProviders()) {
				if (entry.hasId(provider)) {
					// If a provider identifier repeats, the first id is kept and later ones are
					// skipped.
					if (!modEntry.contentProviderIds.ContainsKey(provider.getProviderIdentifier())) {
						ulong id = entry.getId(provider);
						modEntry.contentProviderIds.Add(provider.getProviderIdentifier(), id);
					}
				}
			}

			activeMods.Add(modEntry);
		}
	}

	public bool containsMod(string modIdentifier) {
		for (int i = 0; i < activeMods.Count; i++) {
			if (activeMods[i].identifier == modIdentifier) {
				return true;
			}
		}

		return false;
	}

	public bool containsMods() {
		return activeMods.Count > 0;
	}

	/// <summary>
	/// Read-only view; the list changes only through addSerializedObject.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<ActiveModEntry> getContainedMods() {
		return activeMods.AsReadOnly();
	}

	public class ActiveModEntry : SerializedRawObject {
		[Serialized] public string identifier;
		[Serialized] public string name;
		[Serialized] public Dictionary<string, ulong> contentProviderIds = new Dictionary<string, ulong>();
	}
}
