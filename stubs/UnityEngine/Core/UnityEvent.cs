// Part of the stand-in for the Unity engine: UnityEvent and UnityAction (UnityEngine.Events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A listener the editor saved with the event (a method of an object, by name): Instantiate copies it and
    // points it at the copy of its target, as Unity does.
    [Serializable]
    internal class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        // the argument the editor set for the call (a float, int, string, bool or Object), or none
        public bool m_HasArgument;
        public object m_Argument;
    }

    // Persistent listeners (set in the editor; UnityEditor.Events.UnityEventTools) run before runtime ones.
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Instantiate does not copy runtime listeners, as in Unity
        [NonSerialized] private List<Delegate> m_Listeners = new List<Delegate>();

        private List<Delegate> Listeners
        {
            get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); }
        }

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                Listeners.Add(call);
            }
        }

        protected void RemoveDelegate(Delegate call)
        {
            Listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        internal void AddPersistentCall(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
        }

        internal void AddPersistentCall(Object target, string methodName, object argument)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasArgument = true, m_Argument = argument });
        }

        // a persistent call takes the event's arguments if its method has parameters, else none
        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null)
                {
                    continue;
                }
                object[] callArgs = call.m_HasArgument ? new[] { call.m_Argument } : args;
                System.Reflection.MethodInfo method = FindMethod(call.m_Target.GetType(), call.m_MethodName, callArgs);
                method.Invoke(call.m_Target, method.GetParameters().Length == 0 ? null : callArgs);
            }
        }

        // the method of that name taking the call's arguments (or none), as the editor picked it
        private static System.Reflection.MethodInfo FindMethod(Type type, string name, object[] args)
        {
            System.Reflection.MethodInfo noParameters = null;
            for (; type != null; type = type.BaseType)
            {
                foreach (System.Reflection.MethodInfo method in type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (method.Name != name)
                    {
                        continue;
                    }
                    System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0)
                    {
                        noParameters = noParameters ?? method;
                        continue;
                    }
                    if (parameters.Length == args.Length && Matches(parameters, args))
                    {
                        return method;
                    }
                }
            }
            return noParameters;
        }

        private static bool Matches(System.Reflection.ParameterInfo[] parameters, object[] args)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                if (args[i] == null ? parameters[i].ParameterType.IsValueType : !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        // listeners added or removed while the event runs take effect at the next Invoke
        protected Delegate[] Snapshot()
        {
            return Listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }
}
