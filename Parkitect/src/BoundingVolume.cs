/*
 * Base for collision volumes on game objects: it keeps a pose (position, rotation, scale), layer
 * flags and the volume's registration with the shared Collisions instance. Start takes the pose
 * from the transform unless positioning is manual. Static volumes re-register on each pose change,
 * non-static ones register once in Start, and unregister runs on kill or destroy. Subclasses
 * rebuild their shape in onChangedPosition and then call this version.
 */
using System;
using UnityEngine;

public abstract class BoundingVolume : MonoBehaviour, OnInitializationListener, OnKillListener
{
	[Flags]
	public enum Layers
	{
		Selectable = 0x1,
		Buildvolume = 0x2,
		Support = 0x4,
		ViewBlocker = 0x8,
		Terrain = 0x10
	}

	[EnumFlags]
	public Layers layers;

	/// <summary>
	/// Set through setManuallyPositioned before onInitialize runs, so that the transform does not
	/// supply the pose.
	/// </summary>
	protected bool manuallyPositioned;

	public bool isStatic = true;

	protected Vector3 scale = Vector3.one;

	protected Vector3 position;

	protected Quaternion rotation;

	protected SerializedMonoBehaviour smb;

	private bool initialized;

	/// <summary>
	/// Starts true because nothing is registered yet. It guards against a second removal and
	/// against Start adding an already registered volume.
	/// </summary>
	private bool unregistered = true;

	protected virtual void Start()
	{
		onInitialize();
		if (!isStatic && unregistered)
		{
			Collisions.Instance?.addBoundingVolume(this);
			unregistered = false;
		}
	}

	public void onInitialize()
	{
		// Runs at most once, whether it is called from Start or earlier from outside.
		if (!initialized)
		{
			initialized = true;
			smb = GetComponentInParent<SerializedMonoBehaviour>();
			if (!manuallyPositioned)
			{
				setPosition(base.transform.position, base.transform.rotation, base.transform.localScale);
			}
		}
	}

	public void onKill()
	{
		unregister();
	}

	public void unregister()
	{
		if (!unregistered)
		{
			unregistered = true;
			Collisions.Instance?.removeBoundingVolume(this);
		}
	}

	public void OnDestroy()
	{
		// Unregistering is skipped while the game is quitting.
		if (!(GameController.Instance != null) || !GameController.Instance.isQuittingGame)
		{
			unregister();
		}
	}

	public bool hasMask(Layers checkMask)
	{
		// True if any bit of checkMask is set in layers; for example, Selectable|Support tested
		// against Support gives true.
		return (layers & checkMask) > 0;
	}

	public bool collides(BoundingVolume boundingVolume)
	{
		// Picks the overload matching the other volume's runtime type.
		if (boundingVolume is BoundingBox)
		{
			return collides((BoundingBox)boundingVolume);
		}
		if (boundingVolume is BoundingMesh)
		{
			return collides((BoundingMesh)boundingVolume);
		}
		// Volumes of any other subclass never collide here.
		return false;
	}

	public void setManuallyPositioned()
	{
		manuallyPositioned = true;
	}

	public void setPosition(Vector3 position, Quaternion rotation)
	{
		this.position = position;
		this.rotation = rotation;
		onChangedPosition();
	}

	public void setPosition(Vector3 position, Quaternion rotation, Vector3 scale)
	{
		// The two-argument setPosition keeps the previous scale.
		this.scale = scale;
		setPosition(position, rotation);
	}

	protected virtual void onChangedPosition()
	{
		// Static volumes of preview objects stay out of Collisions; other static volumes are
		// removed and added again after each pose change.
		if (isStatic && (smb == null || !smb.isPreview))
		{
			unregister();
			Collisions.Instance?.addBoundingVolume(this);
			unregistered = false;
		}
	}

	public abstract bool collides(Ray ray, out float distance);

	public abstract bool collides(Ray ray, float maxDistance, out float distance);

	public abstract bool collides(Bounds bounds);

	public abstract bool collides(BoundingBox boundingBox);

	public abstract bool collides(BoundingMesh boundingMesh);

	public abstract bool isVisible(Plane[] cameraFrustumPlanes);

	public abstract Bounds getBounds();
}
