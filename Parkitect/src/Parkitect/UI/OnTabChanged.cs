/*
 * Parameterless UnityEvent, marked Serializable so it can be set up in the inspector.
 */
using System;
using UnityEngine.Events;

namespace Parkitect.UI
{
    [Serializable]
    public class OnTabChanged : UnityEvent
    {

    }
}
