/*
 * Unity-side helpers. They stretch an AnimationCurve in time, play or trigger an AudioClip through
 * the pooled voice and instance system, and configure an AudioSource. Play builds on Trigger: it
 * takes a pooled voice for the clip, attaches it to a parent instance, then positions and starts
 * that instance.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Caldavo {
	public static class UnityExtension {
		
		public static AnimationCurve StrechCurve(this AnimationCurve input, float timeScale){

			if (input == null) {return null;}
 			// Key times are multiplied by timeScale and tangents divided by it, so slopes follow
 			// the stretched time; a key at 2 with tangent 4 and scale 2 moves to 4 with tangent 2.
 			Keyframe[] keyFrames = new Keyframe[input.keys.Length];
 			for(int kf = 0; kf < input.keys.Length; kf++){
				Keyframe inKey = input.keys[kf];
 				Keyframe k = new Keyframe(inKey.time * timeScale, inKey.value){
 					inTangent = inKey.inTangent / timeScale,
 					outTangent = inKey.outTangent / timeScale
 				};
 				keyFrames[kf] = k;
 			}
 			return new AnimationCurve(keyFrames);

		}

		public static MHandle Play(
			this AudioClip clip, Vector3 position, float volume = 1f, float pitch = 1f, 
			bool loop = false, float spatialBlend = 1f, AudioMixerGroup mixerGroup = null, 
			MInstance parentInstance = null){

			if (clip == null) {return null;}
			// The pool calls below need MManager to exist, so playback is refused with an error
			// until it does.
			if (MManager.Instance == null) {
				Debug.LogError("Caldavo is not initialized properly. Call MSetup.Initialize() to fix.");
				return null;
			}

			// Without a parent, a fresh instance is taken from the pool; if the pool returns none,
			// nothing plays.
			if (parentInstance == null) {parentInstance = MManager.Pool.GetInstance();}
			if (parentInstance == null) {return null;}

			// Play defaults spatialBlend to 1 while Trigger defaults it to 0, so clips played here
			// are 3D unless told otherwise.
			MVoice v = clip.Trigger(volume, pitch, loop, spatialBlend, mixerGroup);
			parentInstance.AddVoice(v,null);
			parentInstance.Position = position;
			parentInstance.SetState(MPoolableState.Triggered);
			parentInstance.RequestPlay(-1f,0d);
			return new MHandle(parentInstance);
		}


		public static MVoice Trigger(this AudioClip clip, float volume = 1f, float pitch = 1f, bool loop = false, float spatialBlend = 0f, AudioMixerGroup mixerGroup = null) {
			if (clip == null) {return null;}

			MVoice voice = MManager.Pool.GetVoice();
			voice.SetSourceProperty(
				new SourceData(clip, volume, pitch, loop, spatialBlend, mixerGroup, null, false, false)
			);

			voice.SetState(MPoolableState.Triggered);
			return voice;

		}

		public static void InitializeForCaldavo(this AudioSource source) {
			if (source == null) {return;}
			source.playOnAwake = false;
			source.rolloffMode = AudioRolloffMode.Custom;
			// A one-key curve evaluates to 1 at every distance, so this rolloff leaves the volume
			// unchanged by distance.
			source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(new Keyframe[] { new Keyframe(1f, 1f) }));
			source.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
		}

		public static void SetSource(this AudioSource target, AudioClip clip, float volume = 1f, float pitch = 1f, bool loop = false, float spatialBlend = 1f, AudioMixerGroup mixerGroup = null, float pan = 0f, bool hrtf = false, bool bypassFx = false, bool bypassEarFx = false, bool bypassEarPause = false, bool bypassEarVolume = false){

			if (target == null) {return;}
			target.clip = clip;
			target.volume = volume;
			target.pitch = pitch;
			target.loop = loop;
			target.outputAudioMixerGroup = mixerGroup;
			target.panStereo = pan;
			target.spatialBlend = spatialBlend;
			target.spatialize = hrtf;
			target.bypassEffects = bypassFx;
			target.bypassListenerEffects = bypassEarFx;
			target.ignoreListenerPause = bypassEarPause;
			target.ignoreListenerVolume = bypassEarVolume;
		}

	}
}
