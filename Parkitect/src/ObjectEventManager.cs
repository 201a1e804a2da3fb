/*
 * Keeps one lazily created MonoBehaviour that runs the start, update, late-update and fixed-update
 * callbacks of registered objects. addObject sorts each object by the event interfaces it
 * implements into three pooled linked lists and a start queue. It stores each list node on the
 * object itself, so removeObject, enableObject and disableObject reach it directly. Queued starts
 * first run in time slices through enableStartCoroutine, which then sets autoStart; after that,
 * Update and LateUpdate drain newly queued starts each frame. The per-frame lists are walked only
 * while updateObjects is set, and every callback runs inside a try/catch, so one throwing object
 * does not stop the rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectEventManager : MonoBehaviour
{	
	// Settings
	public bool autoStart { get; private set; }
	/// <summary>
	/// Gates only the per-frame list walks; queued starts still run while it is false.
	/// </summary>
	public bool updateObjects { get; set; }
	public int objectsInStartQueue { get { return startQueue.Count; }}

	#region Singleton
	private static ObjectEventManager __instance;
	public static ObjectEventManager Instance
	{
		get
		{
			// Unity's overloaded == also treats a destroyed manager as null, so the next access
			// after destruction creates a new GameObject and component.
			if (__instance == null)
			{
				GameObject go = new GameObject("ObjectEventManager");
				__instance = go.AddComponent<ObjectEventManager>();
			}
			return __instance;
		}
	}
	#endregion

    /// <summary>
    /// These static helpers forward to Instance, so the first call to any of them creates the
    /// manager.
    /// </summary>
    public static void add(IEventedObject eventedObject)
    {
        Instance.addObject(eventedObject);
    }

    public static void remove(IEventedObject eventedObject)
    {
        Instance.removeObject(eventedObject);
    }
	
	public static void enable(IEventedObject eventedObject)
	{
		Instance.enableObject(eventedObject);
	}

	public static void disable(IEventedObject eventedObject)
	{
		Instance.disableObject(eventedObject);
	}

	/// <summary>
	/// Each list gets its own node pool; add hands nodes out and remove takes them back.
	/// </summary>
	public ObjectEventManager() 
	{
		updateList = new PooledLinkedList<IUpdateEvent>(new ObjectPool<PooledLinkedListNode<IUpdateEvent>>());
		lateUpdateList = new PooledLinkedList<ILateUpdateEvent>(new ObjectPool<PooledLinkedListNode<ILateUpdateEvent>>());
		fixedUpdateList = new PooledLinkedList<IFixedUpdateEvent>(new ObjectPool<PooledLinkedListNode<IFixedUpdateEvent>>());
	}
	
	#region Update Methods

	private readonly PooledLinkedList<IUpdateEvent> updateList;
	private readonly PooledLinkedList<ILateUpdateEvent> lateUpdateList;
	private readonly PooledLinkedList<IFixedUpdateEvent> fixedUpdateList;

	/// <summary>
	/// A non-null node on the object marks it as registered in that list; duplicates are detected
	/// this way, and removeObject passes the same node straight to remove.
	/// </summary>
	public void addObject(IEventedObject eventedObject)
	{
		IStartEvent startEvent = eventedObject as IStartEvent;
		IUpdateEvent updateEvent = eventedObject as IUpdateEvent;
		ILateUpdateEvent lateUpdateEvent = eventedObject as ILateUpdateEvent;
		IFixedUpdateEvent fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent))
		{
			// A duplicate returns from the whole method, so the later lists and the start queue
			// are skipped as well for that call.
			if (updateEvent.updateListNode != null)
				return; // oops, don't want to double add

			updateEvent.updateListNode = updateList.add(updateEvent);
		}
		
		if (!IsNull(lateUpdateEvent))
		{
			if (lateUpdateEvent.lateUpdateListNode != null)
				return;

			lateUpdateEvent.lateUpdateListNode = lateUpdateList.add(lateUpdateEvent);
		}

		if (!IsNull(fixedUpdateEvent))
		{
			if (fixedUpdateEvent.fixedUpdateListNode != null)
				return;

			fixedUpdateEvent.fixedUpdateListNode = fixedUpdateList.add(fixedUpdateEvent);
		}

		// Start events are only queued here; they run later from enableStartCoroutine or
		// runStarts.
		if (!IsNull(startEvent))
		{
			startQueue.Enqueue(startEvent);
		}
	}

	/// <summary>
	/// Clearing each node reference lets the same object be added again later; objects that were
	/// never added, or were already removed, are ignored.
	/// </summary>
	public void removeObject(IEventedObject eventedObject)
	{
		IUpdateEvent updateEvent = eventedObject as IUpdateEvent;
		ILateUpdateEvent lateUpdateEvent = eventedObject as ILateUpdateEvent;
		IFixedUpdateEvent fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent) && updateEvent.updateListNode != null)
		{
			updateList.remove(updateEvent.updateListNode);
			updateEvent.updateListNode = null;
		}
		
		if (!IsNull(lateUpdateEvent) && lateUpdateEvent.lateUpdateListNode != null)
		{
			lateUpdateList.remove(lateUpdateEvent.lateUpdateListNode);
			lateUpdateEvent.lateUpdateListNode = null;
		}

		if (!IsNull(fixedUpdateEvent) && fixedUpdateEvent.fixedUpdateListNode != null)
		{
			fixedUpdateList.remove(fixedUpdateEvent.fixedUpdateListNode);
			fixedUpdateEvent.fixedUpdateListNode = null;
		}
	}

	public void enableObject(IEventedObject eventedObject)
	{
		IUpdateEvent updateEvent = eventedObject as IUpdateEvent;
		ILateUpdateEvent lateUpdateEvent = eventedObject as ILateUpdateEvent;
		IFixedUpdateEvent fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent))
		{
			// Returning when the node is missing or already enabled also skips the late and fixed
			// lists for this call.
			if (updateEvent.updateListNode == null || !updateEvent.updateListNode.disabled)
				return;

			updateEvent.updateListNode.disabled = false;
		}
		
		if (!IsNull(lateUpdateEvent))
		{
			if (lateUpdateEvent.lateUpdateListNode == null || !lateUpdateEvent.lateUpdateListNode.disabled)
				return;

			lateUpdateEvent.lateUpdateListNode.disabled = false;
		}

		if (!IsNull(fixedUpdateEvent))
		{
			if (fixedUpdateEvent.fixedUpdateListNode == null || !fixedUpdateEvent.fixedUpdateListNode.disabled)
				return;

			fixedUpdateEvent.fixedUpdateListNode.disabled = false;
		}
	}

	/// <summary>
	/// Disabling only flags the node: it stays in its list with its position kept, and the
	/// per-frame loops skip it. The same early return as in enableObject applies.
	/// </summary>
	public void disableObject(IEventedObject eventedObject)
	{
		IUpdateEvent updateEvent = eventedObject as IUpdateEvent;
		ILateUpdateEvent lateUpdateEvent = eventedObject as ILateUpdateEvent;
		IFixedUpdateEvent fixedUpdateEvent = eventedObject as IFixedUpdateEvent;

		if (!IsNull(updateEvent))
		{
			if (updateEvent.updateListNode == null || updateEvent.updateListNode.disabled)
				return;

			updateEvent.updateListNode.disabled = true;
		}
		
		if (!IsNull(lateUpdateEvent))
		{
			if (lateUpdateEvent.lateUpdateListNode == null || lateUpdateEvent.lateUpdateListNode.disabled)
				return;

			lateUpdateEvent.lateUpdateListNode.disabled = true;
		}

		if (!IsNull(fixedUpdateEvent))
		{
			if (fixedUpdateEvent.fixedUpdateListNode == null || fixedUpdateEvent.fixedUpdateListNode.disabled)
				return;

			fixedUpdateEvent.fixedUpdateListNode.disabled = true;
		}
	}

	#endregion

	#region Start Methods

	/// <summary>
	/// Returns the Coroutine so a caller can yield on it and continue once all queued starts have
	/// run.
	/// </summary>
	public Coroutine enableStart()
	{
		return StartCoroutine(enableStartCoroutine());
	}

	public IEnumerator enableStartCoroutine()
	{
		const float FRAMERATE_TARGET = 15; // Minimum FPS
		// YIELD_INTERVAL is 1/15 ≈ 0.0667 s. If each start takes 10 ms, the seventh start brings
		// the elapsed time to 70 ms, past the interval, so the coroutine yields one frame and
		// takes a new timestamp.
		const float YIELD_INTERVAL = 1 / FRAMERATE_TARGET; // Time between yields/pauses
		// Holds the real-time moment of the last yield; realtimeSinceStartup advances regardless
		// of Time.timeScale.
		float timeSinceLastYield = Time.realtimeSinceStartup;
		// The count is re-read on each pass, so starts queued while the coroutine runs are
		// processed too.
		while (startQueue.Count > 0)
		{
			IStartEvent startEvent = startQueue.Dequeue();
			start(startEvent);

			float deltaTime = Time.realtimeSinceStartup - timeSinceLastYield;
			if (deltaTime > YIELD_INTERVAL)
			{
				timeSinceLastYield = Time.realtimeSinceStartup;
				yield return null;
			}
		}
		autoStart = true;
	}

	/// <summary>
	/// Runs every queued start at once, with no time slicing, but only after the coroutine has
	/// finished its first pass.
	/// </summary>
	public void runStarts()
	{
		if (!autoStart)
			return;

		while (startQueue.Count > 0)
			start(startQueue.Dequeue());
	}

	#endregion

	private readonly Queue<IStartEvent> startQueue = new Queue<IStartEvent>();

	/// <summary>
	/// A SerializedMonoBehaviour that fails SerializedMonoBehaviour.exists counts as null, so every
	/// runner skips such objects even though they stay registered.
	/// </summary>
	private bool IsNull<T>(T x) where T : class
	{
		if (x is SerializedMonoBehaviour && !SerializedMonoBehaviour.exists(x as SerializedMonoBehaviour))
			return true;

		return x is Object ? (x as Object) == null : x == null; // use Unity's overloaded == if applicable
	}

	/// <summary>
	/// Objects that are not MonoBehaviours always count as enabled; MonoBehaviours count only while
	/// active in the hierarchy and enabled.
	/// </summary>
	private bool isEnabled(IEventedObject x)
	{
		MonoBehaviour mono = x as MonoBehaviour;

		return mono == null || mono.isActiveAndEnabled;
	}

	
	#region Native Methods

	void FixedUpdate()
	{
		// Only run if enabled and RunAtStart is set
		if (!autoStart || !updateObjects)
			return;

		for (var current = fixedUpdateList.head; current != null; current = current.next)
			if (!current.disabled && isEnabled(current.value))
				fixedUpdate(current.value);
	}
	
	void Update()
	{
		// Only run if enabled and RunAtStart is set
		if (!autoStart)
			return;

		// Start is run here instead of Awake so that objects aren't run before all are inited
		runStarts();

		if (!updateObjects)
			return;

		for (var current = updateList.head; current != null; current = current.next)
			if (!current.disabled && isEnabled(current.value))
				update(current.value);
	}
	
	void LateUpdate()
	{
		// runStarts returns by itself until autoStart is set, but the late-update list is walked
		// whenever updateObjects is set, without the autoStart check that Update and FixedUpdate
		// make.
		runStarts();

		if (!updateObjects)
			return;

		for (var current = lateUpdateList.head; current != null; current = current.next)
			if (!current.disabled && isEnabled(current.value))
				lateUpdate(current.value);
	}

	#endregion
	
	#region Runners

	/// <summary>
	/// Each runner re-checks IsNull and logs any exception through Debug.LogException, so a
	/// throwing object does not abort the loop over the others.
	/// </summary>
	private void start(IStartEvent startEvent)
	{
		if (IsNull(startEvent))
			return;

		try
		{
			startEvent.eventStart();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void update(IUpdateEvent updateEvent)
	{
		if (IsNull(updateEvent))
			return;

		try
		{
			updateEvent.eventUpdate();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void lateUpdate(ILateUpdateEvent lateUpdateEvent)
	{
		if (IsNull(lateUpdateEvent))
			return;

		try
		{
			lateUpdateEvent.eventLateUpdate();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	private void fixedUpdate(IFixedUpdateEvent fixedUpdateEvent)
	{
		if (IsNull(fixedUpdateEvent))
			return;

		try
		{
			fixedUpdateEvent.eventFixedUpdate();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	#endregion
}
