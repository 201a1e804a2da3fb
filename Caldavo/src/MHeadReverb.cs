using UnityEngine;

namespace Caldavo {
	/// <summary>The listener's reverb: a reverb filter on the listener set to the preset of the reverb zone it is in, off without one</summary>
	[DisallowMultipleComponent]
	public class MHeadReverb : MonoBehaviour {
		AudioReverbFilter _filter;

		public void SetReverb(MReverbPreset preset) {
			// Looked up once, reusing a filter already on the object before adding one.
			if (_filter == null) {
				_filter = GetComponent<AudioReverbFilter>();
				if (_filter == null) _filter = gameObject.AddComponent<AudioReverbFilter>();
			}
			// A null preset means no reverb zone: the filter is switched off.
			_filter.enabled = preset != null;
			if (preset == null) {
				_filter.reverbPreset = AudioReverbPreset.Off;
				return;
			}
			// Only the User preset lets the property values set below take effect.
			_filter.reverbPreset = AudioReverbPreset.User;
			_filter.room = preset.room;
			_filter.roomHF = preset.roomHF;
			_filter.roomLF = preset.roomLF;
			_filter.decayTime = preset.decayTime;
			_filter.decayHFRatio = preset.decayHFRatio;
			_filter.reflectionsLevel = preset.reflectionsLevel;
			_filter.reflectionsDelay = preset.reflectionsDelay;
			_filter.reverbLevel = preset.reverbLevel;
			_filter.reverbDelay = preset.reverbDelay;
			_filter.hfReference = preset.hfReference;
			_filter.lfReference = preset.lfReference;
			_filter.diffusion = preset.diffusion;
			_filter.density = preset.density;
		}
	}
}
