/*
 * Starts an MPlayable from a chosen offset, either as 2D or attached to a transform. PlaySynced
 * works out the offset from a shared synchronisation clock. Each path fills in default
 * MInstanceParameters when none are given. It returns an MHandle, or null if the target is missing
 * or the offset is not inside its length.
 */
using UnityEngine;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.GZip;

using System.Security.Cryptography;
using System.Security;
using UnityEngine.Audio;

namespace Caldavo.Extended {
	public static class MPlayableExtension {
		public static MHandle Play2DFrom(this MPlayable target, float seekPosition = 0f, MInstanceParameters parameters = null){
			if (target == null) {return null;}
			if (parameters == null) {parameters = new MInstanceParameters(-1f, -1d);}
			// An offset at or beyond the playable's length returns null without triggering
			// anything.
			if (target.Length > seekPosition){
				MHandle _h = new MHandle(target.Trigger2D(parameters));
				// Here the seek comes before Play, whereas PlayFrom plays first and then seeks.
				_h.SeekTo(seekPosition);
				// global:: selects the HandleExtension class in the global namespace, not the one
				// in Caldavo.Extended.
				global::HandleExtension.Play(_h, -1f, 0d);
				return _h;
			} else {
				return null;
			}
		}
		
		public static MHandle PlayFrom(this MPlayable target, Transform parent, float seekPosition = 0f, MInstanceParameters parameters = null){
			if (target == null) {return null;}
			if (parameters == null) {parameters = new MInstanceParameters(-1f, -1d);}
			if (target.Length > seekPosition){
				MHandle _h = new MHandle(target.Trigger(parent,parameters));
				global::HandleExtension.Play(_h, -1f, 0d);
				_h.SeekTo(seekPosition);
				return _h;
			} else {
				return null;
			}
		}
		
		public static MHandle PlaySynced(this MPlayable target, Transform parent, MInstanceParameters parameters) {
			if (target == null) {return null;}
			if (parameters == null) {parameters = new MInstanceParameters(-1f, -1d);}
			// With no synchronisation source, this falls back to the global MObjectExtension.Play
			// with no offset.
			if (MAudioOnStart.SyncronizationTime == null) {
				return global::MObjectExtension.Play(target, parent, parameters);
			}
			// The clock is wrapped to the playable's length; for example, a clock of 25 with a
			// length of 10 seeks to 5.
			float time = MAudioOnStart.SyncronizationTime() % target.Length;
			if (MConfig.DebugMode) {Debug.Log(target.name + " playing from seektime: "+time);}
			return target.PlayFrom(parent, time, parameters);
		}

	}
}
