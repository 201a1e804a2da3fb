// Part of the stand-in for the Unity engine: MonoBehaviour, the base of scripts (coroutines, Invoke).
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private sealed class PendingInvoke
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal double time;
        }

        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Messages.FindByName(GetType(), methodName, value, value != null);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = Runtime.Call(this, method, method.GetParameters().Length == 1 ? new[] { value } : new object[0]) as IEnumerator;
            return routine == null ? null : StartCoroutine(routine, methodName);
        }

        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && (object)routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine coroutine in m_Coroutines.ToArray())
            {
                if (coroutine.methodName == methodName)
                {
                    coroutine.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in m_Coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }

        // ---- Invoke: the method is called by name after `time` seconds of game time ----

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new PendingInvoke { owner = this, methodName = methodName, time = Time.s_Time + time });
        }

        /// <summary>
        /// Drops every pending Invoke of this behaviour. Unlike Unity, the stub has no
        /// CancelInvoke(string) overload that cancels a single method, and it has no
        /// InvokeRepeating or IsInvoking.
        /// </summary>
        public void CancelInvoke()
        {
            invokes.RemoveAll(i => (object)i.owner == this);
        }

        internal static void RunInvokes()
        {
            foreach (PendingInvoke pending in invokes.ToArray())
            {
                if (pending.time > Time.s_Time || !invokes.Contains(pending))
                {
                    continue;
                }
                invokes.Remove(pending);
                MonoBehaviour owner = pending.owner;
                if (owner.isDestroyed)
                {
                    continue;
                }
                MethodInfo method = Messages.FindByName(owner.GetType(), pending.methodName, null, false);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + pending.methodName + " couldn't be called.");
                    continue;
                }
                Runtime.Call(owner, method);
            }
        }

        internal static void ClearInvokes()
        {
            invokes.Clear();
        }
    }
}
