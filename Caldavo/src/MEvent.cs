using UnityEngine;
using System;

namespace Caldavo
{
    /// <summary>
    /// MEvents contain multiple MObjects. They can run once or loop, if set on the MObject in the MEvent
    /// </summary>
    [Serializable]
    public class MEvent : MObject
    {

    }

}
