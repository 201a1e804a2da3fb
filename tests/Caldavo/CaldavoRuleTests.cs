/*
 * Checks Caldavo's playback rules by playing tones in 2D, advancing simulated frames with Seconds
 * or RunFrame, and then inspecting handles, the playing AudioSources and the pool's counters. Each
 * assertion follows a frame advance, because changes only show once frames have run.
 */
using System.Linq;
using Caldavo;
using Caldavo.Extended;
using UnityEngine;
using Xunit;

// The rules the Caldavo jobs rest on: voice limits and stealing, virtual voices, fades, RTPC curves, pooling
public class CaldavoRuleTests : CaldavoTest {
	/// <summary>
	/// Defaults are priority 128 with no limit behaviour; every prop built here virtualizes with
	/// StopIfNotLooping, so tests differ only in limit and priority.
	/// </summary>
	static MAdvancedProp Advanced(int maxVoices = 0, MUtil.VoiceLimitBehaviour limit = MUtil.VoiceLimitBehaviour.None, byte priority = 128) {
		return new MAdvancedProp { MaxVoices = maxVoices, VoiceLimitBehaviour = limit, Priority = priority, VirtualizationBehaviour = MUtil.VirtualizationBehaviour.StopIfNotLooping };
	}

	[Fact]
	public void VoiceLimitIgnoresNewOrStopsOldest() {
		MSound ignoring = Sound(1f, advanced: Advanced(2, MUtil.VoiceLimitBehaviour.IgnoreNew));
		Assert.NotNull(ignoring.Play2D());
		Assert.NotNull(ignoring.Play2D());
		Assert.Null(ignoring.Play2D());

		MSound stopping = Sound(1f, advanced: Advanced(2, MUtil.VoiceLimitBehaviour.StopOldest));
		MHandle oldest = stopping.Play2D();
		Seconds(0.1f);
		MHandle second = stopping.Play2D();
		MHandle third = stopping.Play2D();
		Seconds(0.1f);
		Assert.False(oldest.HasInstance);
		Assert.True(second.HasInstance && third.HasInstance);
		// Four sources play: the two ignoring voices (1 s clips started 0.2 s ago) plus second and
		// third, since StopOldest took the oldest voice for the newer one.
		Assert.Equal(4, PlayingSources().Length);
	}

	[Fact]
	public void StealingTakesFromLowerPriorityOnly() {
		MSound background = Sound(2f, loop: true, advanced: Advanced(priority: 200));
		MHandle[] loops = Enumerable.Range(0, Config.MaxVoiceCount).Select(i => background.Play2D()).ToArray();
		MHandle unimportant = Sound(1f, advanced: Advanced(priority: 250)).Play2D();
		MHandle important = Sound(1f, advanced: Advanced(priority: 10)).Play2D();
		PlayerLoopHost.RunFrame();

		Assert.False(unimportant.HasInstance);
		Assert.NotNull(SourceOf(important));
		// The default config's 8 loops fill every voice; the priority 10 sound took exactly one
		// loop's child and the priority 250 sound took none, so the smaller number wins here.
		Assert.Equal(1, loops.Count(h => h.GetLongestVoice().GetChild() == null));
		Assert.Equal(Config.MaxVoiceCount, PlayingSources().Length);
	}

	[Fact]
	public void SilencedVoicesGoVirtualAndReturnWhereTheirTimeHasRunTo() {
		MMixerGroup group = ScriptableObject.CreateInstance<MMixerGroup>();
		MSound loop = Sound(2f, loop: true);
		loop.OutputGroup = group;
		MHandle handle = loop.Play2D();
		AudioSource source = SourceOf(handle);
		Seconds(0.2f);

		group.RuntimeVolume = 0f;
		Seconds(0.1f);
		Assert.False(source.isPlaying);
		Assert.Equal(1, MManager.Pool.GetVirtualVoiceCount());

		group.RuntimeVolume = 1f;
		MManager.Mixer.Mute = true;
		Seconds(0.5f);
		Assert.Empty(PlayingSources());

		MManager.Mixer.Mute = false;
		Seconds(0.1f);
		// The voice's time kept running while it was virtual: 0.2 + 0.1 + 0.5 + 0.1 = 0.9 s into
		// the 2 s loop, with slack for frame rounding.
		Assert.InRange(SourceOf(handle).time, 0.85f, 0.95f);
		Assert.Equal(0, MManager.Pool.GetVirtualVoiceCount());

		MSound once = Sound(2f, advanced: new MAdvancedProp { VirtualizationBehaviour = MUtil.VirtualizationBehaviour.Stop });
		once.OutputGroup = group;
		MHandle stopped = once.Play2D();
		group.RuntimeVolume = 0f;
		Seconds(0.1f);
		Assert.False(stopped.HasInstance);
	}

