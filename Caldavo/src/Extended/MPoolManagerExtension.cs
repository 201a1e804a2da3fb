/*
 * Null-tolerant accessors on MPoolManager. They stop all sounds, fetch a pooled instance, voice or
 * child, and read how many children, voices and instances sit in the manager's available, active
 * and inactive lists.
 */
using System.Collections.Generic;
using UnityEngine;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.GZip;

using System.Security.Cryptography;
using System.Security;

namespace Caldavo.Extended {
	public static class MPoolManagerExtension {
		/// <summary>
		/// fadeTime and the optional excluded list are passed unchanged to StopAllSounds.
		/// </summary>
		public static void StopAll(this MPoolManager target, float fadeTime = 0f, List<MPoolable> excluded = null){
			if (target == null) {return;}
			target.StopAllSounds(fadeTime,excluded);

		}
		public static MInstance GetInstance(this MPoolManager target){
			if (target == null) {return null;}
			return target.GetInstance();
		}
		public static MVoice GetVoice(this MPoolManager target) {
			if (target == null) {return null;}
			return target.GetVoice();
		}
		public static MChild GetChild(this MPoolManager target) {
			if (target == null) {return null;}
			return target.GetChild(0, false);
		}

		/// <summary>
		/// Each count returns -1 for a null manager, so -1 means there is no manager while 0 means
		/// an empty list.
		/// </summary>
		public static int GetAvailableChildCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._cAvailable.Count;
		}
		public static int GetActiveChildCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._cActive.Count;
		}

		public static int GetAvailableVoiceCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._vAvailable.Count;
		}
		public static int GetActiveVoiceCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._vActive.Count;
		}

		/// <summary>
		/// Virtual counts read the inactive lists: _vInactive here and _iInactive for instances.
		/// </summary>
		public static int GetVirtualVoiceCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._vInactive.Count;
		}

		public static int GetAvailableInstCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._iAvailable.Count;
		}
		public static int GetActiveInstCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._iActive.Count;
		}
		public static int GetVirtualInstCount(this MPoolManager m){
			if (m == null) {return -1;}
			return m._iInactive.Count;
		}

	}
}
