/*
 * Collects work that run later carries out: plain delegates, pooled one-shot actions, and actions
 * that report a result. run drains delegates first, then one-shot actions, returning each to a
 * pool for its type after it fires, then triggers every result action and drops those that report
 * a result. Callers get instances through add<T> or getActionInstance and fill their fields before
 * the next run; a one-shot action is reused from the pool, so it should not be kept after it
 * fires.
 */
using System;
using System.Collections.Generic;

public class ExecuteOnMainThread
{
    public delegate void ExecuteOnMainThreadMethod();
    public static bool isCurrentlyRunningOnMainThread = false;

    public static Queue<ExecuteOnMainThreadMethod> mainThreadQueue = new Queue<ExecuteOnMainThreadMethod>(1000);
    public static Queue<IQueuedAction> actionQueue = new Queue<IQueuedAction>(1000);
    public static List<QueuedActionWithResult> actionWithResultList = new List<QueuedActionWithResult>(1000);

    /// <summary>
    /// Free instances per exact runtime type, filled only by returnActionInstance.
    /// </summary>
    static Dictionary<Type, Stack<IQueuedAction>> actionPool = new Dictionary<Type, Stack<IQueuedAction>>();

    public static void add(ExecuteOnMainThreadMethod method)
    {
        mainThreadQueue.Enqueue(method);
    }

    public static void add(IQueuedAction queuedAction)
    {
        // Result actions go to a list and are triggered again on each run; all others fire once.
        QueuedActionWithResult a = queuedAction as QueuedActionWithResult;
        if (a != null)
        {
            a.hasResult = false;
            actionWithResultList.Add(a);
        }
        else
        {
            actionQueue.Enqueue(queuedAction);
        }
    }

    public static T add<T>() where T : IQueuedAction
    {
        // The caller sets fields after this returns, which works because nothing fires until run.
        T action = getActionInstance<T>();
        add(action);
        return action;
    }

    public static T getActionInstance<T>() where T : IQueuedAction
    {
        Stack<IQueuedAction> pool = null;

        if (actionPool.TryGetValue(typeof(T), out pool) && pool.Count > 0)
        {
            return (T)pool.Pop();
        }

        // A new instance is made when T has no pool yet or its pool is empty.
        return Activator.CreateInstance<T>();
    }

    public static void returnActionInstance(IQueuedAction queuedAction)
    {
        if (queuedAction == null)
         return;

        Stack<IQueuedAction> pool = null;

        Type type = queuedAction.GetType();

        if (!actionPool.TryGetValue(type, out pool))
        {
            // A type's pool is created on its first return; stacks grow without a limit.
            pool = new Stack<IQueuedAction>(40);
            actionPool.Add(type, pool);
        }

        pool.Push(queuedAction);
    }

    public static void run()
    {
        // Each loop checks Count on every pass, so work a handler adds to the same queue while it
        // drains runs in this same call.
        while (mainThreadQueue.Count > 0)
        {
            var method = mainThreadQueue.Dequeue();
            if (method != null)
            {
                method();
            }
        }

        while (actionQueue.Count > 0)
        {
            IQueuedAction queued = actionQueue.Dequeue();

            if (queued != null)
            {
                queued.trigger();
            }

            // Every dequeued action goes back to its pool; a null entry is ignored there.
            returnActionInstance(queued);
        }

        for (int i = 0; i < actionWithResultList.Count; i++)
        {
            QueuedActionWithResult a = actionWithResultList[i];
            if (a != null)
            {
                a.trigger();
            }

            // Entries stay until they report a result; removal steps i back so the element shifted
            // into slot i is not skipped, e.g. removing index 0 of [A, B] makes i -1, then 0,
            // reaching B.
            if (a == null || a.hasResult)
            {
                actionWithResultList.RemoveAt(i);
                i--;
            }
        }
    }

    public static void cleanup()
    {
        // Pending work is discarded without running, and cleared actions are not returned to a
        // pool.
        mainThreadQueue.Clear();
        actionQueue.Clear();
        actionWithResultList.Clear();
    }
}
