/*
 * Null-tolerant extension methods on MHandle that reach through to its wrapped MInstance and
 * return null or a sentinel when the handle or its instance is absent.
 */
using UnityEngine;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.GZip;

using System.Security.Cryptography;
using System.Security;

namespace Caldavo.Extended {
	public static class HandleExtension {
		
		/// <summary>
		/// Reads the wrapped instance without checking HasInstance, so it returns whatever the
		/// handle holds.
		/// </summary>
		public static MInstance GetInstance(this MHandle target)	{
			if (target == null) {return null;}
			return target._instance;
		}

		public static MVoice GetLongestVoice(this MHandle target) {
			if (target == null || !target.HasInstance) {return null;}
			return target._instance.GetLongestVoice();
		}

		public static void SetPriority(this MHandle handle, byte priority){
			if (handle == null || !handle.HasInstance) {return;}
			handle._instance.SetPriority(priority);
		}

		public static byte GetPriority(this MHandle handle){
			// byte.MaxValue stands in as the priority when there is no handle or instance.
			if (handle == null || !handle.HasInstance) {
				return byte.MaxValue;
			}
			return handle._instance.GetPriority();
		}

	}
}
