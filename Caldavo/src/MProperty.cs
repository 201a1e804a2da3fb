using UnityEngine;
using System;

namespace Caldavo
{
    /// <summary> Base class for sound properties </summary>
    [Serializable]
    public class MProperty
    {
        ///<summary>Whether to use parent MPlayable</summary>
        public bool ParentOverride = true;
    }
}
