using System.Collections.Generic;
using UnityEngine;

namespace Caldavo {
	/// <summary>Cached yield instructions, so delayed playback does not allocate a WaitForSeconds each time</summary>
	public static class MYielders {
		/// <summary>
		/// Keyed by the exact float, so 0.5f and 0.50001f are cached separately; entries are never
		/// removed.
		/// </summary>
		static readonly Dictionary<float, WaitForSeconds> _waits = new Dictionary<float, WaitForSeconds>();

		public static WaitForSeconds Get(float seconds) {
			WaitForSeconds wait;
			if (!_waits.TryGetValue(seconds, out wait)) {
				wait = new WaitForSeconds(seconds);
				_waits.Add(seconds, wait);
			}
			return wait;
		}
	}
}
