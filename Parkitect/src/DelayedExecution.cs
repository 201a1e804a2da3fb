using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls a method of a game object later: after the given delay in seconds (real time, so it also happens while the
/// game is paused), or with no delay at the end of the current frame, once the other objects have done their work.
/// A call asked for again while it is still waiting happens once, after the last delay asked for.
/// Calls of game objects that were destroyed in the meantime are dropped.
/// </summary>
public static class DelayedExecution
{
    public delegate void DelayedMethod();

    private class DelayedCall
    {
        public GameObject gameObject;
        public DelayedMethod method;
        public float dueTime;
    }

    /// <summary>
    /// A pending call is identified by its game object reference and its delegate. Asking twice for
    /// the same method of the same object therefore finds one entry.
    /// </summary>
    private struct CallKey : System.IEquatable<CallKey>
    {
        private readonly object gameObject;
        private readonly DelayedMethod method;

        public CallKey(GameObject gameObject, DelayedMethod method)
        {
            this.gameObject = gameObject;
            this.method = method;
        }

        public bool Equals(CallKey other)
        {
            return ReferenceEquals(gameObject, other.gameObject) && method == other.method;
        }

        public override bool Equals(object obj)
        {
            return obj is CallKey && Equals((CallKey)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the reference rather than using Unity's overloaded equality, so a destroyed
            // object's entry is still found and removed.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(gameObject) * 31 + method.Method.GetHashCode();
        }
    }

    private class Runner : MonoBehaviour
    {
        private readonly List<DelayedCall> dueCalls = new List<DelayedCall>();

        private void LateUpdate()
        {
            float now = Time.unscaledTime;
            int kept = 0;
            for (int i = 0; i < pendingCalls.Count; i++)
            {
                DelayedCall call = pendingCalls[i];
                // A destroyed object's call is dropped without being run.
                if (call.gameObject == null || call.dueTime <= now)
                {
                    pendingCallsByKey.Remove(new CallKey(call.gameObject, call.method));
                    if (call.gameObject != null)
                    {
                        // Due calls are set aside and run after the list is compacted, so add()
                        // from inside a call never changes pendingCalls while it is walked.
                        dueCalls.Add(call);
                    }
                }
                else
                {
                    // Compacting in place keeps the order the calls were asked for.
                    pendingCalls[kept++] = call;
                }
            }
            pendingCalls.RemoveRange(kept, pendingCalls.Count - kept);

            // calls asked for while these run wait for the next frame
            for (int i = 0; i < dueCalls.Count; i++)
            {
                // An earlier call of this frame may have destroyed this object.
                if (dueCalls[i].gameObject == null)
                {
                    continue;
                }
                try
                {
                    dueCalls[i].method();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, dueCalls[i].gameObject);
                }
            }
            dueCalls.Clear();
        }
    }

    // in the order they were asked for
    private static readonly List<DelayedCall> pendingCalls = new List<DelayedCall>();

    private static readonly Dictionary<CallKey, DelayedCall> pendingCallsByKey = new Dictionary<CallKey, DelayedCall>();

    private static Runner runner;

    public static void add(GameObject gameObject, DelayedMethod method, float delay = 0f)
    {
        if (gameObject == null || method == null)
        {
            return;
        }
        if (runner == null)
        {
            GameObject runnerGO = new GameObject("DelayedExecution");
            Object.DontDestroyOnLoad(runnerGO);
            runner = runnerGO.AddComponent<Runner>();
        }

        // Negative delays count as zero. A zero delay still waits for the next LateUpdate of the
        // runner.
        float dueTime = Time.unscaledTime + Mathf.Max(0f, delay);
        CallKey key = new CallKey(gameObject, method);
        DelayedCall pendingCall;
        if (pendingCallsByKey.TryGetValue(key, out pendingCall))
        {
            // Asking again only moves the due time, earlier or later, and keeps the call's place
            // in the order.
            pendingCall.dueTime = dueTime;
            return;
        }
        pendingCall = new DelayedCall { gameObject = gameObject, method = method, dueTime = dueTime };
        pendingCalls.Add(pendingCall);
        pendingCallsByKey.Add(key, pendingCall);
    }
}
