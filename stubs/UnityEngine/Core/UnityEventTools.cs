// Part of the stand-in for the Unity engine: the editor's UnityEventTools, with which the host wires the
// persistent listeners of the prefabs and scenes it puts together, as the Unity editor's inspector does.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            // A target not derived from UnityEngine.Object throws InvalidCastException here, where
            // Unity throws ArgumentException.
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name);
        }

        // a call with an argument set in the inspector
        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
        {
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name, argument);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name, argument);
        }

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
        {
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name, argument);
        }
    }
}
