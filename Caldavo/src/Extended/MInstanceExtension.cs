/*
 * Null-checked wrappers let callers drive an MInstance's update steps and set its pitch, distance
 * and positioning override. Three routines carry their own logic. MergeInstance moves lead-in
 * actions, follow actions and voices from one instance into another, then stops the source.
 * GetLongestVoice picks the voice that outlasts the rest, preferring looping ones. Trigger
 * attaches a batch of voices and marks the instance triggered.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using ICSharpCode.SharpZipLib.GZip;

using System.Security.Cryptography;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;

namespace Caldavo.Extended {
	// This class is the getter, setter API for MInstance.
	// Use these getters and setters to only access high-level
	// functions of MInstance, so that MInstance can continue
	// to be updated independently per Caldavo updates.
	public static class MInstanceExtension {
		////////////////////////////////////////////////////////////////
		// Custom Action Stuff
		////////////////////////////////////////////////////////////////

		public static void SetPositioningOverride(this MInstance target, MInstance.PositionAction action){
			if (target == null) {return;}
			target.PositioningOverride = action;
		}

		public static void ExposedInstanceUpdate(this MInstance target, float deltaTime){
			if (target == null) {return;}
			target.Update();
		}

		public static void UpdatePlayback(this MInstance target){ 
			if (target == null) {return;}
			target.UpdatePlayback();
		}

		public static void UpdatePosition(this MInstance target, bool force = false){
			if (target == null) {return;}
			target.UpdatePosition(force);
		}

		public static void UpdateRtpcs(this MInstance target, bool trigger = false){
			if (target == null) {return;}
			target.UpdateRtpcs(trigger);
		}

		public static void UpdateVoices(this MInstance target){ 
			if (target == null) {return;}
			target.UpdateVoices();
		}

		//this function will combine all children and functions of an instance
		//follow actions, lead-in actions, etc.
		public static void MergeInstance(this MInstance target, MInstance input, bool isLeadinInstance = false){
			if (target == null || input == null) {return;}
			if (MConfig.VerboseLogging) {Debug.Log("Caldavo: merging MInstance!");}
			//Merge Audio Voices and Lead-In Actions and Follow Actions
			List<MPlayableItem> lbl = input.LeadInActions;
			if (lbl != null){ 
				for(int l = lbl.Count-1;l>=0;l--){
					target.AddLeadinAction(lbl[l]);
				}
				// Follow actions are copied within the same null check as lead-in actions. Both
				// lists are walked from last to first, so they are added to target in reverse
				// order.
				lbl = input.FollowActions;
				for(int l = lbl.Count-1;l>=0;l--){
					target.AddFollowAction(lbl[l]);
				}
			}

			// Counting down means removing a voice from input does not shift the indices still to
			// visit.
			for(int v = input.VoiceCount-1;v>=0;v--){

				MVoice _v = input.Context.Voices[v];
				List<MModulationItem> item = null;
				// The voice's modulation list is looked up before the voice leaves input and goes
				// with it to target; item stays null when input has none for that voice.
				input.Context.Rtpcs.TryGetValue(_v,out item);
				input.RemoveVoice(_v);
				target.AddVoice(_v,item);
				// Each moved voice takes the isLeadinInstance flag, which is false by default.
				_v.IsLeadinVoice = isLeadinInstance;

			}

			// Once its voices have been handed over, input is asked to stop with a zero fade.
			input.RequestStop(0f);
		}

		public static void SetDistance(this MInstance target, double distance){
			if (target == null) {return;}
			target.Distance = distance;
		}

		public static void SetPitch(this MInstance target, float pitch){
			if (target == null) {return;}
			target.Pitch = pitch;
		}
		public static void SetPitch(this MHandle target, float pitch){
			if (target == null) {return;}
			target._instance.Pitch = pitch;
		}

		internal static MVoice GetLongestVoice(this MInstance target){
			if (target == null) {return null;}
			int index = -1;
			float time = -1f;
			// Walks from last to first. The first voice seen seeds the pick. A looping voice
			// replaces a non-looping pick; otherwise a larger TimeRemaining wins. The scan ends as
			// soon as the pick loops. Example: for voices [A 3s, B looping, C 5s], C is seeded
			// first, then B replaces it as a loop, and B is returned.
			for(int v = target.Context.Voices.Count-1;v>=0;v--){
				if (index == -1) {
					index = v;
					time = target.Context.Voices[v].TimeRemaining;
				}
				else {
					if (target.Context.Voices[v].Loop && !target.Context.Voices[index].Loop){
						index = v;
						time = target.Context.Voices[v].TimeRemaining;
					}
					else if (target.Context.Voices[v].TimeRemaining > target.Context.Voices[index].TimeRemaining){
						index = v;
						time = target.Context.Voices[v].TimeRemaining;
					}
				}
				if (target.Context.Voices[index].Loop) {break;}
			}

			// An empty voice list leaves index at -1, so the result is null.
			if (index < 0) {return null;}
			return target.Context.Voices[index];
		}

		public static void Trigger(this MInstance inst, List<MVoice> voices){
			if (inst == null) {return;}
			// Each voice is added with no modulation list before the instance is marked Triggered.
			for(int v = 0;v<voices.Count;v++){
				inst.AddVoice(voices[v],null);
			}
			inst.SetState(MPoolableState.Triggered);
		}

	}
}
