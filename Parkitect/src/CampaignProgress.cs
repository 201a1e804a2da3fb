/*
 * Keeps the player's campaign record: which scenarios are completed, whether each is fully
 * completed, the best required time, and which completion is still waiting to be shown. The record
 * is created lazily through Instance from a gzip-compressed file of JSON lines, and each line is
 * fed to Serializer.deserialize onto the same object. Every mutating method calls save right away,
 * so the file follows memory after each change. Tokens are derived rather than stored: one per
 * completed scenario, two when it is fully completed. Scenario identity is the GUID string,
 * matched against the campaign savegames listed by SavegameManager.Campaign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using ICSharpCode.SharpZipLib.GZip;

public class CampaignProgress : SerializedRawObject {
	public const int totalScenarioCount = 26;
	/// <summary>
	/// Two tokens per scenario is the most CompletedScenario.getTokenCount can give, so 26
	/// scenarios give 52.
	/// </summary>
	public const int totalTokenCount = totalScenarioCount * 2;

	/// <summary>
	/// save writes this into version before serializing.
	/// </summary>
	private const int campaignProgressVersion = 1;
	private static CampaignProgress instance;

	[Serialized]
	public int version;

	/// <summary>
	/// Holds at most one entry per GUID, because setScenarioCompleted and mergeProgressFromFile
	/// look up an existing entry before adding one.
	/// </summary>
	[Serialized]
	private List<CompletedScenario> completedScenarios = new List<CompletedScenario>();

	/// <summary>
	/// Set only when a scenario gets its first entry, so it marks a newly unlocked completion. It
	/// is cleared by getAndClearLastCompletedScenarioUnlockGUID or when that scenario is
	/// uncompleted.
	/// </summary>
	[Serialized]
	private CompletedScenario lastCompletedScenarioUnlock;

	/// <summary>
	/// Set on every setScenarioCompleted call, including repeats of an already completed scenario.
	/// </summary>
	[Serialized]
	private CompletedScenario lastCompletedScenario;

	[Serialized]
	public bool mapRevealed = false;

	private string filePath;

	/// <summary>
	/// A missing file leaves the default empty progress. Any read or parse error is logged, and the
	/// object keeps whatever fields were deserialized before the failure.
	/// </summary>
	public CampaignProgress( string filePath ) {
		this.filePath = filePath;

		try {
			if ( !File.Exists(filePath) ) {
				// don't load
			} else {
				Debug.Log("Loading campaign progress file...");
				using (var gz = new GZipInputStream(new FileStream(filePath, FileMode.Open, System.IO.FileAccess.Read))) {
					using (var reader = new StreamReader(gz)) {
						string line;
						SerializationContext context = new SerializationContext( SerializationContext.Context.Savegame );
						// Each line is one JSON object deserialized onto this same instance, so
						// fields in later lines overwrite those from earlier ones.
						while ((line = reader.ReadLine()) != null) {
							Debug.Log(line);
							Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(line);
							Serializer.deserialize(context, this, dictionary);
						}
						reader.Close();
					}
				}
			}
		}
		catch (Exception e) {
			Debug.LogError("Couldn't properly load campaign progress file! " + e);
		}
	}

	public static string campaignProgressFilePath {
		get {
			return FilePaths.getFolderPath("campaign");
		}
	}

	/// <summary>
	/// Created on first access from the campaign folder path; the setter lets another instance
	/// replace it.
	/// </summary>
	public static CampaignProgress Instance {
		get {
			if ( instance == null ) {
				instance = new CampaignProgress( campaignProgressFilePath );
			}

			return instance;
		}

		set {
			instance = value;
		}
	}

	public void save() {
		version = campaignProgressVersion;

		SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
		// FileMode.Create truncates any existing file, so the whole record is rewritten as a
		// single JSON line.
		using (GZipOutputStream gz = new GZipOutputStream(new FileStream(filePath, FileMode.Create) ) ) {
			using (StreamWriter writer = new StreamWriter(gz)) {
                writer.WriteLine( Json.Serialize(Serializer.serialize(context, Instance)) );
			}
        }
	}

	/// <summary>
	/// Union merge: scenarios absent here are added with the other file's GUID and required time,
	/// and fullyCompleted is OR-ed, so the flag can be gained but never lost. previousTokenCount
	/// and the last-completed markers are not touched.
	/// </summary>
	public void mergeProgressFromFile( CampaignProgress otherProgress ) {
		foreach ( CompletedScenario otherScenario in otherProgress.completedScenarios ) {
			CompletedScenario ownCompletedScenario = getCompletedScenario( otherScenario.scenarioGUID );

			if ( ownCompletedScenario == null ) {
				// add it
				ownCompletedScenario = new CompletedScenario();
				ownCompletedScenario.scenarioGUID = otherScenario.scenarioGUID;
				ownCompletedScenario.requiredTime = otherScenario.requiredTime;

				completedScenarios.Add( ownCompletedScenario );
			}

			ownCompletedScenario.fullyCompleted |= otherScenario.fullyCompleted;
		}

		save();
	}

	/// <summary>
	/// Linear scan of the campaign savegame files, comparing each header's scenario GUID.
	/// </summary>
	public bool isCampaignScenario( string scenarioGUID ) {
		foreach(SavegameFile file in SavegameManager.Campaign.getFiles() ) {
			if ( file.savegameHeader.scenario.guid == scenarioGUID ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A new entry starts at int.MaxValue so the Min below takes the first reported time.
	/// Completing first in 300 stores 300, and a later 500 keeps 300. Calling with the default 0
	/// stores 0, which no later time can lower.
	/// </summary>
	public void setScenarioCompleted( string scenarioGUID, int requiredTime = 0, bool fullyCompleted = false ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );

		if ( completedScenario == null ) {
			completedScenario = new CompletedScenario();
			completedScenario.requiredTime = int.MaxValue;
			completedScenarios.Add( completedScenario );

			// Only a first completion marks an unlock.
			lastCompletedScenarioUnlock = completedScenario;
		}

		lastCompletedScenario = completedScenario;

		completedScenario.scenarioGUID = scenarioGUID;
		completedScenario.requiredTime = Mathf.Min( completedScenario.requiredTime, requiredTime );
		// The OR keeps fully completed once it is reached.
		completedScenario.fullyCompleted |= fullyCompleted;

		save();
	}

	public void setScenarioUncompleted( string scenarioGUID ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );

		// getCompletedScenario returns null for an unknown GUID. Remove then finds nothing and
		// returns false, so nothing is cleared or saved.
		if ( completedScenarios.Remove( completedScenario ) ) {
			if (lastCompletedScenario != null && scenarioGUID.Equals(lastCompletedScenario.scenarioGUID)) {
				lastCompletedScenario = null;
			}
			
			if (lastCompletedScenarioUnlock != null && scenarioGUID.Equals(lastCompletedScenarioUnlock.scenarioGUID) ) {
				lastCompletedScenarioUnlock = null;
			}
			
			save();
		}
	}

	/// <summary>
	/// A null GUID returns before the loop, so Equals is never called on null.
	/// </summary>
	private CompletedScenario getCompletedScenario( string scenarioGUID ) {
		if ( scenarioGUID == null ) {
			return null;
		}

		foreach ( CompletedScenario completedScenario in completedScenarios ) {
			if ( scenarioGUID.Equals(completedScenario.scenarioGUID) ) {
				return completedScenario;
			}
		}

		return null;
	}

	/// <summary>
	/// Read-once: returns the GUID and clears the marker, saving so it is not reported again after
	/// a restart.
	/// </summary>
	public string getAndClearLastCompletedScenarioUnlockGUID() {
		if ( lastCompletedScenarioUnlock == null ) {
			return null;
		}

		string scenarioGUID = lastCompletedScenarioUnlock.scenarioGUID;
		lastCompletedScenarioUnlock = null;

		save();

		return scenarioGUID;
	}

	public string getAndClearLastCompletedScenarioGUID() {
		if ( lastCompletedScenario == null ) {
			return null;
		}

		string scenarioGUID = lastCompletedScenario.scenarioGUID;
		lastCompletedScenario = null;

		save();

		return scenarioGUID;
	}

	/// <summary>
	/// Snapshots the current token count, so getTokenCountChanged returns false until the count
	/// changes again. Unknown GUIDs still trigger a save.
	/// </summary>
	public void updatePreviousTokenCount( string scenarioGUID ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );

		if ( completedScenario != null ) {
			completedScenario.previousTokenCount = completedScenario.getTokenCount();
		}

		save();
	}

	public string getLastCompletedScenarioUnlockGUID() {
		return lastCompletedScenarioUnlock == null ? null : lastCompletedScenarioUnlock.scenarioGUID;
	}

	public string getLastCompletedScenarioGUID() {
		return lastCompletedScenario == null ? null : lastCompletedScenario.scenarioGUID;
	}

	/// <summary>
	/// The tutorial GUID counts as completed even without an entry, though it contributes no
	/// tokens.
	/// </summary>
	public bool isScenarioCompleted( string scenarioGUID ) {
		return getCompletedScenario( scenarioGUID ) != null || scenarioGUID == AssetManager.Instance.tutorialGUID;
	}

	public bool isScenarioFullyCompleted( string scenarioGUID ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );
		return completedScenario != null && completedScenario.fullyCompleted;
	}

	public int getPreviousTokenCount( string scenarioGUID ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );
		if ( completedScenario != null ) {
			return completedScenario.previousTokenCount;
		}

		return 0;
	}

	/// <summary>
	/// previousTokenCount starts at 0, so a new entry reports a change until
	/// updatePreviousTokenCount runs. An entry stored at 1 that becomes fully completed yields 2,
	/// so this returns true.
	/// </summary>
	public bool getTokenCountChanged( string scenarioGUID ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );

		if ( completedScenario == null ) {
			return false;
		}

		return !( completedScenario.getTokenCount() == completedScenario.previousTokenCount );
	}

	public int getTokenCount( string scenarioGUID ) {
		CompletedScenario completedScenario = getCompletedScenario( scenarioGUID );
		if ( completedScenario != null ) {
			return completedScenario.getTokenCount();
		}

		return 0;
	}

	/// <summary>
	/// Sum of per-scenario tokens: three completed scenarios, one of them fully, give 1+1+2 = 4.
	/// </summary>
	public int getTokenCount() {
		int tokens = 0;

		foreach ( CompletedScenario completedScenario in completedScenarios ) {
			tokens += completedScenario.getTokenCount();
		}

		return tokens;
	}

	public int getCompletedScenariosCount() {
		return completedScenarios.Count;
	}

	/// <summary>
	/// Counts entries, not tokens, so fully completing scenarios does not bring this any closer.
	/// </summary>
	public bool isCampaignCompleted() {
		return getCompletedScenariosCount() >= totalScenarioCount;
	}

	/// <summary>
	/// Returns null if no campaign savegame header carries the GUID.
	/// </summary>
	public static SavegameFile getScenarioFile( string scenarioGUID ) {
		foreach(SavegameFile file in SavegameManager.Campaign.getFiles() ) {
			if ( file.savegameHeader.scenario.guid == scenarioGUID ) {
				return file;
			}
		}

		return null;
	}

	/// <summary>
	/// Per-scenario record, persisted through its [Serialized] fields.
	/// </summary>
	private class CompletedScenario : SerializedRawObject {
		[Serialized]
		public string scenarioGUID;

		[Serialized]
		public int requiredTime;

		[Serialized]
		public bool fullyCompleted;

		[Serialized]
		public int previousTokenCount = 0;

		public int getTokenCount() {
			return fullyCompleted ? 2 : 1;
		}
	}
}
