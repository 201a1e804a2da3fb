// Part of the stand-in for the Unity engine: Resources (no asset files: loads answer nothing).
using System;

namespace UnityEngine
{
    // FindObjectsOfTypeAll answers the live objects, inactive ones and prefabs too.
    public sealed class Resources
    {
        public static Object Load(string path)
        {
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            return new Object[0];
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Runtime.FindObjects(type, true, false).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return AsyncOperation.Done();
        }
    }
}
