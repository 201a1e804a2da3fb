/*
 * Keeps the ride music list: the built-in songs set on the asset, plus MP3 files found under the
 * custom music folder, each wrapped as a song that builds its own sound event. OnEnable seeds both
 * the ordered list and the name lookup, and custom songs are appended later, so built-in songs
 * keep the lowest indices. Adding songs and looking them up by name both happen under one lock.
 * Custom loading runs once, as a coroutine or synchronously by pumping that coroutine, and keeps a
 * JSON cache of per-file clip data beside the music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiniJSON;
using Caldavo;
using UnityEngine;

public class Jukebox : ScriptableObject
{
	public void OnEnable()
	{
		object obj = this.musicLock;
		lock (obj)
		{
			// Inserting at index 0 puts built-in songs ahead of any custom songs already appended;
			// Add throws if two built-in songs share a reference name.
			this.allSongs.InsertRange(0, this.songs);
			foreach (Jukebox.Song song in this.songs)
			{
				this.songReferenceNameSongAssoc.Add(song.getReferenceName(), song);
			}
		}
	}

	public Jukebox.IPlayableSong getSong(string referenceName)
	{
		object obj = this.musicLock;
		lock (obj)
		{
			// A null or unknown name yields null rather than throwing.
			if (referenceName == null || !this.songReferenceNameSongAssoc.ContainsKey(referenceName))
			{
				return null;
			}
			return this.songReferenceNameSongAssoc[referenceName];
		}
	}

	public Jukebox.IPlayableSong getSong(int songIndex)
	{
		// An out-of-range index falls back to the first song, so -1 or Count both return
		// allSongs[0]; an empty list still throws on that read.
		if (songIndex < 0 || songIndex >= this.allSongs.Count)
		{
			songIndex = 0;
		}
		return this.allSongs[songIndex];
	}

	public ReadOnlyCollection<Jukebox.IPlayableSong> getSongs()
	{
		// This is a live read-only view, so songs that custom loading adds later show up in it.
		return this.allSongs.AsReadOnly();
	}

	public void loadCustomMusicSync()
	{
		if (this.isCustomMusicLoaded)
		{
			return;
		}
		// Steps the coroutine to its end on the calling thread; each null yield while load tasks
		// run just loops again, so this blocks until they finish.
		IEnumerator enumerator = this.loadCustomMusic();
		while (enumerator.MoveNext())
		{
		}
	}

	public IEnumerator loadCustomMusic()
	{
		if (this.isCustomMusicLoaded)
		{
			yield break;
		}
		// The flag is set before the folder check, so a missing folder also counts as loaded and
		// later calls return at once.
		this.isCustomMusicLoaded = true;
		if (!Directory.Exists(GameController.customMusicPath))
		{
			yield break;
		}
		List<Task> tasks = new List<Task>();
		List<MP3AudioClip> clips = new List<MP3AudioClip>();
		Dictionary<string, MP3AudioClipData> cache = new Dictionary<string, MP3AudioClipData>();
		// Subfolders are searched too; the full paths returned are the keys for the cache and the
		// reference names of custom songs.
		string[] musicPaths = Directory.GetFiles(GameController.customMusicPath, "*.mp3", SearchOption.AllDirectories);
		Debug.Log(string.Concat(new object[]
		{
			"Loading ",
			musicPaths.Length,
			" custom songs from ",
			GameController.customMusicPath
		}));
		string cachePath = System.IO.Path.Combine(GameController.customMusicPath, "cache.json");
		if (File.Exists(cachePath))
		{
			// If the top level of the cache file is not a JSON object, the cache is ignored and
			// every clip loads without cached data.
			Dictionary<string, object> jsonObj = Json.Deserialize(File.ReadAllText(cachePath)) as Dictionary<string, object>;
			if (jsonObj != null)
			{
				foreach (string path in jsonObj.Keys)
				{
					cache[path] = new MP3AudioClipData();
					Serializer.deserialize<MP3AudioClipData>(null, cache[path], jsonObj[path] as Dictionary<string, object>);
				}
			}
		}
		foreach (string musicPath in musicPaths)
		{
			MP3AudioClipData data;
			cache.TryGetValue(musicPath, out data);
			// Cached data only counts while the file size still matches; a file whose length
			// changed is loaded with no cached data.
			if (data != null && new FileInfo(musicPath).Length != data.fileSize)
			{
				data = null;
			}
			MP3AudioClip clip = new MP3AudioClip(musicPath, data);
			clips.Add(clip);
			try
			{
				// A clip whose load throws right away is logged but stays in clips and is still
				// added as a song.
				tasks.Add(clip.load());
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			// Stores whatever data the clip holds right now; the entry is refreshed once the tasks
			// complete.
			cache[musicPath] = clip.data;
		}
		if (tasks.Count > 0)
		{
			Task loadingTask = Task.WhenAll(tasks);
			// Checks once per frame; IsCompleted is also true for a faulted task, so failed loads
			// end the wait too.
			while (!loadingTask.IsCompleted)
			{
				yield return null;
			}
		}
		foreach (MP3AudioClip clip2 in clips)
		{
			// A clip that still has no data keeps its earlier cache entry.
			if (clip2.data != null)
			{
				cache[clip2.path] = clip2.data;
			}
		}
		foreach (string text in cache.Keys.ToList<string>())
		{
			// Drops entries for files no longer on disk, so the written cache matches the current
			// folder.
			if (!musicPaths.Contains(text))
			{
				cache.Remove(text);
			}
		}
		Dictionary<string, object> writeData = new Dictionary<string, object>();
		foreach (string s in cache.Keys)
		{
			writeData[s] = Serializer.serialize<MP3AudioClipData>(null, cache[s]);
		}
		// cache.json is rewritten on every load, even when nothing changed.
		File.WriteAllText(cachePath, Json.Serialize(writeData));
		foreach (MP3AudioClip clip3 in clips)
		{
			// Every custom song shares the jukebox's ride music mixer group.
			CustomSong song = new CustomSong(clip3, this.rideMusicMixerGroup);
			this.addCustomSong(song);
		}
		yield break;
	}

	private void addCustomSong(Jukebox.IPlayableSong song)
	{
		object obj = this.musicLock;
		lock (obj)
		{
			this.allSongs.Add(song);
			// Unlike OnEnable this overwrites, so a custom song whose path equals an existing name
			// replaces it in the lookup while both stay in the list.
			this.songReferenceNameSongAssoc[song.getReferenceName()] = song;
		}
	}

	/// <summary>
	/// Built-in songs set on the asset, copied into allSongs and the lookup by OnEnable.
	/// </summary>
	[SerializeField]
	private Jukebox.Song[] songs;

	[SerializeField]
	public MMixerGroup rideMusicMixerGroup;

	/// <summary>
	/// Not saved with the asset; it is filled by OnEnable and by custom loading.
	/// </summary>
	[NonSerialized]
	private List<Jukebox.IPlayableSong> allSongs = new List<Jukebox.IPlayableSong>();

	/// <summary>
	/// Not saved, so a fresh instance loads custom music again.
	/// </summary>
	[NonSerialized]
	private bool isCustomMusicLoaded;

	/// <summary>
	/// Maps reference names to songs for getSong(string); OnEnable and addCustomSong keep it in
	/// step with allSongs.
	/// </summary>
	private readonly Dictionary<string, Jukebox.IPlayableSong> songReferenceNameSongAssoc = new Dictionary<string, Jukebox.IPlayableSong>();

	private readonly object musicLock = new object();

	public interface IPlayableSong : NameReferenceableEntity
	{
		string songTitle { get; }

		CaldavoEvent songPlayEvent { get; }
	}

	/// <summary>
	/// Built-in song set up on the asset; its reference name comes from a serialized private field.
	/// </summary>
	[Serializable]
	public class Song : Jukebox.IPlayableSong, NameReferenceableEntity
	{
		public Song()
		{
		}

		public Song(string referenceName)
		{
			this.referenceName = referenceName;
		}

		public string getReferenceName()
		{
			return this.referenceName;
		}

		public string songTitle
		{
			get
			{
				return this.title;
			}
		}

		public CaldavoEvent songPlayEvent
		{
			get
			{
				return this.songEvent;
			}
		}

		public string title;

		[SerializeField]
		private string referenceName;

		public CaldavoEvent songEvent;
	}

	/// <summary>
	/// Song backed by an MP3 file: its title is the clip name and its reference name is the file
	/// path.
	/// </summary>
	public class CustomSong : Jukebox.IPlayableSong, NameReferenceableEntity
	{
		public CustomSong(MP3AudioClip clip, MMixerGroup mixerGroup)
		{
			this.clip = clip;
			this.mixerGroup = mixerGroup;
		}

		public string songTitle
		{
			get
			{
				return this.clip.name;
			}
		}

		public CaldavoEvent songPlayEvent
		{
			get
			{
				// Builds a new event and sound object on every read, so two reads give two
				// distinct events.
				return this.createEvent();
			}
		}

		public string getReferenceName()
		{
			return this.clip.path;
		}

		private CaldavoEvent createEvent()
		{
			// Wraps one freshly created clip as the only playable item; the sound loops in 2D on
			// the song's mixer group, with at most 5 voices and a 4.9 fade-out.
			MPlayableItem mplayableItem = new MPlayableItem(this.clip.createClip(), 0f, 1);
			MSound msound = ScriptableObject.CreateInstance<MSound>();
			(msound as MPlayable).Playmode = MPlayMode.SONG;
			(msound as MPlayable).AudioProp = new MAudioProp
			{
				Looping = true,
				MixerGroup = this.mixerGroup.GetGroup(),
				Volume = -12f,
				Pitch = 0f
			};
			(msound as MPlayable).SpatialProp = new MSpatialProp
			{
				spatialMode = MSpatialMode.TWOD,
				MinDistance = 1.0,
				MaxDistance = 20.0
			};
			(msound as MPlayable).AdvancedProp = new MAdvancedProp
			{
				MaxVoices = 5,
				Priority = 1,
				FadeInTime = 0f,
				FadeOutTime = 4.9f,
				VirtualizationBehaviour = MUtil.VirtualizationBehaviour.Virtualize
			};
			msound.OutputGroup = this.mixerGroup;
			(msound as MPlayable).PItems = new List<MPlayableItem>
			{
				mplayableItem
			};
			return new CaldavoEvent
			{
				mObject = msound
			};
		}

		private readonly MP3AudioClip clip;

		private readonly MMixerGroup mixerGroup;
	}
}
