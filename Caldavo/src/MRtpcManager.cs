using System.Collections.Generic;
using UnityEngine;

namespace Caldavo {
	/// <summary>
	/// Runtime parameter control: global RTPC values by name, the parameters of each MInstance, and the
	/// modulation of every playing MVoice (volume, pitch, filters) by curves over those parameters.
	/// </summary>
	public class MRtpcManager {
		///<summary>Inputs a modulation can follow</summary>
		public enum Parameters {
			RTPC,
			Distance,
			Instance,
			Velocity,
			NONE
		}

		///<summary>What a modulation drives: volume in dB, pitch in semitones, filter cutoffs in Hz</summary>
		public enum Targets {
			Volume,
			Pitch,
			Lpf,
			Hpf
		}

		class VoiceModulation {
			public uint InstanceID;
			public List<MModulationItem> Items;
			public float[] Values;
		}

		static MRtpcManager _instance;
		/// <summary>
		/// Lazy singleton. The constructor registers the first instance created, and Quit clears it
		/// so the next access builds a new one.
		/// </summary>
		public static MRtpcManager Instance { get { if (_instance == null) _instance = new MRtpcManager(); return _instance; } }

		/// <summary>
		/// Keyed only by GetHash(name); names themselves are never stored.
		/// </summary>
		readonly Dictionary<int, float> _rtpcs = new Dictionary<int, float>();
		readonly Dictionary<MInstance, MInstanceParameters> _instanceParameters = new Dictionary<MInstance, MInstanceParameters>();
		readonly Dictionary<MVoice, VoiceModulation> _voices = new Dictionary<MVoice, VoiceModulation>();
		readonly List<MVoice> _voiceList = new List<MVoice>();

		public MRtpcManager() {
			if (_instance == null) _instance = this;
		}

		/// <summary>Stable hash of an RTPC name (FNV-1a), the same in every run</summary>
		public static int GetHash(string name) {
			// Null and empty names both map to 0.
			if (string.IsNullOrEmpty(name)) return 0;
			unchecked {
				uint hash = 2166136261;
				for (int i = 0; i < name.Length; i++) {
					// FNV-1a over UTF-16 chars with unchecked wrap-around, so the result may be
					// negative; "a" gives 0xE40C292C.
					hash = (hash ^ name[i]) * 16777619;
				}
				return (int)hash;
			}
		}

		public static void SetRtpc(string name, float value) {
			Instance._rtpcs[GetHash(name)] = value;
		}

		/// <summary>Value of a global RTPC, -1 if it was never set</summary>
		public static float GetRtpc(int hash) {
			float value;
			// Evaluate treats any negative input as unset, so an RTPC set below 0 behaves like one
			// never set.
			return Instance._rtpcs.TryGetValue(hash, out value) ? value : -1f;
		}

		/// <summary>Parameters of an instance, created on first use; null for no instance</summary>
		public static MInstanceParameters GetInstanceParameter(MInstance inst) {
			if (inst == null) return null;
			MInstanceParameters param;
			if (!Instance._instanceParameters.TryGetValue(inst, out param)) {
				// Defaults of -1 mean modulations on this instance read as unset until a value is
				// given.
				param = new MInstanceParameters(-1f, -1d);
				Instance._instanceParameters.Add(inst, param);
			}
			return param;
		}

		public static void SetInstanceParameters(MInstance inst, MInstanceParameters parameters) {
			MInstanceParameters param = GetInstanceParameter(inst);
			if (param != null) param.Set(parameters);
		}

		/// <summary>Applies an MParam message to its parameter group: every RTPC, or the instance input, velocity or distance of every instance</summary>
		public static void ApplyParam(MParam message) {
			if (message == null) return;
			MRtpcManager m = Instance;
			if (message.Parameter == Parameters.RTPC) {
				// Keys are copied because assigning through the dictionary while enumerating its
				// Keys throws. RelativeMode multiplies the current value; otherwise it overwrites
				// it.
				foreach (int hash in new List<int>(m._rtpcs.Keys)) {
					m._rtpcs[hash] = message.RelativeMode ? m._rtpcs[hash] * message.Value : message.Value;
				}
				return;
			}
			foreach (MInstanceParameters p in m._instanceParameters.Values) {
				switch (message.Parameter) {
					case Parameters.Instance:
						p.InputParameter = message.RelativeMode ? p.InputParameter * message.Value : message.Value;
						break;
					case Parameters.Velocity:
						p.Velocity = message.RelativeMode ? p.Velocity * message.Value : message.Value;
						break;
					case Parameters.Distance:
						p.Distance = message.RelativeMode ? p.Distance * message.Value : message.Value;
						break;
				}
				// Dirty lasts until the next Update, which clears it after every voice has been
				// applied.
				p.IsDirty = true;
			}
		}

