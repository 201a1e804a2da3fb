// Part of the stand-in for the Unity engine: the message methods (Awake, Update, ...) of script types, found by name (internal).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The message methods of a script type, found by name as Unity does (private ones and those of base types too).
    internal sealed class Messages
    {
        private static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        /// <summary>
        /// Only these eleven messages are looked up and cached here. Unity also sends others, such
        /// as OnValidate, OnBecameVisible and OnApplicationPause, and no field here records them.
        /// </summary>
        internal MethodInfo awake, onEnable, start, update, lateUpdate, fixedUpdate, onGUI, onDisable, onDestroy, onApplicationQuit, onTransformChildrenChanged;

        internal bool HasUpdates
        {
            get { return update != null || lateUpdate != null || fixedUpdate != null || onGUI != null; }
        }

        internal static Messages For(Type type)
        {
            lock (cache)
            {
                Messages messages;
                if (!cache.TryGetValue(type, out messages))
                {
                    messages = new Messages
                    {
                        awake = Find(type, "Awake"),
                        onEnable = Find(type, "OnEnable"),
                        start = Find(type, "Start"),
                        update = Find(type, "Update"),
                        lateUpdate = Find(type, "LateUpdate"),
                        fixedUpdate = Find(type, "FixedUpdate"),
                        onGUI = Find(type, "OnGUI"),
                        onDisable = Find(type, "OnDisable"),
                        onDestroy = Find(type, "OnDestroy"),
                        onApplicationQuit = Find(type, "OnApplicationQuit"),
                        onTransformChildrenChanged = Find(type, "OnTransformChildrenChanged"),
                    };
                    cache[type] = messages;
                }
                return messages;
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        // a method called by name (SendMessage, Invoke, StartCoroutine(string)): no parameter, or one that takes the argument
        internal static MethodInfo FindByName(Type type, string name, object argument, bool withArgument)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0 || (withArgument && parameters.Length == 1
                        && (argument == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(argument))))
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }
}
