using System;
using UnityEngine;

namespace Caldavo
{
    /// <summary> Playable class, primary way of triggering playback </summary>
    [Serializable]
    public class MSound : MPlayable
    {
        /// <summary>
        /// Adds nothing of its own; MObject.ReturnsInstance treats this type as always returning an
        /// instance.
        /// </summary>
        public MSound() : base()
        {
        }
    }
}