	[Fact]
	public void FadesFollowTheirTimesAndEndWithTheClip() {
		MSound sound = Sound(2f, advanced: new MAdvancedProp { FadeInTime = 1f, FadeInCurve = MUtil.EasingCurve.linear, FadeOutTime = 0.5f, FadeOutCurve = MUtil.EasingCurve.linear });
		MHandle handle = sound.Play2D();
		AudioSource source = SourceOf(handle);
		Seconds(0.5f);
		// The linear 1 s fade-in gives half volume at 0.5 s and full volume once 1.1 s have
		// passed.
		Assert.Equal(0.5f, source.volume, 1);
		Seconds(0.6f);
		Assert.Equal(1f, source.volume, 3);

		handle.Stop();
		Seconds(0.25f);
		// Stop starts the 0.5 s linear fade-out, so 0.25 s in the volume is back at half, and
		// after 0.55 s the source has stopped.
		Assert.Equal(0.5f, source.volume, 1);
		Seconds(0.3f);
		Assert.False(source.isPlaying);

		source = SourceOf(sound.Play2D());
		Seconds(1.75f);
		Assert.True(source.isPlaying);
		// The fade-out also ends with the clip when the sound is never stopped: at 1.75 s of 2 s,
		// 0.25 s of the 0.5 s fade remain, so the volume is near half.
		Assert.InRange(source.volume, 0.3f, 0.7f);
		Seconds(0.3f);
		Assert.False(source.isPlaying);
	}

	[Fact]
	public void RtpcCurvesFollowTheirInputsOrHoldTheTriggerValue() {
		MSound sound = Sound(2f, loop: true);
		var wind = new MModulationItem { Input = MRtpcManager.Parameters.RTPC, Output = MRtpcManager.Targets.Volume, RtpcName = "wind", TriggerOnly = true, Curve = AnimationCurve.Linear(0f, -6.0206f, 1f, 0f) };
		var speed = new MModulationItem { Input = MRtpcManager.Parameters.Instance, Output = MRtpcManager.Targets.Pitch, TriggerOnly = false, Curve = AnimationCurve.Linear(0f, 0f, 1f, 12f) };
		sound.RtpcProp = new MRtpcProp { Items = { wind, speed } };
		// Wind is 0 when the sound starts, and because wind is TriggerOnly its curve holds -6.0206
		// dB (an amplitude of 0.5) even after wind goes to 1.
		MRtpcManager.SetRtpc("wind", 0f);
		MHandle handle = sound.Play2D();
		AudioSource source = SourceOf(handle);

		MRtpcManager.SetRtpc("wind", 1f);
		handle.SetInputParameter(1f);
		PlayerLoopHost.RunFrame();
		Assert.Equal(0.5f, source.volume, 3);
		// The instance curve maps 1 to 12 semitones, a pitch of 2; 0.5 gives 6 semitones, the
		// square root of 2.
		Assert.Equal(2f, source.pitch, 3);

		handle.SetInputParameter(0.5f);
		PlayerLoopHost.RunFrame();
		Assert.Equal(Mathf.Sqrt(2f), source.pitch, 3);
	}

	[Fact]
	public void PoolsGrowToTheLoadAndReuseEverything() {
		MSound sound = Sound(0.2f);
		int controllers = Object.FindObjectsOfType<MAudioSourceController>().Length;
		for (int i = 0; i < 6; i++) sound.Play2D();
		Seconds(0.3f);
		int children = MManager.Pool.GetAvailableChildCount();
		int instances = MManager.Pool.GetAvailableInstCount();
		int voices = MManager.Pool.GetAvailableVoiceCount();
		// After 0.3 s all six 0.2 s voices have ended and their six children are back in the pool.
		Assert.Equal(6, children);
		Assert.Equal(controllers + 2, Object.FindObjectsOfType<MAudioSourceController>().Length);

		for (int i = 0; i < 20; i++) {
			sound.Play2D();
			Seconds(0.25f);
		}
		Assert.Equal(children, MManager.Pool.GetAvailableChildCount());
		Assert.Equal(instances, MManager.Pool.GetAvailableInstCount());
		// Twenty plays 0.25 s apart each end before the next starts, so they reuse pooled objects:
		// the available counts stay at their post-burst values and nothing is left active.
		Assert.Equal(voices, MManager.Pool.GetAvailableVoiceCount());
		Assert.Equal(0, MManager.Pool.GetActiveInstCount() + MManager.Pool.GetActiveVoiceCount() + MManager.Pool.GetActiveChildCount());
	}

	[Fact]
	public void DelayedPlayStartsAfterItsDelay() {
		// The play waits 0.5 s: nothing is playing at 0.4 s, and one source is playing by 0.6 s.
		MHandle handle = Sound(1f).Play2D(0f, -1f, 1f, 0.5f);
		Seconds(0.4f);
		Assert.Empty(PlayingSources());
		Seconds(0.2f);
		Assert.Single(PlayingSources());
		Assert.True(handle.HasInstance);
	}
}
