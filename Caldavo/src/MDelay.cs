using UnityEngine;

namespace Caldavo {
	/// <summary>Runs the coroutines of delayed playback; lives under the MManager object</summary>
	public class MDelay : MonoBehaviour {
		static MDelay _instance;

		public static MDelay Instance {
			get {
				if (_instance == null) {
					GameObject go = new GameObject("MDelay");
					// Parented under the MManager object when one exists so it shares that
					// lifetime; otherwise kept alive across scene loads.
					if (MManager.Transform != null) go.transform.parent = MManager.Transform;
					else DontDestroyOnLoad(go);
					_instance = go.AddComponent<MDelay>();
				}
				return _instance;
			}
		}
	}
}
