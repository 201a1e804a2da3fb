/*
 * Null-tolerant accessor that returns the MChild held by an MVoice, or null when the voice is
 * null.
 */
using UnityEngine;

using ICSharpCode.SharpZipLib.Checksum;


using System.Security.Cryptography;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;

namespace Caldavo.Extended {
	public static class MVoiceExtension {
		
		public static MChild GetChild(this MVoice target) {
			if (target == null) {return null;}
			return target.Child;
		}

	}
}
