/*
 * When this object's collider enters a trigger carrying an MReverbTrigger, the listener's head
 * reverb switches to that trigger's preset; other triggers are ignored.
 */
using UnityEngine;

namespace Caldavo
{
    public class MReverbOnCollision : MonoBehaviour {

        
        private void OnTriggerEnter(Collider col) {
            MReverbTrigger rt = col.gameObject.GetComponent<MReverbTrigger>();

            if (rt == null)
                return;

            if (MConfig.VerboseLogging) Debug.Log("Verb Trigger Enter " + rt);

            MManager.Listener.Reverb.SetReverb(rt.Preset);
        }
    }
}
