using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs work in the background, next to the main thread. Handlers are registered by name (addRunner for plain methods,
/// addRunnerTask for async ones); enqueue asks for a handler to be run with arguments. The queued calls run in the order
/// they were asked for, at most maxConcurrentCount at a time (1: one after the other, so the handlers may share data
/// without locks). While runnerEndCondition answers true the queued calls are dropped instead of run.
/// Safe to enqueue from any thread, the handlers included.
/// </summary>
public class ConcurrentTaskRunner
{
    private struct QueuedCall
    {
        public string runnerName;
        public object[] arguments;
    }

    /// <summary>
    /// One worker per processor by default; values below 1 act as 1.
    /// </summary>
    public int maxConcurrentCount = Environment.ProcessorCount;

    public Func<bool> runnerEndCondition;

    private readonly Dictionary<string, Func<object[], Task>> runners = new Dictionary<string, Func<object[], Task>>();

    private readonly Queue<QueuedCall> queue = new Queue<QueuedCall>();

    private int runningWorkers;

    public void addRunner<T>(string name, Action<T> runner)
    {
        addRunnerTask(name, delegate(object[] arguments)
        {
            // Arguments are cast back to the registered types. A mismatch throws
            // InvalidCastException, which the worker logs.
            runner((T)arguments[0]);
            return Task.CompletedTask;
        });
    }

    public void addRunner<T1, T2, T3>(string name, Action<T1, T2, T3> runner)
    {
        addRunnerTask(name, delegate(object[] arguments)
        {
            runner((T1)arguments[0], (T2)arguments[1], (T3)arguments[2]);
            return Task.CompletedTask;
        });
    }

    public void addRunnerTask<T>(string name, Func<T, Task> runner)
    {
        addRunnerTask(name, delegate(object[] arguments) { return runner((T)arguments[0]); });
    }

    public void enqueue<T>(string name, T argument)
    {
        enqueue(name, new object[] { argument });
    }

    public void enqueue<T1, T2, T3>(string name, T1 argument1, T2 argument2, T3 argument3)
    {
        enqueue(name, new object[] { argument1, argument2, argument3 });
    }

    private void addRunnerTask(string name, Func<object[], Task> runner)
    {
        lock (runners)
        {
            // A repeated name replaces the handler. Queued calls look it up only when they run, so
            // they get the new one.
            runners[name] = runner;
        }
    }

    private void enqueue(string name, object[] arguments)
    {
        lock (queue)
        {
            queue.Enqueue(new QueuedCall { runnerName = name, arguments = arguments });
            // The check and count happen under the queue lock. A worker holds the same lock when
            // it sees the queue empty and quits, so a new call is never left without a worker.
            if (runningWorkers >= Mathf.Max(1, maxConcurrentCount))
            {
                return;
            }
            runningWorkers++;
        }
        Task.Run(() => runWorker());
    }

    // takes queued calls until the queue is empty
    private async Task runWorker()
    {
        while (true)
        {
            QueuedCall call;
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    runningWorkers--;
                    return;
                }
                call = queue.Dequeue();
            }

            try
            {
                // Calls dropped here are gone; they don't wait for the condition to change.
                if (runnerEndCondition != null && runnerEndCondition())
                {
                    continue;
                }

                Func<object[], Task> runner;
                lock (runners)
                {
                    runners.TryGetValue(call.runnerName, out runner);
                }
                if (runner == null)
                {
                    Debug.LogError("ConcurrentTaskRunner: no runner named " + call.runnerName);
                    continue;
                }
                // Awaiting keeps the worker's slot until an async handler finishes, so with one
                // worker, calls never overlap.
                await runner(call.arguments);
            }
            catch (Exception e)
            {
                // A failing call is logged, and the worker goes on with the next one.
                Debug.LogException(e);
            }
        }
    }
}
