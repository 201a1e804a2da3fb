/*
 * Holds the reverb preset that MReverbOnCollision applies on trigger entry.
 */
using System;
using UnityEngine;

namespace Caldavo
{
    [Serializable]
    public class MReverbTrigger : MonoBehaviour {

        public MReverbPreset Preset;

    }
}
