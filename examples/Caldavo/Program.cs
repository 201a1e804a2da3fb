// Caldavo example: sets the audio system up with a config made in code, plays a generated sine tone,
// changes its volume while the stand-in loop runs, then stops it with a fade.
using System;
using System.IO;
using Caldavo;
using Caldavo.Extended;
using UnityEngine;

static class Program {
	static void Main() {
		PlayerLoopHost.DataRoot = Path.Combine(Path.GetTempPath(), "caldavo-example");

		MConfig config = ScriptableObject.CreateInstance<MConfig>();
		config.MinVoiceCount = 4;
		config.MaxVoiceCount = 8;
		MSetup.Initialize(config, new GameObject("Listener"));

		// A 440 Hz sine tone, two seconds long, made in code
		int rate = 44100;
		float[] samples = new float[rate * 2];
		for (int i = 0; i < samples.Length; i++) samples[i] = 0.5f * Mathf.Sin(2f * Mathf.PI * 440f * i / rate);
		AudioClip tone = AudioClip.Create("A440", samples.Length, 1, rate, false);
		tone.SetData(samples, 0);

		MSound sound = ScriptableObject.CreateInstance<MSound>();
		sound.name = "Tone";
		sound.AudioProp.Looping = true;
		sound.AddPlayableItem(tone);

		MHandle handle = sound.Play2D();
		MChild child = handle.GetLongestVoice().GetChild();
		Console.WriteLine("t={0:0.00}s played '{1}' (440 Hz sine, {2} s, {3} samples/s) on {4}", Time.unscaledTime, tone.name, tone.length, tone.frequency, child.Name);

		Run(1f);
		Console.WriteLine("t={0:0.00}s playing={1} position={2:0.00}s volume={3:0.00}", Time.unscaledTime, child.IsPlaying, child.PlaybackPosition, child.Volume);

		handle.SetVolume(0.5f);
		Run(0.5f);
		Console.WriteLine("t={0:0.00}s volume set to 0.5: source volume={1:0.00}", Time.unscaledTime, child.Volume);

		handle.Stop(1f);
		Console.WriteLine("t={0:0.00}s stop with a 1 s fade (handle has instance: {1})", Time.unscaledTime, handle.HasInstance);
		while (child.IsPlaying) {
			PlayerLoopHost.RunFrame();
			if (Time.frameCount % 15 == 0) Console.WriteLine("t={0:0.00}s fading: volume={1:0.00}", Time.unscaledTime, child.Volume * child.FadeVolume);
		}
		Console.WriteLine("t={0:0.00}s '{1}' stopped", Time.unscaledTime, tone.name);
	}

	static void Run(float seconds) {
		for (float t = 0f; t < seconds; t += PlayerLoopHost.FrameDuration) PlayerLoopHost.RunFrame();
	}
}
