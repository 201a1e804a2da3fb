/*
 * Sound bank asset type adding Weather and Crowd MObject slots, creatable from the asset menu.
 */
using UnityEngine;

using Caldavo;

namespace Caldavo {
    [CreateAssetMenu(fileName = "SoundBank", menuName = "Caldavo/SoundBank", order = 10)]
    public class SoundBank : MBank {
        public global::MObject Weather;
        public global::MObject Crowd;
    }
}
