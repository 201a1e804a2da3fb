// Part of the stand-in for the Unity engine: ScriptableObject, a data object made with CreateInstance (Awake and OnEnable at once).
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject type or it is abstract.");
                return null;
            }
            ScriptableObject instance;
            try
            {
                instance = (ScriptableObject)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            SerializationRules.FillDefaults(instance);
            Wake(instance);
            return instance;
        }

        // registered as live, then Awake and OnEnable
        internal static void Wake(ScriptableObject instance)
        {
            Runtime.scriptableObjects.Add(instance);
            Messages messages = Messages.For(instance.GetType());
            instance.awoken = true;
            if (messages.awake != null)
            {
                Runtime.Call(instance, messages.awake);
            }
            if (!instance.isDestroyed && !instance.destroying)
            {
                instance.enableNotified = true;
                if (messages.onEnable != null)
                {
                    Runtime.Call(instance, messages.onEnable);
                }
            }
        }
    }
}
