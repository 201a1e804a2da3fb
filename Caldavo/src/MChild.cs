using UnityEngine;
using Caldavo;
using UnityEngine.Audio;

namespace Caldavo
{
	[ExecuteInEditMode]
	public class MChild : MPoolable
	{
		public static int ChildCount { get { return _childCount; } private set { _childCount = value; } }
		public delegate void ComponentCallback(GameObject go);
		public static ComponentCallback MChildComponentCallback;
		protected MAudioSourceController Controller;
		internal MVoice Voice;
		public MManager.Action VoiceUnsubscription;
		private static string _count
		{
			get
			{
				string outStr = string.Empty;
				string cString = _childCount.ToString();
				if (_childCount < 10)
					outStr = "00";
				else if (_childCount < 100)
					outStr = "0";

				return outStr + cString;
			}
		}
		
		private static int _childCount = 0;
		public string Name { get; private set; }
		public Vector3 Position { get { return Controller.Position; } set { Controller.Position = value; } }
		public static GameObject prefab;
		public static Transform childRoot;

		public bool SetChildProperties(SourceData sData)
		{
			Controller.Reset();

			Clip = sData.Clip;
			Loop = sData.Loop;
			SpatialBlend = sData.SpatialBlend;
			MixerGroup = sData.MixerGroup;
			Pan = Voice.Pan;
			Hrtf = sData.Hrtf;
			Spread = sData.Spread;
			Doppler = sData.Doppler;
			ReverbZoneMix = sData.ReverbZoneMix;
			LpfQ = sData.LpfQ;
			HpfQ = sData.HpfQ;
			#if UNITY_2018_1_OR_NEWER
			BypassFx = sData.BypassFx;
			BypassEarFx = sData.BypassEarFx;
			BypassEarPause = sData.BypassEarPause;
			BypassEarVolume = sData.BypassEarVolume;
			#endif
			return true;
		}
		
		#region PROPERTIES
		// Getters
		public bool IsPlaying { get { return Controller.IsPlaying; } }
		public AudioClip Clip { get { return Controller.Clip; } set { Controller.Clip = value; } }
		public float FadeVolume { get { return Controller.FadeVolume; } }
		public float Volume { get { return Controller.Volume; } set { Controller.Volume = value; } }
		public float Pitch { get { return Controller.Pitch; } set { Controller.Pitch = value; } }
		public bool Loop { get { return Controller.Loop; } set { Controller.Loop = value; } }
		public float SpatialBlend { get { return Controller.SpatialBlend; } set { Controller.SpatialBlend = value; } }
		public AudioMixerGroup MixerGroup { get { return Controller.MixerGroup; } set { Controller.MixerGroup = value; } }
		public float Pan { get { return Controller.Pan; } set { Controller.Pan = value; } }
		public bool Hrtf { get { return Controller.Hrtf; } set { Controller.Hrtf = value; } }
		public float Spread { get { return Controller.Spread; } set { Controller.Spread = value; } }
		public float Doppler { get { return Controller.Doppler; } set { Controller.Doppler = value; } }
		public float ReverbZoneMix { get { return Controller.ReverbZoneMix; } set { Controller.ReverbZoneMix = value; } }
		#if UNITY_2018_1_OR_NEWER
		public bool BypassFx { get { return Controller.BypassFx; } set { Controller.BypassFx = value; } }
		public bool BypassEarFx { get { return Controller.BypassEarFx; } set { Controller.BypassEarFx = value; } }
		public bool BypassEarPause { get { return Controller.BypassEarPause; } set { Controller.BypassEarPause = value; } }
		public bool BypassEarVolume { get { return Controller.BypassEarVolume; } set { Controller.BypassEarVolume = value; } }
		#endif
		public float PlaybackPosition { get { return Controller.SourcePosition; } set { Controller.SourcePosition = value; } }
		public float LpfFreq { get { return Controller.LpfFreq; } set { Controller.LpfFreq = value; } }
		public float LpfQ { get { return Controller.LpfQ; } set { Controller.LpfQ = value; } }
		public float HpfFreq { get { return Controller.HpfFreq; } set { Controller.HpfFreq = value; } }
		public float HpfQ { get { return Controller.HpfQ; } set { Controller.HpfQ = value; } }
		public bool Reverse
		{
		 	set 
			{
				if (value)
					Controller.Pitch = -Mathf.Abs(Pitch);
				else
					Controller.Pitch = Mathf.Abs(Pitch);
			}
			get
			{
				return Controller.Pitch < 0f;
			}
		}
		#endregion
		
