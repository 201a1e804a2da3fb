/*
 * Wraps a Unity AudioSource and the low-pass and high-pass filters on the same GameObject, passing
 * its settings straight through properties. The volume sent to the source is always a base volume
 * times a fade factor. Fades are timed on the DSP clock and advanced each frame in Update along an
 * easing curve. When a fade-out ends, it stops through Child if one is set, otherwise directly.
 * Init must run, which Awake does, before any property is used, because it looks up the source and
 * filters.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Caldavo {
	/// <summary>Drives the AudioSource and filters of an MChild: its settings, volume fades and occlusion</summary>
	public class MAudioSourceController : MonoBehaviour {
		public AudioSource Source;
		public MChild Child;
		AudioLowPassFilter _lowPass;
		AudioHighPassFilter _highPass;
		MOcclusion _occlusion;

		/// <summary>
		/// Base level set through Volume; ApplyVolume multiplies it by _fadeVolume, so Volume 0.8
		/// halfway through a linear 1-to-0 fade gives the source 0.4.
		/// </summary>
		float _volume = 1f;
		float _fadeFrom = 1f;
		float _fadeTo = 1f;
		float _fadeVolume = 1f;
		/// <summary>
		/// Held as a double in DSP seconds, because progress is measured against
		/// AudioSettings.dspTime and not frame time.
		/// </summary>
		double _fadeStart;
		float _fadeDuration;
		MUtil.EasingCurve _fadeCurve;
		bool _fading;
		bool _stopAfterFade;

		void Awake() {
			Init();
		}

		public void Init() {
			Source = GetComponent<AudioSource>();
			_lowPass = GetComponent<AudioLowPassFilter>();
			_highPass = GetComponent<AudioHighPassFilter>();
		}

		void Update() {
			if (!_fading) return;
			// Progress of the fade: a fade started at 10.0 with duration 2 is at t 0.5 at DSP time
			// 11.0; a zero duration jumps straight to 1 so the fade ends on its first Update.
			float t = _fadeDuration > 0f ? (float)((AudioSettings.dspTime - _fadeStart) / _fadeDuration) : 1f;
			_fadeVolume = (float)MUtil.Ease(_fadeCurve, t, _fadeFrom, _fadeTo);
			ApplyVolume();
			// Ease clamps t, so a frame past the end applies exactly the target value before
			// fading stops.
			if (t < 1f) return;
			_fading = false;
			// The stop goes through Child when one is set, so the child's own Stop runs, and only
			// falls back to stopping the source directly.
			if (_stopAfterFade) {
				_stopAfterFade = false;
				if (Child != null) Child.Stop();
				else Stop();
			}
		}

		public bool IsPlaying { get { return Source.isPlaying; } }
		public float FadeVolume { get { return _fadeVolume; } }
		public float Volume { get { return _volume; } set { _volume = value; ApplyVolume(); } }
		public AudioClip Clip { get { return Source.clip; } set { Source.clip = value; } }
		public float Pitch { get { return Source.pitch; } set { Source.pitch = value; } }
		public bool Loop { get { return Source.loop; } set { Source.loop = value; } }
		public float SpatialBlend { get { return Source.spatialBlend; } set { Source.spatialBlend = value; } }
		public AudioMixerGroup MixerGroup { get { return Source.outputAudioMixerGroup; } set { Source.outputAudioMixerGroup = value; } }
		public float Pan { get { return Source.panStereo; } set { Source.panStereo = value; } }
		public bool Hrtf { get { return Source.spatialize; } set { Source.spatialize = value; } }
		public float Spread { get { return Source.spread; } set { Source.spread = value; } }
		public float Doppler { get { return Source.dopplerLevel; } set { Source.dopplerLevel = value; } }
		public float ReverbZoneMix { get { return Source.reverbZoneMix; } set { Source.reverbZoneMix = value; } }
		public float SourcePosition { get { return Source.time; } set { Source.time = value; } }
		/// <summary>
		/// The four filter properties need the filter components that Init found on this object.
		/// </summary>
		public float LpfFreq { get { return _lowPass.cutoffFrequency; } set { _lowPass.cutoffFrequency = value; } }
		public float LpfQ { get { return _lowPass.lowpassResonanceQ; } set { _lowPass.lowpassResonanceQ = value; } }
		public float HpfFreq { get { return _highPass.cutoffFrequency; } set { _highPass.cutoffFrequency = value; } }
		public float HpfQ { get { return _highPass.highpassResonanceQ; } set { _highPass.highpassResonanceQ = value; } }
		public Vector3 Position { get { return transform.position; } set { transform.position = value; } }

		/// <summary>Stops the source and clears fades before the child is given a new sound</summary>
		public void Reset() {
			// Stop resets the fade factor to 1, and together with the base volume reset the source
			// ends at full volume.
			Stop();
			_volume = 1f;
			Source.pitch = 1f;
			Source.time = 0f;
			ApplyVolume();
		}

		public void Play() {
			// Applied before starting, so a volume or fade changed while stopped takes effect from
			// the first sample.
			ApplyVolume();
			Source.Play();
		}

		public void PlayScheduled(double time) {
			ApplyVolume();
			Source.PlayScheduled(time);
		}

		public void Stop() {
			_fading = false;
			_stopAfterFade = false;
			// The reset fade factor reaches the source only on the next ApplyVolume, for example
			// in Play.
			_fadeVolume = 1f;
			Source.Stop();
		}

		public void FadeIn(float time, MUtil.EasingCurve curve) {
			// A fade-in always starts from silence, whatever the current fade factor is.
			StartFade(0f, 1f, time, curve);
			_stopAfterFade = false;
		}

		/// <summary>Fades to silence, then stops and hands the child back to the pool</summary>
		public void FadeOut(float time, MUtil.EasingCurve curve) {
			// Starts from the current fade factor, so fading out a half-finished fade-in at 0.6
			// goes from 0.6 to 0 without a jump.
			StartFade(_fadeVolume, 0f, time, curve);
			_stopAfterFade = true;
		}

		public void AddOcclusion(float radius, float affectVol, int detectionSize, int updateRate) {
			// At most one occlusion component per controller, and none is added while there is no
			// listener.
			if (_occlusion != null || MManager.Listener == null) return;
			_occlusion = gameObject.AddComponent<MOcclusion>();
			MManager.Listener.RegisterOcclusion(_occlusion, radius, affectVol, detectionSize, updateRate);
		}

		public void RemoveOcclusion() {
			if (_occlusion == null) return;
			if (MManager.Listener != null) MManager.Listener.UnRegisterOcclusion(_occlusion);
			// Removed at once, not at the end of the frame, after it is unregistered from the
			// listener.
			DestroyImmediate(_occlusion);
			_occlusion = null;
		}

		void StartFade(float from, float to, float time, MUtil.EasingCurve curve) {
			_fadeFrom = from;
			_fadeTo = to;
			_fadeStart = AudioSettings.dspTime;
			_fadeDuration = time;
			_fadeCurve = curve;
			_fading = true;
			// Applied now so the source is at the start level before the first Update of the fade.
			_fadeVolume = from;
			ApplyVolume();
		}

		void ApplyVolume() {
			Source.volume = _volume * _fadeVolume;
		}
	}
}
