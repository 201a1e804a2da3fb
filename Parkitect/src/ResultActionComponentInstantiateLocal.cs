using UnityEngine;

public class ResultActionComponentInstantiateLocal<T> : QueuedActionWithResult where T : Component {
	public T component;
	public Transform parent;
	public Vector3 localPosition;
	public Quaternion localRotation;

	public T componentInstance;
	public Transform componentInstanceTransform; // to clear parent transform reference

	public override void trigger() {
		// Parented at instantiation, so the local pose is relative to parent.
		componentInstance = Object.Instantiate(component, parent);
		componentInstance.transform.localPosition = localPosition;
		componentInstance.transform.localRotation = localRotation;
		componentInstanceTransform = componentInstance.transform;

		hasResult = true;

		component = null;
		parent = null;
	}

	/// <summary>
	/// Destruction is queued, and zero means no timer. This action is handed back through
	/// returnActionInstance and must not be used afterwards.
	/// </summary>
	public void stop(float destroyTime = 0) {
		ExecuteOnMainThread.add<ActionDestroy>().set(componentInstance, destroyTime);
		componentInstance = null;
		ExecuteOnMainThread.returnActionInstance(this);
	}

	/// <summary>
	/// Puts the instance at the parent's origin with no local rotation.
	/// </summary>
	public void set(T component, Transform parent) {
		set(component, parent, Vector3.zero, Quaternion.identity);
	}

	public void set(T component, Transform parent, Vector3 localPosition, Quaternion localRotation) {
		this.component = component;
		this.parent = parent;
		this.localPosition = localPosition;
		this.localRotation = localRotation;
	}
}