		public void Pause(out float playbackPosition, float fadetime = -1f, MUtil.EasingCurve fadeCurve = MUtil.EasingCurve.linear)
		{
			playbackPosition = PlaybackPosition;
			Stop(fadetime, fadeCurve);
		}
		public void UnPause(float playbackPosition, double scheduleTime = -1, float fadetime = -1f, MUtil.EasingCurve fadeCurve = MUtil.EasingCurve.linear)
		{
			if (!PutPoolActive())
			{
				Debug.LogError("Caldavo ERROR: MChild could not set itself active!");
				return;
			}
			if (fadetime > 0)
			{
				Controller.FadeIn(fadetime, fadeCurve);
				Controller.Volume = Controller.Volume; // Call the setter to update the fade time with the actual play time
			}
			Controller.SourcePosition = playbackPosition;
			if (scheduleTime > 0)
				Controller.PlayScheduled(scheduleTime);
			else
				Controller.Play();
		}
		public void Stop(float fadetime = -1f, MUtil.EasingCurve fadeCurve = MUtil.EasingCurve.linear)
		{
			if (fadetime > 0f)
				Controller.FadeOut(fadetime, fadeCurve);
			else
				Reset();
		}
		protected override bool PutPoolActive()
		{
			return MManager.Pool.PutChildActive(this);
		}
		protected override bool PutPoolAvailable()
		{
			return MManager.Pool.PutChildAvailable(this);
		}
		public static MChild CreateInstance()
		{
			if (prefab == null)
	            GeneratePrefab();

	        _childCount++;
			var child = GameObject.Instantiate(prefab, childRoot) as GameObject;
			child.transform.parent = childRoot;
			child.SetActive(true);
			child.name = "MChild_" + _count;
			var newChild = new MChild() { Controller = child.GetComponent<MAudioSourceController>() };
			newChild.Controller.Source.enabled = true;
			newChild.Name = child.name;
			newChild.Controller.Child = newChild;
			newChild.Controller.Init();

			return newChild;
		}

		private static void GeneratePrefab()
		{
	        prefab = new GameObject("MChild_prefab");
	        prefab.transform.parent = MManager.Transform;
	        childRoot = new GameObject("ChildRoot").transform;
	        childRoot.parent = MManager.Transform;
	        var source = prefab.AddComponent<AudioSource>();
	        source.InitializeForCaldavo();
	        source.enabled = false;
	        prefab.AddComponent<AudioLowPassFilter>();
	        prefab.AddComponent<AudioHighPassFilter>();
	        prefab.AddComponent<MAudioSourceController>();
	        prefab.SetActive(false);
		}

		protected override void Reset()
		{
			Controller.Stop();
			Position = MUtil.VectorZero;
			base.Reset();
			
			RemoveFromVoice();
			if (!PutPoolAvailable())
			{
				Debug.LogError("MChild couldn't be put in available pool!");
				return;
			}
		}
		
		internal void AddOcclusion(float radius = 2f, float affectVol = 0f, int detectionSize = 100, int updateRate = 3)
		{
			Controller.AddOcclusion(radius, affectVol, detectionSize, updateRate);
		}
		internal void RemoveOcclusion()
		{
			Controller.RemoveOcclusion();
		}

		private void RemoveFromVoice()
		{
			if (VoiceUnsubscription != null)
			{
				VoiceUnsubscription();
				VoiceUnsubscription = null;
			}
			Voice = null;
		}

		public override void SetPriority(byte priority)
		{
			base.SetPriority(priority);
			Controller.Source.priority = priority;
		}
	}
}
