/*
 * Carries one person under the mouse cursor and sets them down again. Awake releases the camera
 * lock and registers the tool, and pickUpPerson stores the person, their starting point and a kill
 * subscription. Each frame Update moves the person to the point where a ray from the mouse hits,
 * and a left click off the UI drops them there and destroys the tool. If the tool is disabled or
 * destroyed while someone is held, that person goes back near where they were picked up, and
 * dropAt picks their next behaviour from the block beneath.
 */
using UnityEngine;
using System.Collections.Generic;

public class PersonPickUpTool : MonoBehaviour, IMouseTool
{
	/// <summary>
	/// Null while nothing is held; Update returns early and cleanUp skips the drop in that state.
	/// </summary>
	public Person pickedUpPerson { get; private set; }

	private class VerletParticle
	{
		public Vector3 position;
		public Vector3 previousPosition;
		public Vector3 acceleration;
		public bool isFixed;
	}

	public GameObject clawGO;
	/// <summary>
	/// Lifts the held person 0.2 above the surface; dropAt subtracts it again to find the block
	/// underneath.
	/// </summary>
	private readonly Vector3 mouseHoverOffset = Vector3.up*0.2f;

	/// <summary>
	/// Used where the person is placed when the raycast misses, and as the return point (raised
	/// 0.05) when the tool goes away mid-carry.
	/// </summary>
	private Vector3 pickedUpFrom;

	private GameObject clawInstance;

	private const int ropeParticlesCount = 10;
	private const float ropeLength = 0.6f;
	private const float ropeLinkDistance = 0.06f;
	private List<VerletParticle> ropeParticles = new List<VerletParticle>();
	private Vector3 ropeDampening = new Vector3(0.88f, 0.92f, 0.88f);

	private Vector3 previousMousePosition = new Vector3();
	private Vector3 spring = new Vector3();
	private Vector3 springVelocity = new Vector3();

	public static PersonPickUpTool Instance
	{
		get
		{
			// Each read instantiates a fresh copy of the asset prefab rather than returning a
			// shared one.
			return Instantiate(ScriptableSingleton<AssetManager>.Instance.personPickUpToolGO);
		}
	}

	public void onMouseToolEnable()
	{
		ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.PICKUP);
		if (this.canEscapeMouseTool())
		{
			// onMouseToolDisable removes this same handler, so Escape removes the tool only while
			// it is enabled.
			EscapeHierarchy.Instance.push (new EscapeHierarchy.OnEscapeHandler (removeMouseTool));
		}
	}

	public void onMouseToolDisable()
	{
		ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
		EscapeHierarchy.Instance.remove(removeMouseTool);

		Kill();
	}

	public void onMouseToolRemove()
	{
	}

	public virtual bool canEscapeMouseTool()
	{
		return true;
	}

	public GameController.GameFeature getDisallowedFeatures()
	{
		return GameController.GameFeature.Picking;
	}

	void removeMouseTool()
	{
		GameController.Instance.removeMouseTool(this);
	}

	void Awake()
	{
		GameController.Instance.cameraController.lockOnto(null);

		GameController.Instance.enableMouseTool(this);
	}

	void Update()
	{
		if (pickedUpPerson == null)
			return;

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hitInfo = new RaycastHit();

		int layerMask = LayerMasks.PATHS;
		// Paths can always be hit; terrain and water only outside underground mode.
		if (!GameController.Instance.park.isInUndergroundMode())
		{
			layerMask |= LayerMasks.TERRAIN;
			layerMask |= LayerMasks.WATER;
		}

		Vector3 positionToPlacePerson = pickedUpFrom;

		if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, layerMask))
		{
			positionToPlacePerson = hitInfo.point;
		}

		// Runs before the UI check so the person keeps following the mouse even over UI.
		pickedUpPerson.setPosition(positionToPlacePerson + mouseHoverOffset);

		if (UIUtility.isMouseOverUIElement())
			return;

		if (Input.GetMouseButtonDown(0))
		{
			// Drops at the current, lifted position. pickedUpPerson is then null, so the cleanUp
			// run from OnDestroy does not drop a second time.
			dropAt(pickedUpPerson.transform.position);
			Destroy(gameObject);
		}
	}

	void verlet()
	{
		float deltaTime = 1.0f/30.0f;
		for(int i = 0; i < ropeParticles.Count; i++)
		{
			VerletParticle p = ropeParticles[i];

			Vector3 velocity = p.position - p.previousPosition;

			p.previousPosition = p.position;
			p.position = p.position + Vector3.Scale(velocity, ropeDampening) + p.acceleration * deltaTime * deltaTime;
		}

		int iterations = 20;
		for(int i = 0; i < iterations; i++)
		{
			for (int j = 0; j < ropeParticles.Count - 1; j++)
			{
				VerletParticle p1 = ropeParticles[j];
				VerletParticle p2 = ropeParticles[j+1];

				float weitghtP1 = p1.isFixed ? 0.0f : 1.0f;
				float weightP2 = p2.isFixed ? 0.0f : 1.0f;
				float weightSum = weitghtP1 + weightP2;
				if(weightSum == 0)
					continue;

				Vector3 difference = p1.position - p2.position;
				float diff = difference.magnitude;
				float error = diff - ropeLinkDistance;
				Vector3 offset = difference.normalized*error;

				p1.position -= offset*weitghtP1/weightSum;
				p2.position += offset*weightP2/weightSum;
			}
		}
	}

	void OnDestroy()
	{
		GameController.Instance.removeMouseTool(this);
		cleanUp();
	}

	void Kill()
	{
		Destroy(gameObject);
		// Destroy is deferred to the end of the frame, so cleanUp runs first and the later
		// OnDestroy finds nothing left to drop.
		cleanUp();
	}

	void cleanUp()
	{
		if(pickedUpPerson != null)
		{
			dropAt(pickedUpFrom + Vector3.up*0.05f);
		}

		if(clawInstance != null)
		{
			Destroy(clawInstance);
		}
	}

	public void pickUpPerson(Person person)
	{
		// Any person already held is returned before pickedUpFrom is overwritten with the new
		// person's position.
		if(pickedUpPerson != null)
		{
			dropAt(pickedUpFrom + Vector3.up*0.05f);
		}

		pickedUpPerson = person;
		pickedUpPerson.transform.up = Vector3.up;
		this.pickedUpFrom = person.cachedTransform.position;
		pickedUpPerson.instantlyChangeBehaviour<PickedUpBehaviour>();

		// The tool removes itself if the held person is killed; dropAt unsubscribes.
		pickedUpPerson.OnKilled += removeMouseTool;

		previousMousePosition = Input.mousePosition;
	}

	void dropAt(Vector3 position)
	{
		// Requires a held person; velocity is cleared so the drop starts from rest.
		pickedUpPerson.velocity = Vector3.zero;
		pickedUpPerson.setPosition(position);

		// Looks up the block at surface level: a person set at y 1.2 is checked at y 1.0.
		Block block = GameController.Instance.park.blockData.getBlock(position - mouseHoverOffset);

		// Over a trash chute platform the person is lowered by the hover offset and shot from the
		// chute; anywhere else they go back to normal traversal.
		if(block is UtilityBuildingPlatform &&
			(block as UtilityBuildingPlatform).utilityBuilding is TrashChute)
		{
			pickedUpPerson.setPosition(position - mouseHoverOffset);
			pickedUpPerson.instantlyChangeBehaviour<ChuteShootBehaviour>();
		}
		else
		{
			pickedUpPerson.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
		}

		pickedUpPerson.OnKilled -= removeMouseTool;
		pickedUpPerson = null;
	}
}
