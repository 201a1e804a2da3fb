// Part of the stand-in for the Unity engine: Resources (no asset files: loads answer nothing).
using System;

namespace UnityEngine
{
    // FindObjectsOfTypeAll answers the live objects, inactive ones and prefabs too.
    public sealed class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Runtime.FindObjects(type, true, false).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o);
        }
    }
}
