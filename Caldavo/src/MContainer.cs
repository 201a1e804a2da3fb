using UnityEngine;

namespace Caldavo
{
    /// <summary>
    /// Container base class for other container types.
    /// </summary>
    [System.Serializable]
    public class MContainer : MPlayable
    {


    }
}
