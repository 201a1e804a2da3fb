/*
 * Gives every test a reset player loop, its own temporary data folder and a Caldavo initialized
 * with a fresh config and listener. Helpers build tones and sounds, run simulated seconds as
 * frames and find the sources that are playing.
 */
using System;
using System.IO;
using System.Linq;
using Caldavo;
using Caldavo.Extended;
using UnityEngine;

// Base of the Caldavo tests: a fresh engine and a Caldavo set up as MSetup.Initialize joins it, frames run by the stand-in loop.
public abstract class CaldavoTest : IDisposable {
	protected readonly string Dir;
	protected readonly MConfig Config;
	protected readonly GameObject Listener;

	protected CaldavoTest() : this(4, 8) { }

	/// <summary>
	/// Reset runs first so nothing from an earlier test remains, and the voice counts are set
	/// before the config is passed to MSetup.Initialize.
	/// </summary>
	protected CaldavoTest(int minVoices, int maxVoices) {
		PlayerLoopHost.Reset();
		Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "caldavo-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		PlayerLoopHost.DataRoot = Dir;
		Config = ScriptableObject.CreateInstance<MConfig>();
		Config.MinVoiceCount = minVoices;
		Config.MaxVoiceCount = maxVoices;
		Listener = new GameObject("Listener");
		MSetup.Initialize(Config, Listener);
	}

	public void Dispose() {
		PlayerLoopHost.Reset();
		Directory.Delete(Dir, true);
	}

	protected static AudioClip Tone(float seconds, string name = "tone") {
		int rate = 8000;
		// The clip is mono at 8000 Hz with its length truncated, so 0.2 s gives 1600 samples of a
		// 440 Hz sine.
		float[] data = new float[(int)(rate * seconds)];
		for (int i = 0; i < data.Length; i++) data[i] = Mathf.Sin(2f * Mathf.PI * 440f * i / rate);
		AudioClip clip = AudioClip.Create(name, data.Length, 1, rate, false);
		clip.SetData(data, 0);
		return clip;
	}

	protected static MSound Sound(float seconds, bool loop = false, MAdvancedProp advanced = null) {
		MSound sound = ScriptableObject.CreateInstance<MSound>();
		sound.name = "sound";
		sound.AudioProp.Looping = loop;
		sound.AdvancedProp = advanced;
		sound.AddPlayableItem(Tone(seconds));
		return sound;
	}

	protected static void Seconds(float seconds) {
		// The 0.001 stops float error from adding a frame: with 0.02 s frames, 0.1 s still gives 5
		// frames when the quotient comes out slightly above 5.
		int frames = Mathf.CeilToInt(seconds / PlayerLoopHost.FrameDuration - 0.001f);
		for (int i = 0; i < frames; i++) PlayerLoopHost.RunFrame();
	}

	// The AudioSource playing a handle's sound
	protected static AudioSource SourceOf(MHandle handle) {
		MChild child = handle.GetLongestVoice().GetChild();
		return child == null ? null : GameObject.Find(child.Name).GetComponent<AudioSource>();
	}

	protected static AudioSource[] PlayingSources() {
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).ToArray();
	}
}
