/*
 * Builds the playable MInstance for one trigger of an MObject tree. The public Trigger methods
 * record placement (parent, point, flat or 2D). InternalTrigger then clears per-trigger state, and
 * RunLogic recurses through probability, stop and parameter messages, trigger and voice limits,
 * culling, and then a four-voice quad ambience or a playable's items, either all blended or one
 * taken from a playlist. A stack of the playables on the current path lets GetSourceData and
 * AccumRtpc merge settings from the innermost node out to the root. FinalizeReturnInstance then
 * applies parameters and placement. All state is static, so each trigger must finish before the
 * next starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Caldavo.Extended;

namespace Caldavo
{
	public static class MCoreLogic
	{
		/// <summary>
		/// Index of the top of _soundHierarchy, or -1 when it is empty; HierarchyAdd and
		/// HierarchyRemove move it in step with the list.
		/// </summary>
		private static int _hierarchyLevel = -1;
		/// <summary>
		/// The instance being assembled for the current trigger; it is created once by the first
		/// node that needs it, and every nested item adds its voices to it.
		/// </summary>
		private static MInstance _returnInstance;
		private static MInstanceParameters _parameters;
		/// <summary>
		/// Placement state set by the Trigger overloads before InternalTrigger runs; Reset leaves
		/// these alone, and only ResetPosition clears them.
		/// </summary>
		private static bool _2Dplayback = false;
		private static bool _flatPlayback = false;
		private static Transform _audioParent = null;
		private static Vector3 _audioPosition = MUtil.VectorZero;
		private static bool _forceToPoint = false;
		/// <summary>
		/// Stack of the MPlayables from the root object down to the node currently being run; it is
		/// created on first Reset and reused afterwards.
		/// </summary>
		private static List<MPlayable> _soundHierarchy;

		/// <summary>
		/// Each public entry point reaches this, directly or through SetParent or SetPosition, so
		/// flags from an earlier trigger cannot leak into the next one.
		/// </summary>
		internal static void ResetPosition()
		{
			_audioParent = null;
			_audioPosition = MUtil.VectorZero;
			_2Dplayback = false;
			_flatPlayback = false;
			_forceToPoint = false;
		}

		/// <summary>
		/// Clears the build state but not placement, so InternalTrigger can call it after the
		/// Trigger overload has set the position.
		/// </summary>
		internal static void Reset()
		{
			_returnInstance = null;
			_parameters = null;

			if (_soundHierarchy == null)
			{
				_soundHierarchy = new List<MPlayable>();
			}
			else
			{
				_soundHierarchy.Clear();
			}

			_hierarchyLevel = -1;
		}

		/// <summary>
		/// Caches the parent's position at trigger time as a fallback. With a null parent, the
		/// position stays at zero, and FinalizeReturnInstance places the instance at the origin.
		/// </summary>
		static bool SetParent(Transform parent)
		{
			ResetPosition();
			_audioParent = parent;
			if (_audioParent != null)
			{
				_audioPosition = _audioParent.position;
				return true;
			}
			return false;
		}

		static void SetPosition(Vector3 position)
		{
			ResetPosition();
			_audioParent = null;
			_audioPosition = position;
		}

		/// <summary>
		/// Takes the given instance or draws one from the pool, and stamps it with the current
		/// MTimer timestamp; it returns false when no instance was obtained.
		/// </summary>
		static bool SetInstance(MInstance parentInstance = null)
		{
			if (parentInstance == null)
			{
				_returnInstance = MManager.Pool.GetInstance();
			}
			else
			{
				_returnInstance = parentInstance;
			}

			if (_returnInstance == null)
			{
				return false;
			}

			_returnInstance.TimeStamp = MTimer.Timestamp;

			return true;
		}

		public static MInstance Trigger2D(MObject input, MInstanceParameters parameters)
		{
			ResetPosition();
			// Besides selecting 2D in GetSourceData, this flag makes FinalizeReturnInstance drop
			// any parent, so the instance sits at the reset position, zero.
			_2Dplayback = true;
			return InternalTrigger(input, parameters);
		}

		public static MInstance Trigger(MObject input, Transform parent, MInstanceParameters parameters, bool flat = false)
		{
			SetParent(parent);
			// Must follow SetParent, because its ResetPosition call clears _flatPlayback.
			_flatPlayback = flat;
			return InternalTrigger(input, parameters);
		}

		public static MInstance Trigger(MObject input, Vector3 position, MInstanceParameters parameters)
		{
			SetPosition(position);
			return InternalTrigger(input, parameters);
		}

		static MInstance InternalTrigger(MObject input, MInstanceParameters parameters)
		{
			if (input == null)
			{
				return null;
			}
			// Without a running manager there is no pool to draw voices or instances from, so
			// nothing is triggered.
			if (MManager.Instance == null)
			{
				return null;
			}

			if (input is MPlayable)
			{
				// Read before Reset and taken only from the root object; a root that is not an
				// MPlayable keeps the false value set by ResetPosition.
				_forceToPoint = (input as MPlayable).SpatialProp.ForceToPoint;
			}

			Reset();
			_parameters = parameters;

			// The root starts at unit volume and pitch, and each nested level multiplies its own
			// factors in.
			RunLogic(input, 1f, 1f);

			return FinalizeReturnInstance(input);
		}

		static MInstance FinalizeReturnInstance(MObject input)
		{
			if (_returnInstance == null)
			{
				return null;
			}

			// An instance can exist with no voices when every item was culled, failed or lost the
			// probability roll; it is stopped and nothing is returned.
			if (_returnInstance.VoiceCount == 0)
			{
				if (MConfig.DebugMode)
				{
					Debug.LogError("MCoreLogic: return instance \"" + _returnInstance.ParentObject.name + "\" has no voices!\n" + input.name);
				}
				_returnInstance.RequestStop(-1f);
				_returnInstance = null;
				return null;
			}

			// This only logs; the instance is still returned.
			if ((_returnInstance is MQuadInstance) && (_returnInstance.VoiceCount % 4) != 0)
			{
				Debug.LogError("MQaudAmbience \"" + _returnInstance.ParentObject.name + "\" might have invalid voice count!");
			}

			MRtpcManager.SetInstanceParameters(_returnInstance, _parameters);

			//Apply final positioning
			if (_forceToPoint || _2Dplayback)
			{
				_audioParent = null;
			}

			// Quad instances are always attached to the listener, whatever placement was
			// requested.
			if (_returnInstance is MQuadInstance)
			{
				_returnInstance.Parent = MListener.GetListenerGameObject().transform;
			}
			else if (_audioParent != null)
			{
				_returnInstance.Parent = _audioParent;
			}
			else
			{
				_returnInstance.Position = _audioPosition;
			}

			// The state is set last, after parameters and placement have been applied.
			_returnInstance.SetState(MPoolableState.Triggered);

			return _returnInstance;
		}

		//Runs the logic for playing an MPlayable Asset
		//Returns true if triggered
		static bool RunLogic(MObject input, float volumeFactor = 1f, float pitchFactor = 1f)
		{
			//Check if we pass probability threshold
			if (input.Probability < 100f)
			{
				// The roll is an int from 0 to 99. For a Probability of 30, the values 0–29 pass,
				// which is 30 of 100.
				int r = UnityEngine.Random.Range(0, 100);
				if (r >= input.Probability)
				{
					return false;
				}
			}

			//Messages: stop their target, or set their parameter group
			MStop stop = input as MStop;
			// Stop and parameter messages act at once and return false, so they add no voices to
			// the instance.
			if (stop != null)
			{
				global::MObjectExtension.Stop(stop.Target, MUtil.StopMode.all, stop.FadeOutTime);
				return false;
			}
			if (input is MParam)
			{
				MRtpcManager.ApplyParam(input as MParam);
				return false;
			}

			MPlayable pInput = input as MPlayable;
			if (pInput == null)
			{
				Debug.LogError("Caldavo - \"" + input.name + "\" - undefined audio behaviour!");
				return false;
			}

			//Obey trigger frequency
			if (pInput.CheckTrigger == false)
			{
				return false;
			}

			//Obey voice limit
			if (pInput.CheckVoiceLimit == false)
			{
				return false;
			}

			//Check volume to apply asset culliing
			float vol = volumeFactor;
			if (pInput.AudioProp != null)
			{
				if (pInput.AudioProp.ParentOverride)
				{
					vol *= MUtil.DecibelToLinear(pInput.AudioProp.Volume);
				}
			}

			if (vol < MManager.Config.CullingVolumeLinear)
			{
				return false;
			}

			// Any MQuadAmbience that gets here has already passed the MPlayable cast, so it must
			// be tested before the generic playable path.
			if (input is MQuadAmbience)
			{
				return RunQaudAmbience(input as MQuadAmbience, volumeFactor, pitchFactor);
			}

			return RunMPlayable(pInput, volumeFactor, pitchFactor);
		}

		static bool RunQaudAmbience(MQuadAmbience input, float volumeFactor = 1f, float pitchFactor = 1f)
		{
			// If a return instance already exists, this quad is nested, so a fresh MQuadInstance
			// is built and later takes over the existing one. Otherwise EnsureReturnInstance,
			// called from HierarchyAdd, creates the quad instance as the root.
			MQuadInstance instance = null;
			if (_returnInstance != null)
			{
				instance = MQuadInstance.CreateInstance();
			}

			if (!HierarchyAdd(input))
			{
				// When HierarchyAdd pushed the node but could not obtain an instance, this pops it
				// again.
				HierarchyRemove(input);
				return false;
			}

			if (instance == null)
			{
				instance = _returnInstance as MQuadInstance;
			}

			// No clip is passed because each channel sets its own clip in the loop below.
			var sourceData = GetSourceData(null, volumeFactor, pitchFactor);
			if (sourceData.Group != null)
			{
				MManager.Mixer.AddGroup(sourceData.Group);
			}
			float triggerVol = input.GenerateVolume * volumeFactor;

			// GetSourceData clamps fade times to at least 0, so a value of 0 here means no level
			// in the hierarchy set a fade, and the quad falls back to 0.5 s in and 0.8 s out.
			if (sourceData.FadeInTime <= 0f)
			{
				sourceData.FadeInTime = 0.5f;
			}
			if (sourceData.FadeOutTime <= 0f)
			{
				sourceData.FadeOutTime = 0.8f;
			}

			//Accumulate RTPC
			List<MModulationItem> rtpc = AccumRtpc();
			MPlayableItem pItem;
			// Channels 0–3 map to FL, FR, RL and RR. A missing voice or clip skips only that
			// channel, so the instance can end up with fewer than four voices.
			for (int v=0; v<4; v++)
			{
				var voice = MManager.Pool.GetVoice();
				if (voice != null)
				{
					pItem = null;

					switch(v)
					{
						case 0:
							pItem = input.FL;
							break;
						case 1:
							pItem = input.FR;
							break;
						case 2:
							pItem = input.RL;
							break;
						case 3:
							pItem = input.RR;
							break;
					}

					sourceData.Clip = pItem.Content as AudioClip;

					if (sourceData.Clip == null)
					{
						Debug.LogWarning("Null element detected at index " + v + " in the MQuadAmbience " + input.name);
						voice.RequestStop(-1f);
						continue;
					}

					// The channel volume is the randomised quad volume times the item's own
					// volume, converted from decibels.
					sourceData.TriggerVolume = triggerVol * MUtil.DecibelToLinear(pItem.Volume);

					voice.SetSourceProperty(sourceData);

					voice.SetVoiceContext(new VoiceContext(){ParentObject = input});
					voice.SetState(MPoolableState.Triggered);

					instance.AddVoice(voice, rtpc);

					if (sourceData.Group != null)
					{
						sourceData.Group.AddVoice(voice);
					}
				}
				else
				{
					Debug.LogError("Quad Ambience didn't get a proper child!");
				}
			}

			instance.SetPriority(sourceData.Priority);

			instance.ParentObject = input;
			instance.Init();

			// In the nested case, the new quad instance absorbs the earlier return instance and
			// replaces it.
			if (instance != _returnInstance)
			{
				if (instance.VoiceCount % 4 != 0 || _returnInstance.VoiceCount % 4 != 0)
				{
					Debug.LogError("Quad Instance voice count might be off? " + input.name);
				}

				instance.MergeInstance(_returnInstance, false);
				_returnInstance = instance;
			}

			// Returns true even if no channel got a voice; FinalizeReturnInstance catches an empty
			// instance.
			HierarchyRemove(input);

			return true;
		}

		static bool RunMPlayable(MPlayable input, float volumeFactor = 1f, float pitchFactor = 1f)
		{
			if (input == null)
			{
				return false;
			}

			if (!HierarchyAdd(input))
			{
				HierarchyRemove(input);
				return false;
			}

			//Apply Volume and Pitch randomisation
			volumeFactor *= input.GenerateVolume;
			pitchFactor *= input.GeneratePitch;

			//Feature: Culliing
			if (volumeFactor <= MManager.Config.CullingVolumeLinear ||
				pitchFactor <= MManager.Config.CullingPitch)
			{
				HierarchyRemove(input);
				return false;
			}

			//Handle items
			MPlayableItem pItem = null;
			// In blending mode every item is run. A failed item is just skipped, and the playable
			// still counts as triggered.
			if (input.Playmode == MPlayMode.Blending)
			{
				for (int i = 0; i < input.PItems.Count; ++i)
				{
					//Play all at once -OR- play a continuum?
					pItem = input.PItems[i];
					float levelFromRtpc = 1f;

					//Volume blend belongs to layer 0
					if (pItem.Rtpc != null &&
						pItem.Rtpc.Count > 0 && (int)pItem.Rtpc[0].Output == 0)
					{
						var mod0 = pItem.Rtpc[0];
						if (mod0.TriggerOnly == true)
						{
							float rtpcValue = -1f;
							switch(mod0.Input)
							{
								case MRtpcManager.Parameters.Distance:
									Debug.LogWarning("Distance RTPC for OnTrigger not yet supported!");
									break;
								case MRtpcManager.Parameters.RTPC:
									rtpcValue = MRtpcManager.GetRtpc(mod0.RtpcHash);
									break;
								case MRtpcManager.Parameters.Instance:
									rtpcValue = _parameters.InputParameter;
									break;
								case MRtpcManager.Parameters.Velocity:
									rtpcValue = _parameters.Velocity;
									break;
								case MRtpcManager.Parameters.NONE:
									break;
							}

							// Distance and NONE leave the value at -1, and so does a negative
							// input such as the -1 default InputParameter, so the layer plays at
							// full level. A non-negative value is looked up on the curve, and the
							// result, in decibels, scales the layer.
							if (rtpcValue >= 0f)
							{
								levelFromRtpc = MUtil.DecibelToLinear(mod0.Curve.Evaluate(rtpcValue));
							}
						}
					}

					if (!RunMPlayableItem(pItem, volumeFactor * levelFromRtpc, pitchFactor))
					{
						continue;
					}
				}//End For
			}
			else
			{
				//Continue a playlist?
				int nIndex = MPlaylist.GetNextIndex(input);
				// Returns -1 when the playlist gives no index, and the node then fails.
				if (nIndex == -1)
				{
					HierarchyRemove(input);
					return false;
				}
				pItem = input.PItems[nIndex];
				// The item's result is ignored; the playlist step counts as triggered either way.
				RunMPlayableItem(pItem, volumeFactor, pitchFactor);
			}//End If-Else (SB/PL)

			//Handle advanced flags
			if (input.AdvancedProp != null && _returnInstance != null)
			{
				var leadIn = input.AdvancedProp.LeadInAction;
				if (leadIn != null && leadIn.Type != MPlayableType.NONE)
				{
					_returnInstance.AddLeadinAction(leadIn);
				}

				var follow = input.AdvancedProp.FollowAction;
				if (follow != null && follow.Type != MPlayableType.NONE)
				{
					_returnInstance.AddFollowAction(follow);
				}
			}

			HierarchyRemove(input);

			return true;
		}

		static bool RunMPlayableItem(MPlayableItem pItem, float volumeFactor, float pitchFactor)
		{
			if (pItem == null)
			{
				if (MConfig.DebugMode)
				{
					Debug.LogWarning("Caldavo - PlayableItem was empty.");
				}
				return false;
			}

			//Apply playable item volume
			float itemVolume = MUtil.DecibelToLinear(pItem.Volume);
			volumeFactor = itemVolume * volumeFactor;

			if (MConfig.VerboseLogging && volumeFactor < MManager.Config.CullingVolumeLinear)
			{
				Debug.Log("MPlayableItem \"" + ((pItem.Content != null)? pItem.Content.name : "NULL") + "\" playing below culling threshold volume! (ignore for blending)");
			}

			switch(pItem.Type)
			{
				// An MObject item recurses into RunLogic with the compounded factors, so each
				// level's volume and pitch multiply down the tree.
				case MPlayableType.MObject:
				{
					//Recursive Mode. Try underlying mobject
					return RunLogic(pItem.Content as MObject, volumeFactor, pitchFactor);
				}
				///End Case MObject
				case MPlayableType.AudioClip:
				{
					AudioClip clip = pItem.Content as AudioClip;
					if (clip == null)
					{
						Debug.LogError("MCore Logic - could not cast MPlayableItem to AudioClip");
						return false;
					}

					// The voice is taken before any check that can still fail, so every later
					// failure path must hand it back to the pool.
					MVoice voice = MManager.Pool.GetVoice();
					if (voice == null)
					{
						Debug.LogError("MCore Logic - could not aquire a Voice!");
						return false;
					}

					// RunMPlayable already ensured an instance through HierarchyAdd, so this is a
					// fallback for reaching here without one.
					if (_returnInstance == null)
					{
						if (EnsureReturnInstance(clip) == false)
						{
							Debug.LogError("MCore Logic - could not ensure a return Instance! " + pItem.Name);
							MManager.Pool.PutVoiceAvailable(voice);
							return false;
						}
					}

					var sourceData = GetSourceData(clip, volumeFactor, pitchFactor);

					//Verify offset with the clip's length. Player objects will autocheck.
					float offsetCheck = sourceData.PlayOffsetTime + sourceData.PlayOffsetRange;
					// A non-looping clip is rejected when offset plus range can pass its end. For
					// a 2 s clip with offset 1.5 and range 1, the sum is 2.5, so the voice is
					// returned and the item fails.
					if (!sourceData.Loop && offsetCheck > clip.length)
					{
						if (MConfig.DebugMode)
						{
							Debug.LogWarning(_soundHierarchy[_hierarchyLevel].name + " can seek up to " + (sourceData.PlayOffsetTime + sourceData.PlayOffsetRange) + " past it's clip length" + clip.length);
						}

						MManager.Pool.PutVoiceAvailable(voice);
						return false;
					}

					//If group is assigned add channel to it
					if (sourceData.Group != null)
					{
						sourceData.Group.AddVoice(voice);
					}
					//If no group then it will route to master. Don't assign audio mixer group tho.

					voice.SetSourceProperty(sourceData);
					// The context names the innermost playable on the stack, not the root object.
					voice.SetVoiceContext(new VoiceContext(){ParentObject = _soundHierarchy[_hierarchyLevel]});

					// Modulation is gathered for this voice's own path through the hierarchy.
					_returnInstance.AddVoice(voice, AccumRtpc());

					voice.SetState(MPoolableState.Triggered);

					return true;
					///End MPlayableItem type clip
				}
				case MPlayableType.NONE:
				default:
				{
					Debug.LogError("MPlayabelItem of invalid type! " + pItem.Type);
					return false;
				}
				///End invalid MPlayableItem
			}
		}

		static bool HierarchyAdd(MPlayable input)
		{
			// A node already on the path would make the MObject recursion loop forever, so it is
			// refused.
			if (_soundHierarchy.Contains(input))
			{
				Debug.LogError("Caldavo - Trigger Stackoverflow warning!");
				return false;
			}

			_hierarchyLevel++;
			_soundHierarchy.Add(input);

			// The node stays pushed even if this returns false; callers pop it.
			return EnsureReturnInstance(input);
		}

		static bool EnsureReturnInstance(UnityEngine.Object input)
		{
			// The instance is made only once per trigger, and its type is chosen by the first node
			// that gets here. MQuadAmbience is tested first so a quad that is also an MPlayable
			// gets an MQuadInstance; other objects count as success without an instance.
			if (_returnInstance == null)
			{
				bool _instanceMade = false;
				//Make appropriate instance
				if (input is MQuadAmbience)
				{
					_instanceMade = SetInstance(MQuadInstance.CreateInstance());
				}
				else if (input is MPlayable || input is AudioClip)
				{
					_instanceMade = SetInstance();
				}
				else
				{
					_instanceMade = true;
				}

				if (!_instanceMade)
				{
					return false;
				}
			}
			return true;
		}

		static void HierarchyRemove(MPlayable input)
		{
			if (input == null || !_soundHierarchy.Contains(input))
			{
				return;
			}

			if (_returnInstance != null)
			{
				// Each node sets ParentObject before popping, and children pop before their
				// parents, so the root is written last. For a root A with child B, B sets B, then
				// A sets A.
				_returnInstance.ParentObject = _soundHierarchy[_hierarchyLevel];
			}

			_soundHierarchy.Remove(input);
			_hierarchyLevel--;
		}

		static SourceData GetSourceData(AudioClip clip, float volumeFactor, float pitchFactor)
		{
			//Clip is optional for the MObject. Input to voice can be null!
			SourceData source = new SourceData(clip, volumeFactor, pitchFactor);

			//Flags
			bool gotSpatial = false;
			bool gotAdvanced = false;
			bool gotOffset = false;

			//Prop references
			MAudioProp audioProp = null;
			MSpatialProp spatialProp = null;
			MAdvancedProp advancedProp = null;

			//Special: 2D handling
			var spatialMode = MSpatialMode.spatial;

			//Special: Priority
			byte priority = 255;

			//Iterate complete sound hierarchy
			for (int i=_hierarchyLevel; i>=0; --i)
			{
				// The first output group found sets the Group. An outer group fills in the
				// MixerGroup only while it is still null.
				if (_soundHierarchy[i].OutputGroup != null)
				{
					if (source.Group == null)
					{
						source.Group = _soundHierarchy[i].OutputGroup;
						source.MixerGroup = source.Group.GetGroup();
					}
					else if (source.MixerGroup == null)
					{
						source.MixerGroup = _soundHierarchy[i].OutputGroup.GetGroup();
					}
				}

				//Fetch independent props
				audioProp = _soundHierarchy[i].AudioProp;
				if (audioProp != null && audioProp.ParentOverride)
				{
					if (source.Loop == false && audioProp.Looping == true)
					{
						source.Loop = audioProp.Looping;
					}

					// This assignment happens at every overriding level, so the outermost
					// AudioProp mixer group wins.
					if (audioProp.MixerGroup != null)
					{
						source.MixerGroup = audioProp.MixerGroup;
					}
				}

				spatialProp = _soundHierarchy[i].SpatialProp;

				if (spatialProp != null && spatialProp.ParentOverride)
				{
					if (!gotSpatial)
					{
						gotSpatial = true;
						spatialMode = spatialProp.spatialMode;
						source.Pan = spatialProp.Pan;
						source.PanDepth = spatialProp.PanDepth;
						source.Rolloff = spatialProp.RollOff;
						source.MinDistance = spatialProp.MinDistance;
						source.MaxDistance = spatialProp.MaxDistance;
					}

					//Handle 2D
					if (_2Dplayback)
					{
						spatialMode = MSpatialMode.channel;
						source.SpatialBlend = 0f;
					}
					else
					{
						//Account for face and flat - 2D modes
						if (_flatPlayback || spatialMode == MSpatialMode.face || spatialMode == MSpatialMode.flat)
						{
							source.SpatialBlend = 0f;
						}
						else if (source.SpatialBlend > 0f)
						{
							// Each overriding level multiplies the blend again; two levels with
							// 0.5 each leave a quarter of the starting value.
							source.SpatialBlend *= spatialProp.SpatialBlend;
						}

						if (source.Hrtf == false)
						{
							source.Hrtf = spatialProp.Hrtf;
						}

						//Fetch RollOff curve (limited)
						if (source.Rolloff == MAttenuation.Rolloff.Custom && source.RolloffCurve == null && spatialProp.CustomRollOff != null)
						{
							source.RolloffCurve = spatialProp.CustomRollOff;
						}
					}
				}

				//Check advanced props
				advancedProp = _soundHierarchy[i].AdvancedProp;

				if (advancedProp != null)
				{
					if (advancedProp.ParentOverride)
					{
						if (!gotAdvanced)
						{
							gotAdvanced = true;
							//Fetch non-applied parameters (limited)
							if (source.SpatialBlend > MManager.Config.Threshold2D)
							{
								source.Doppler = advancedProp.DopplerLevel;

								source.Spread = advancedProp.Spread;
							}

							source.ReverbZoneMix = advancedProp.ReverbZoneMix;

							//Some bools

							if (advancedProp.Lpf == true)
							{
								source.LpfFreq = advancedProp.LpfFrequency;
								source.LpfQ = advancedProp.LpfQ;
							}

							if (advancedProp.Hpf == true)
							{
								source.HpfFreq = advancedProp.HpfFrequency;
								source.HpfQ = advancedProp.HpfQ;
							}

							if (advancedProp.Occlusion == true)
							{
								source.Occlusion = advancedProp.Occlusion;
								source.OcclusionRadius = advancedProp.OcclusionRadius;
								source.AffectVolume = advancedProp.AffectVolume;
								source.DetectionSize = advancedProp.DetectionSize;
								source.UpdateRate = advancedProp.UpdateRate;
							}

							if (advancedProp.Reverse == true)
							{
								source.Reverse = advancedProp.Reverse;
							}
						}

						//Fetch "accumulated" parameters (accum/delicate parameters)
						if (priority > advancedProp.Priority)
						{
							priority = advancedProp.Priority;
						}

						if (source.BypassFx == false)
						{
							source.BypassFx = advancedProp.BypassFx;
						}

						if (source.BypassEarFx == false)
						{
							source.BypassEarFx = advancedProp.BypassListenerFx;
						}

						if (source.BypassEarPause == false)
						{
							source.BypassEarPause = advancedProp.IgnoreListenerPause;
						}

						if (source.BypassEarVolume == false)
						{
							source.BypassEarVolume = advancedProp.IgnoreListenerVolume;
						}

						// The first positive fade time wins, but the fade curve is overwritten at
						// every level that has a positive time, so the outermost curve wins.
						if (advancedProp.FadeInTime > 0f)
						{
							if (source.FadeInTime <= 0f)
							{
								source.FadeInTime = advancedProp.FadeInTime;
							}

							source.FadeInCurve = advancedProp.FadeInCurve;
						}

						if (advancedProp.FadeOutTime > 0f)
						{
							if (source.FadeOutTime <= 0f)
							{
								source.FadeOutTime = advancedProp.FadeOutTime;
							}

							source.FadeOutCurve = advancedProp.FadeOutCurve;
						}

						if (!gotOffset)
						{
							if (advancedProp.PlayOffsetTime > 0f || advancedProp.PlayOffsetRange > 0f)
							{
								gotOffset = true;

								source.PlayOffsetTime = advancedProp.PlayOffsetTime;
								source.PlayOffsetRange = advancedProp.PlayOffsetRange;
							}
						}
					}
				}
			}

			//Accumulate high-level parameters

			source.Priority = priority;

			//Clamp ranged parameters
			source.SpatialBlend = Mathf.Clamp01(source.SpatialBlend);
			source.Pan = Mathf.Clamp(source.Pan, -1f, 1f);
			source.PanDepth = Mathf.Clamp01(source.PanDepth);

			// A custom rolloff that found no curve anywhere on the path falls back to Linear.
			if (source.Rolloff == MAttenuation.Rolloff.Custom && source.RolloffCurve == null)
			{
				source.Rolloff = MAttenuation.Rolloff.Linear;
			}

			source.Doppler = Mathf.Clamp01(source.Doppler);
			source.Spread = Mathf.Clamp(source.Spread, 0f, 360f);
			source.ReverbZoneMix = Mathf.Clamp(source.ReverbZoneMix, 0f, 1.1f);
			source.LpfFreq = Mathf.Clamp(source.LpfFreq, 10f, 22000f);
			source.LpfQ = Mathf.Clamp(source.LpfQ, 0f, 10f);
			source.HpfFreq = Mathf.Clamp(source.HpfFreq, 10f, 22000f);
			source.HpfQ = Mathf.Clamp(source.HpfQ, 0f, 10f);
			// Fade times are limited to between 0 and 120 seconds.
			source.FadeInTime = Mathf.Clamp(source.FadeInTime, 0f, 120f);
			source.FadeOutTime = Mathf.Clamp(source.FadeOutTime, 0f, 120f);
			return source;
		}

		static List<MModulationItem> AccumRtpc()
		{
			List<MModulationItem> _accumulatedRtpc = new List<MModulationItem>();

			// Walks from the innermost node to the root. For a path [A, B], the order is B's
			// RtpcProp, then A's RtpcProp, then the Rtpc of A's item whose content is B.
			for (int i=_hierarchyLevel; i>=0; --i)
			{
				MPlayable srcPar = _soundHierarchy[i];

				//External
				if (srcPar.RtpcProp != null)
				{
					_accumulatedRtpc.AddRange(srcPar.RtpcProp.Items);
				}

				// The innermost node has no child on the path, so it has no item modulation to
				// add.
				if (i == _hierarchyLevel)
				{
					//Skip lowest node
					continue;
				}

				MPlayable srcChild = _soundHierarchy[i + 1];
				//Recommended order = set parameters -> trigger rtpc curves
				//Internal
				for (int j=0; j<srcPar.PItems.Count; ++j)
				{
					// Only the first item that points at the child counts.
					if (srcPar.PItems[j].Content != srcChild)
					{
						continue;
					}
					_accumulatedRtpc.AddRange(srcPar.PItems[j].Rtpc);
					break;
				}
			}

			// Returns null rather than an empty list when nothing was collected.
			if (_accumulatedRtpc.Count > 0)
			{
				return _accumulatedRtpc;
			}
			return null;
		}
	}
}
