// Part of the stand-in for the Unity engine: Coroutine and the scheduling of coroutines over the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Operation,
            OtherCoroutine
        }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal MonoBehaviour owner;
        internal string methodName;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> waiters = new List<Coroutine>();
        private Wait wait;
        private int waitFrame;
        private double resumeTime;
        private AsyncOperation operation;
        private bool done;

        private Coroutine()
        {
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine coroutine = new Coroutine { owner = owner, methodName = methodName };
            coroutine.stack.Push(routine);
            owner.m_Coroutines.Add(coroutine);
            running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal void Stop()
        {
            Finish();
        }

        private void Finish()
        {
            if (done)
            {
                return;
            }
            done = true;
            stack.Clear();
            owner.m_Coroutines.Remove(this);
            foreach (Coroutine waiter in waiters.ToArray())
            {
                if (!waiter.done)
                {
                    waiter.Step();
                }
            }
            waiters.Clear();
        }

        // runs the routine to its next yield and reads what it waits for
        private void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Finish();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    // nested routines (and CustomYieldInstruction) run inside this one
                    stack.Push(nested);
                    continue;
                }
                Coroutine other = current as Coroutine;
                if (other != null)
                {
                    if (other.done)
                    {
                        continue;
                    }
                    wait = Wait.OtherCoroutine;
                    other.waiters.Add(this);
                    return;
                }
                waitFrame = Time.frameCount;
                WaitForSeconds seconds = current as WaitForSeconds;
                operation = current as AsyncOperation;
                if (seconds != null)
                {
                    wait = Wait.Seconds;
                    resumeTime = Time.s_Time + seconds.m_Seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    wait = Wait.EndOfFrame;
                }
                else if (current is WaitForFixedUpdate)
                {
                    wait = Wait.FixedUpdate;
                }
                else
                {
                    wait = operation != null ? Wait.Operation : Wait.NextFrame;
                }
                return;
            }
        }

        private bool IsReady(Wait phase)
        {
            if (done || wait != phase)
            {
                return false;
            }
            switch (phase)
            {
                case Wait.NextFrame:
                    return Time.frameCount > waitFrame;
                case Wait.Seconds:
                    return Time.frameCount > waitFrame && Time.s_Time >= resumeTime;
                case Wait.Operation:
                    return Time.frameCount > waitFrame && operation.isDone;
                default:
                    return true;
            }
        }

        private static void Resume(Wait phase)
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.IsReady(phase))
                {
                    coroutine.Step();
                }
            }
        }

        // after Update: yield null, WaitForSeconds, AsyncOperation
        internal static void RunAfterUpdate()
        {
            Compact();
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.IsReady(Wait.NextFrame) || coroutine.IsReady(Wait.Seconds) || coroutine.IsReady(Wait.Operation))
                {
                    coroutine.Step();
                }
            }
        }

        internal static void RunAfterFixedUpdate()
        {
            Resume(Wait.FixedUpdate);
        }

        internal static void RunEndOfFrame()
        {
            Resume(Wait.EndOfFrame);
        }

        internal static void Compact()
        {
            running.RemoveAll(c => c.done);
        }

        internal static void Clear()
        {
            running.Clear();
        }
    }
}
