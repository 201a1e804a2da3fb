using UnityEngine;

/// <summary>
/// Instantiates on trigger; componentInstance is valid once hasResult is true.
/// </summary>
public class ResultActionComponentInstantiate<T> : QueuedActionWithResult where T : Component {
	public T component;
	private bool hasPosition;
	public Vector3 position;
	private bool hasRotation;
	public Quaternion rotation;

	public T componentInstance;
	public Transform componentInstanceTransform;

	public override void trigger() {
		componentInstance = Object.Instantiate(component);
		if (hasPosition) {
			componentInstance.transform.position = position;
		}

		if (hasRotation) {
			componentInstance.transform.rotation = rotation;
		}

		// Cached transform stays readable after stop clears componentInstance.
		componentInstanceTransform = componentInstance.transform;

		hasResult = true;

		hasPosition = false;
		hasRotation = false;
		component = null;
	}

	/// <summary>
	/// Destruction is queued, not immediate, and this action is handed back through
	/// returnActionInstance, so don't touch it afterwards.
	/// </summary>
	public void stop(float destroyTime = 0) {
		ExecuteOnMainThread.add<ActionDestroy>().set(componentInstance, destroyTime);
		componentInstance = null;
		ExecuteOnMainThread.returnActionInstance(this);
	}

	public void set(T component) {
		this.component = component;
	}

	public void setPosition(Vector3 position) {
		this.position = position;
		hasPosition = true;
	}

	public void setRotation(Quaternion rotation) {
		this.rotation = rotation;
		hasRotation = true;
	}
}