		/// <summary>Starts modulating a voice; trigger-only modulations are evaluated now and kept</summary>
		internal void AddVoice(MVoice voice, ref List<MModulationItem> mods, uint instanceId) {
			if (voice == null) return;
			// Passed by ref so a caller's null list is replaced by the empty list stored here.
			if (mods == null) mods = new List<MModulationItem>();
			VoiceModulation vm;
			if (!_voices.TryGetValue(voice, out vm)) {
				vm = new VoiceModulation();
				_voices.Add(voice, vm);
				_voiceList.Add(voice);
			}
			vm.InstanceID = instanceId;
			vm.Items = mods;
			// Values are reset on every add. The trigger pass evaluates all items, including
			// TriggerOnly ones, whose values are then kept.
			vm.Values = new float[mods.Count];
			Apply(voice, vm, true);
		}

		internal void RemoveVoice(MVoice voice) {
			if (voice != null && _voices.Remove(voice)) _voiceList.Remove(voice);
		}

		internal void RemoveInstance(MInstance inst) {
			if (inst != null) _instanceParameters.Remove(inst);
		}

		public void Update() {
			for (int i = _voiceList.Count - 1; i >= 0; i--) {
				MVoice voice = _voiceList[i];
				Apply(voice, _voices[voice], false);
			}
			foreach (MInstanceParameters p in _instanceParameters.Values) {
				p.IsDirty = false;
			}
		}

		internal void Quit() {
			_rtpcs.Clear();
			_instanceParameters.Clear();
			_voices.Clear();
			_voiceList.Clear();
			if (_instance == this) _instance = null;
		}

		void Apply(MVoice voice, VoiceModulation vm, bool trigger) {
			// Falls back to a lookup by the stored id when the voice no longer references its
			// instance. Any instance found gets a parameter entry created.
			MInstance inst = voice.Instance != null ? voice.Instance : MInstance.GetInstance(vm.InstanceID);
			MInstanceParameters param = GetInstanceParameter(inst);
			// Neutral defaults, used when no instance is found.
			float volume = 1f, pitch = 1f, lpf = 22000f, hpf = 10f;
			if (param != null) {
				volume = param.Volume;
				pitch = param.Pitch;
				lpf = param.LpfCutoff;
				hpf = param.HpfCutoff;
			}

			for (int i = 0; i < vm.Items.Count; i++) {
				MModulationItem item = vm.Items[i];
				if (item == null || item.Curve == null) continue;
				if (trigger || !item.TriggerOnly) vm.Values[i] = Evaluate(item, inst, param);
				float value = vm.Values[i];
				if (float.IsNaN(value)) continue;

				// dB values multiply the volume and semitones multiply the pitch. The lowest LPF
				// cutoff and the highest HPF cutoff win, e.g. LPFs of 5000 and 8000 give 5000.
				switch (item.Output) {
					case Targets.Volume: volume *= MUtil.DecibelToLinear(value); break;
					case Targets.Pitch: pitch *= MUtil.St2pitch(value); break;
					case Targets.Lpf: lpf = Mathf.Min(lpf, value); break;
					case Targets.Hpf: hpf = Mathf.Max(hpf, value); break;
				}
			}
			voice.SetRealTimeParameters(volume, pitch, lpf, hpf);
		}

		// Curve output for the modulation's input; NaN while the input has no value
		static float Evaluate(MModulationItem item, MInstance inst, MInstanceParameters param) {
			double input = -1d;
			switch (item.Input) {
				case Parameters.RTPC:
					input = GetRtpc(item.RtpcHash);
					break;
				case Parameters.Instance:
					if (param != null) input = param.InputParameter;
					break;
				case Parameters.Velocity:
					if (param != null) input = param.Velocity;
					break;
				case Parameters.Distance:
					// An explicitly set distance of 0 or more wins; otherwise the listener's
					// distance to the instance is used.
					if (param != null && param.Distance >= 0d) input = param.Distance;
					else if (inst != null) input = MListener.GetDistance(inst.Position);
					break;
			}
			if (input < 0d) return float.NaN;
			return item.Curve.Evaluate((float)input);
		}
	}
}
