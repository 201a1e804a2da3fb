/*
 * Exercises the Caldavo audio system end to end through one xUnit test per job, C1 to C8, each
 * driving frames or seconds of the player loop and then checking the AudioSources, handles and
 * pool the manager leaves behind. The jobs covered are setup, playback modes, handle control,
 * voice stealing, RTPC and mixer volume, stop messages and quad ambience, spatial effects, and CSV
 * file I/O. Tests build their own sounds, GameObjects and ScriptableObjects and share only the
 * inherited Config, Listener and manager state. Most tests end by checking that the pool's
 * available child count returns to Config.MinVoiceCount, so any test that stops handing children
 * back shows up there.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Caldavo;
using Caldavo.Extended;
using UnityEngine;
using Xunit;

// One test for each Caldavo job of shared/JOBS.md (C1-C8)
public class CaldavoJobTests : CaldavoTest {
	[Fact]
	public void C1_SetupJoinsManagerListenerAndPools() {
		Assert.NotNull(MManager.Instance);
		// The manager instance already exists at this point, and the test expects Initialize to
		// report false rather than build a second setup.
		Assert.False(MSetup.Initialize(Config, Listener));
		Assert.Same(Listener.GetComponent<MListener>(), MManager.Listener);
		Assert.NotNull(Listener.GetComponent<AudioListener>());
		Assert.Equal(Config.MinVoiceCount, MManager.Pool.GetAvailableChildCount());

		Listener.transform.position = new Vector3(3f, 0f, 4f);
		PlayerLoopHost.RunFrame();
		Assert.Equal(new Vector3(3f, 0f, 4f), MListener.Position);
		// The listener was moved to (3, 0, 4), so its distance to the origin is sqrt(9 + 16) = 5.
		Assert.Equal(5f, MListener.GetDistance(Vector3.zero), 3);

		// with its listener gone and no camera to take over, the manager still runs what plays to its end
		Object.Destroy(Listener);
		PlayerLoopHost.RunFrame();
		MHandle handle = Sound(0.2f).Play2D();
		Seconds(0.3f);
		Assert.False(handle.HasInstance);
		Assert.Equal(Config.MinVoiceCount, MManager.Pool.GetAvailableChildCount());
	}

	[Fact]
	public void C2_Plays2DFlatAndOnATransformUntilTheClipEnds() {
		MSound sound = Sound(0.5f);
		MHandle twoD = sound.Play2D(-0.6f);
		GameObject left = new GameObject("Left");
		left.transform.position = new Vector3(-5f, 0f, 0f);
		MHandle flat = sound.PlayFlat(left.transform);
		GameObject emitter = new GameObject("Emitter");
		emitter.transform.position = new Vector3(0f, 0f, 5f);
		MHandle spatial = sound.Play(emitter.transform);

		PlayerLoopHost.RunFrame();
		// All three play modes start in the same frame, so exactly three sources should be
		// playing.
		Assert.Equal(3, PlayingSources().Length);
		Assert.Equal(0f, SourceOf(twoD).spatialBlend);
		Assert.Equal(-0.6f, SourceOf(twoD).panStereo, 3);
		// flat: 2D, panned to the side the object lies on, quieter farther away
		Assert.Equal(0f, SourceOf(flat).spatialBlend);
		// The object sits at x = -5, to the left, so the flat voice pans fully left to -1 instead
		// of to a partial value.
		Assert.Equal(-1f, SourceOf(flat).panStereo);
		Assert.Equal(1f, SourceOf(spatial).spatialBlend);
		Assert.Equal(emitter.transform.position, SourceOf(spatial).transform.position);

		float near = SourceOf(flat).volume;
		left.transform.position = new Vector3(-20f, 0f, 0f);
		emitter.transform.position = new Vector3(2f, 0f, 0f);
		PlayerLoopHost.RunFrame();
		// Moving the flat object from x = -5 to x = -20 must drop its volume by at least 0.1 while
		// staying audible above 0.01.
		Assert.InRange(SourceOf(flat).volume, 0.01f, near - 0.1f);
		Assert.Equal(emitter.transform.position, SourceOf(spatial).transform.position);

		// The clip lasts 0.5 s, so after 0.6 s every voice has ended, every handle is empty and
		// every child is back in the pool.
		Seconds(0.6f);
		Assert.Empty(PlayingSources());
		Assert.False(twoD.HasInstance || flat.HasInstance || spatial.HasInstance);
		Assert.Equal(Config.MinVoiceCount, MManager.Pool.GetAvailableChildCount());
	}

	[Fact]
	public void C3_HandleControlsVolumePitchPausePositionAndStopsWithFade() {
		MHandle handle = Sound(2f, loop: true).Play2D();
		AudioSource source = SourceOf(handle);
		handle.SetVolume(0.5f);
		handle.SetPitch(2f);
		handle.SetPosition(new Vector3(1f, 2f, 3f));
		PlayerLoopHost.RunFrame();
		Assert.Equal(0.5f, source.volume, 3);
		Assert.Equal(2f, source.pitch, 3);
		Assert.Equal(new Vector3(1f, 2f, 3f), source.transform.position);

		// Pausing keeps the instance alive on the handle, so Play afterwards resumes it; the
		// source is fetched again in case resuming hands it a different one.
		handle.Pause(0f);
		Seconds(0.2f);
		Assert.Empty(PlayingSources());
		Assert.True(handle.HasInstance);
		handle.Play();
		source = SourceOf(handle);
		Assert.True(source.isPlaying);

		// The handle drops its instance at once, while the source keeps fading out over the 1 s
		// given.
		handle.Stop(1f);
		Assert.False(handle.HasInstance);
		Seconds(0.5f);
		Assert.True(source.isPlaying);
		// Volume was set to 0.5, so halfway through the 1 s fade it is near 0.5 × 0.5 = 0.25,
		// inside the 0.2 to 0.3 range.
		Assert.InRange(source.volume, 0.2f, 0.3f);
		Seconds(0.6f);
		Assert.False(source.isPlaying);

		// played reversed: it plays at a negative pitch and keeps playing
		AudioSource reversed = SourceOf(Sound(2f, loop: true, new MAdvancedProp { Reverse = true }).Play2D());
		Seconds(0.5f);
		Assert.True(reversed.isPlaying);
		// Reverse with the default pitch of 1 produces a pitch of -1.
		Assert.Equal(-1f, reversed.pitch, 3);
	}

	[Fact]
	public void C4_VoicesBeyondThePoolStealAndLoopsComeBackFromVirtual() {
		MSound loop = Sound(1f, loop: true);
		// One loop more than MaxVoiceCount, so the last play must steal a pool child.
		MHandle[] handles = Enumerable.Range(0, Config.MaxVoiceCount + 1).Select(i => loop.Play2D()).ToArray();
		Seconds(0.5f);
		// the newest took the oldest's child; the oldest waits as a virtual voice
		Assert.Equal(Config.MaxVoiceCount, PlayingSources().Length);
		Assert.Equal(1, MManager.Pool.GetVirtualVoiceCount());
		// The oldest handle's voice lost its child to the newest and is counted as the single
		// virtual voice.
		Assert.Null(handles[0].GetLongestVoice().GetChild());
		Assert.All(handles, h => Assert.True(h.HasInstance));

		handles[1].Stop(0f);
		Seconds(0.2f);
		Assert.Equal(Config.MaxVoiceCount, PlayingSources().Length);
		Assert.Equal(0, MManager.Pool.GetVirtualVoiceCount());
		// Handle 0 gets a child back once handle 1 frees one, and resumes near 0.5 + 0.2 = 0.7 s
		// into the clip, showing its time kept running while it was virtual.
		Assert.InRange(SourceOf(handles[0]).time, 0.6f, 0.8f);

		// a sound's own limit makes its newest voice virtual until one of its voices stops
		foreach (MHandle handle in handles) handle.Stop(0f);
		Seconds(0.2f);
		// MaxVoices 2 with VirtualizeNew means the third play goes virtual instead of taking a
		// voice from the first two.
		MSound limited = Sound(1f, loop: true, new MAdvancedProp { MaxVoices = 2, VoiceLimitBehaviour = MUtil.VoiceLimitBehaviour.VirtualizeNew, VirtualizationBehaviour = MUtil.VirtualizationBehaviour.Virtualize });
		MHandle[] limitedHandles = Enumerable.Range(0, 3).Select(i => limited.Play2D()).ToArray();
		Seconds(0.2f);
		Assert.Equal(2, PlayingSources().Length);
		Assert.Equal(1, MManager.Pool.GetVirtualVoiceCount());
		limitedHandles[0].Stop(0f);
		Seconds(0.2f);
		// Stopping the first limited voice frees a slot, and the third voice, virtual until now,
		// takes it.
		Assert.Equal(2, PlayingSources().Length);
		Assert.NotNull(SourceOf(limitedHandles[2]));
	}

	[Fact]
	public void C5_RtpcAndMixerGroupsSetTheVoiceVolume() {
		MMixerGroup master = ScriptableObject.CreateInstance<MMixerGroup>();
		MMixerGroup sfx = ScriptableObject.CreateInstance<MMixerGroup>();
		sfx.OutputGroup = master;
		sfx.UnityBus = new UnityEngine.Audio.AudioMixerGroup { name = "SFX" };
		MSound sound = Sound(2f, loop: true);
		sound.OutputGroup = sfx;
		var mod = new MModulationItem { Input = MRtpcManager.Parameters.RTPC, Output = MRtpcManager.Targets.Volume, RtpcName = "zoomLevel", TriggerOnly = false };
		// The curve maps RTPC 0 to -6.0206 dB, a linear gain of 0.5, and RTPC 1 to 0 dB, a gain of
		// 1.
		mod.Curve = AnimationCurve.Linear(0f, -6.0206f, 1f, 0f);
		sound.RtpcProp = new MRtpcProp { Items = { mod } };

		MRtpcManager.SetRtpc("zoomLevel", 1f);
		AudioSource source = SourceOf(sound.Play2D());
		PlayerLoopHost.RunFrame();
		Assert.Equal(1f, source.volume, 3);
		// The voice routes to the Unity mixer group of its own MMixerGroup, not to the master's.
		Assert.Same(sfx.UnityBus, source.outputAudioMixerGroup);

		MRtpcManager.SetRtpc("zoomLevel", 0f);
		PlayerLoopHost.RunFrame();
		Assert.Equal(0.5f, source.volume, 3);

		master.RuntimeVolume = 0.5f;
		PlayerLoopHost.RunFrame();
		// The master's runtime volume multiplies through sfx, its child group: 0.5 × 0.5 = 0.25.
		Assert.Equal(0.25f, source.volume, 3);

		// an MParam message sets its parameter group: here every RTPC
		MParam param = ScriptableObject.CreateInstance<MParam>();
		param.Parameter = MRtpcManager.Parameters.RTPC;
		param.Value = 1f;
		// An MParam play returns no handle and sets every RTPC to 1, so the curve gives gain 1 and
		// only the master's 0.5 remains.
		Assert.Null(param.Play2D());
		PlayerLoopHost.RunFrame();
		Assert.Equal(0.5f, source.volume, 3);
	}

	[Fact]
	public void C6_StopMessageStopsItsTargetAndQuadAmbiencePlaysAroundTheListener() {
		MSound loop = Sound(2f, loop: true);
		MHandle[] handles = { loop.Play2D(), loop.Play2D(), loop.Play2D() };
		MStop stop = ScriptableObject.CreateInstance<MStop>();
		stop.Target = loop;
		stop.FadeOutTime = 0.5f;
		// A stop message returns no handle and empties every handle of its target at once, while
		// the 0.5 s fade finishes within the 0.6 s that follow.
		Assert.Null(stop.Play2D());
		Assert.All(handles, h => Assert.False(h.HasInstance));
		Seconds(0.6f);
		Assert.Empty(PlayingSources());

		MQuadAmbience quad = ScriptableObject.CreateInstance<MQuadAmbience>();
		quad.FL = new MPlayableItem(Tone(2f, "FL"));
		quad.FR = new MPlayableItem(Tone(2f, "FR"));
		quad.RL = new MPlayableItem(Tone(2f, "RL"));
		quad.RR = new MPlayableItem(Tone(2f, "RR"));
		quad.AudioProp.Looping = true;
		// The quad is attached to the listener's transform and is expected to follow it after the
		// listener moves to x = 10.
		Assert.NotNull(quad.Play(Listener.transform));
		Listener.transform.position = new Vector3(10f, 0f, 0f);
		Seconds(0.1f);
		AudioSource[] sources = PlayingSources();
		Assert.Equal(new[] { "FL", "FR", "RL", "RR" }, sources.Select(s => s.clip.name).OrderBy(n => n));
		// Each of the four channel sources sits sqrt(2), about 1.414, from the listener.
		Assert.All(sources, s => Assert.Equal(Mathf.Sqrt(2f), Vector3.Distance(s.transform.position, Listener.transform.position), 3));
	}

	[Fact]
	public void C7_ListenerMovesAttenuationReverbZonesAndOcclusion() {
		MSound sound = Sound(2f, loop: true);
		// Linear rolloff from 0 to 20 puts a sound 10 units away at volume 1 - 10/20 = 0.5.
		sound.SpatialProp.RollOff = MAttenuation.Rolloff.Linear;
		sound.SpatialProp.MinDistance = 0;
		sound.SpatialProp.MaxDistance = 20;
		sound.AdvancedProp = new MAdvancedProp { Occlusion = true, AffectVolume = 0.8f, VirtualizationBehaviour = MUtil.VirtualizationBehaviour.Virtualize };
		MManager.Listener.OcclusionEnabled = true;
		MManager.Listener.OcclusionLayer = 1 << 9;
		MHandle handle = sound.Play(new Vector3(0f, 0f, 10f), new MInstanceParameters());
		AudioSource source = SourceOf(handle);
		PlayerLoopHost.RunFrame();
		Assert.Equal(0.5f, source.volume, 3);
		MOcclusion occlusion = source.GetComponent<MOcclusion>();
		Assert.NotNull(occlusion);

		Listener.transform.position = new Vector3(0f, 0f, 5f);
		PlayerLoopHost.RunFrame();
		// With the listener moved to z = 5 the distance is 5, so the volume is 1 - 5/20 = 0.75.
		Assert.Equal(0.75f, source.volume, 3);

		// a wall on the occlusion layer between the listener and the sound raises the sound's occlusion level and lowers
		// its volume
		float Occlusion(string property) => (float)typeof(MOcclusion).GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(occlusion);
		Seconds(1f);
		float open = Occlusion("OccLvl"), openVolume = Occlusion("Vol");
		GameObject wall = new GameObject("Wall") { layer = 9 };
		wall.transform.position = new Vector3(0f, 0f, 7.5f);
		wall.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 0.5f);
		// The wall lies on layer 9, the listener's occlusion layer, halfway between the listener
		// at z = 5 and the sound at z = 10; two seconds let the level rise by more than 0.3 and
		// the volume fall by more than 0.02.
		Seconds(2f);
		Assert.True(Occlusion("OccLvl") > open + 0.3f, open + " -> " + Occlusion("OccLvl"));
		Assert.True(Occlusion("Vol") < openVolume - 0.02f, openVolume + " -> " + Occlusion("Vol"));

		// the listener (a kinematic body) walking into a reverb zone (a trigger) takes on its reverb
		MReverbPreset cave = new MReverbPreset { room = -200f, decayTime = 7f };
		GameObject zone = new GameObject("Cave");
		zone.transform.position = new Vector3(0f, 0f, -20f);
		zone.AddComponent<MReverbTrigger>().Preset = cave;
		BoxCollider zoneBox = zone.AddComponent<BoxCollider>();
		zoneBox.isTrigger = true;
		zoneBox.size = new Vector3(10f, 10f, 10f);
		Listener.AddComponent<SphereCollider>();
		// Trigger events need a rigidbody on one of the two colliders, so the listener gets a
		// kinematic one and the zone stays a plain trigger.
		Listener.AddComponent<Rigidbody>().isKinematic = true;
		Listener.AddComponent<MReverbOnCollision>();
		Seconds(0.1f);
		AudioReverbFilter reverb = Listener.GetComponent<AudioReverbFilter>();
		// At z = 5 the listener is outside the cave box, which spans z = -25 to -15, so no reverb
		// filter may be enabled yet.
		Assert.False(reverb != null && reverb.enabled);
		Listener.transform.position = new Vector3(0f, 0f, -18f);
		Seconds(0.1f);
		reverb = Listener.GetComponent<AudioReverbFilter>();
		// At z = -18 the listener is inside the box, so the filter is on and carries the preset's
		// room and decay values.
		Assert.True(reverb.enabled);
		Assert.Equal(-200f, reverb.room);
		Assert.Equal(7f, reverb.decayTime);

		handle.Stop(0f);
		Seconds(0.2f);
		// Stopping the voice also removes its occlusion component from the source, which Unity's
		// overloaded == reports as null.
		Assert.True(source.GetComponent<MOcclusion>() == null);
	}

	[Fact]
	public void C8_ExportsAndImportsSoundDataAsCsv() {
		// The first line declares ';' as the separator, so the parsed header is the next line and
		// the data rows are the two after it.
		string csv = "sep=;\nGUID;Name;Volume\n1;Footstep;-3\n2;Splash;0\n";
		string folder = System.IO.Path.Combine(Dir, "export");
		MFileIO.ExportStringData("sounds", csv, folder + System.IO.Path.DirectorySeparatorChar);
		// The export writes a single file whose name starts with the given name, "sounds_", and
		// ends in .csv, inside the folder path passed with its trailing separator.
		string file = Directory.GetFiles(folder, "sounds_*.csv").Single();

		CsvIndex index = new CsvIndex(MFileIO.ImportStringData(file));
		Assert.Equal(new[] { "GUID", "Name", "Volume" }, index.Header);
		Assert.Equal(2, index.Lines.Count);
		Assert.Equal(new[] { "2", "Splash", "0" }, index.Lines[1]);
		// Importing a path that does not exist returns null rather than throwing.
		Assert.Null(MFileIO.ImportStringData(System.IO.Path.Combine(Dir, "missing.csv")));
	}
}
