/*
 * Drives an interactive placement tool: a preview "ghost" holding an instance of the chosen
 * buildable object follows the mouse, snaps to a height grid, turns by hand or automatically, and
 * is tinted by whether it can be built. On mouse release the placement is checked again,
 * subclasses produce the real objects, money is charged and a drop animation with shockwave, dust
 * and sound plays. Update is the hub: it reads input, moves the ghost with spring-like smoothing,
 * and recomputes the cached build check only when the ghost moved or changed. Subclasses supply
 * the indicators, the build step and auto-rotation, and may override many hooks. The fixed ghost
 * height is static, so it carries over between builder instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parkitect.UI;
using UnityEngine.Serialization;

/**
 * Builder base class 
 * used for building object such as scenery blocks and rollercoasters.
 * Inherit this class for your own builder controller.
*/


public abstract class Builder : BuilderBase
{
	public delegate void OnBuiltEventHandler(BuildableObject builtObjectInstance);
	
    /// <summary>
    /// Raised from handleOnBuild once per built instance, after its cost is charged and before its
    /// spawn animation is registered.
    /// </summary>
    public event OnBuiltEventHandler OnBuilt;

    public delegate void OnCancelledEventHandler();
    
    /// <summary>
    /// Raised by stopBuilding after the builder's own GameObject has been queued for destruction.
    /// </summary>
    public event OnCancelledEventHandler OnCancelled;
	
	/// <summary>
	/// Template object assigned through setBuiltObject; instantiateBuildableObjectPreview clones it
	/// into the ghost, and changeSize, setSize and setColors edit this template as well as the
	/// ghost's copy.
	/// </summary>
	public BuildableObject builtObjectGO { get; private set; }
	
	/// <summary>
	/// Instantiated by spawnDust at the landing position of each built object.
	/// </summary>
	public GameObject plopParticlesGO;

	/// <summary>
	/// Played by playSpawnSound only when the built object has no spawn sound of its own.
	/// </summary>
	public CaldavoEvent defaultSpawnSound;
	/// <summary>
	/// Played by onRotationChanged on every manual, drag or automatic turn, unless it is null.
	/// </summary>
	public CaldavoEvent turnSound;

	/// <summary>
	/// Set on mouse press: true whenever the hit layer is not terrain, which includes a miss,
	/// because an empty hit has a layer mask of zero.
	/// </summary>
	protected bool clickedOnPath;

	/// <summary>
	/// Snapped target position; the visible ghost is lerped toward this plus getGhostOffsetY, while
	/// build checks use it exactly.
	/// </summary>
	protected Vector3 ghostPos;
	/// <summary>
	/// Facing direction, starting along negative Z; changed in 90-degree steps, by click-drag, by
	/// auto-rotation or by snapRotation.
	/// </summary>
	protected Vector3 forward = -Vector3.forward;
	/// <summary>
	/// Grows by the lag between the drawn ghost and its new target, scaled by acceleration, and is
	/// multiplied by drag each frame; it tilts the ghost. Example: a ghost 1 unit behind in X gains
	/// 0.25 in X, then keeps 45 percent of that each frame.
	/// </summary>
	protected Vector3 ghostVelocity = Vector3.zero;
	
	/// <summary>
	/// When the height key is released, a fixed height is kept only if this is true.
	/// </summary>
	protected bool maintainGhostHeight = true;
	/// <summary>
	/// When true, getHitInfo raycasts against a horizontal plane at fixedGhostHeight and ghostPos.y
	/// is forced to that height.
	/// </summary>
	protected bool useFixedGhostHeight;
	/// <summary>
	/// Static, so the chosen height is shared by every builder instance.
	/// </summary>
	protected static float fixedGhostHeight;
	/// <summary>
	/// Static flag that a fixed height has been set at least once; a tap of the height key cannot
	/// enable fixed height without it.
	/// </summary>
	protected static bool hasFixedGhostHeight;

	protected GameObject ghost;
	protected Transform ghostBuildVolume;
	protected GameObject buildIndicator;
	/// <summary>
	/// Preview instances inside the ghost; the build check, costs, materials and underground check
	/// all iterate this list, and clearGhost empties it.
	/// </summary>
	protected List<BuildableObject> actualBuiltObjects = new List<BuildableObject>();
	
	/// <summary>
	/// Set to terrain plus paths in OnEnable; used by the single-argument getHitInfo.
	/// </summary>
	protected int hitLayerMask;
	
	/// <summary>
	/// Forces the build check, indicator and ghost materials to be rebuilt on the next Update;
	/// reset after those steps each frame.
	/// </summary>
	protected bool ghostChanged;

	/// <summary>
	/// While true, the ghost does not follow the mouse when the button is up.
	/// </summary>
	protected bool dontReposition;
	
	protected float acceleration = .25f;
	/// <summary>
	/// Fraction of ghostVelocity kept per frame.
	/// </summary>
	protected float drag = .45f;
	/// <summary>
	/// Minimum horizontal world distance the mouse must move while pressed before the press counts
	/// as a drag.
	/// </summary>
	protected float clickDragThreshold = .5f;
	
	protected BlueprintRenderer blueprintRenderer;
	protected BuilderHeightMarker builderHeightMarker;

	/// <summary>
	/// After a successful build, true tears down the ghost and destroys the builder when the spawn
	/// animation ends; false hides the ghost until the mouse moves.
	/// </summary>
	protected bool onlyBuildOne = true;
	/// <summary>
	/// When false, Update leaves the ghost's transform, build volume and indicator placement to the
	/// subclass.
	/// </summary>
	protected bool moveGhostToPreviewPosition = true;

	protected MultiObjectBuildType multiObjectBuildType = MultiObjectBuildType.DONT_BUILD_IF_ONE_OBJECT_FAILS;

	/// <summary>
	/// DONT_BUILD_IF_ONE_OBJECT_FAILS fails the whole check on any failing piece and tints the
	/// ghost uniformly; ONLY_BUILD_NON_FAILING_OBJECTS skips failing pieces in the check and in
	/// costs and tints each piece on its own.
	/// </summary>
	public enum MultiObjectBuildType
	{
		DONT_BUILD_IF_ONE_OBJECT_FAILS,
		ONLY_BUILD_NON_FAILING_OBJECTS
	}
	
	protected Vector3 buildStartWorldHitPosition;
	/// <summary>
	/// Hit point at the moment the height key went down; height drags are measured from its screen
	/// projection.
	/// </summary>
	protected Vector3 changeHeightStartWorldPosition;
	protected bool changeHeight;
	/// <summary>
	/// Separates a tap of the height key, which toggles fixed height, from a drag that changed it.
	/// </summary>
	private bool hasChangedHeight;

	/// <summary>
	/// Set when a click-drag rotated the object so the following release does not build; cleared by
	/// onMouseDownChanged on release.
	/// </summary>
	protected bool dontBuildDuringThisClick;
	private bool dontAutoRotate;

	/// <summary>
	/// Rotation smoothed toward forward; combined with the velocity tilt into ghostRotation.
	/// </summary>
	protected Quaternion ghostForwardRotation = Quaternion.identity;
	/// <summary>
	/// Last rotation applied to the drawn ghost; animateCantBuild wobbles around it and restores
	/// it.
	/// </summary>
	private Quaternion ghostRotation;

	protected bool showPriceTag = true;
	protected MoneyLabel priceTag;

	/// <summary>
	/// Last result of canBuildAt, compared each frame to decide whether the indicator and materials
	/// must be rebuilt, and read by auto-rotation and the underground check.
	/// </summary>
	private BuildableObject.CanBuild canBuild;
	private Coroutine checkEnableUndergroundModeDelayedCoroutine;

	protected abstract void instantiateBuildIndicator();

	protected abstract void instantiateNoBuildIndicator();

	/// <summary>
	/// Update iterates the returned sequence once and skips null entries.
	/// </summary>
	protected abstract IEnumerable<BuildableObject> build(Vector3 position);

	/// <summary>
	/// A zero vector means no automatic turn is wanted.
	/// </summary>
	protected abstract Vector3 getAutoRotation();
	
	/// <summary>
	/// Also called directly from onMouseToolEnable; shows every helper object that OnDisable hid.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		
		hitLayerMask = LayerMasks.TERRAIN | LayerMasks.PATHS;
		ghostChanged = true;
		
		// Lets the escape key end building through stopBuilding.
		if(canEscapeOut)
			EscapeHierarchy.Instance.push(stopBuilding);

		if (ghost != null)
		{
			ghost.gameObject.SetActive(true);
		}
		
		if (blueprintRenderer != null)
		{
			blueprintRenderer.gameObject.SetActive(true);
		}

		if (priceTag != null)
		{
			priceTag.gameObject.SetActive(true);
		}

		if (builderHeightMarker != null)
		{
			builderHeightMarker.gameObject.SetActive(true);
		}

		if (buildIndicator != null)
		{
			buildIndicator.gameObject.SetActive(true);
		}

		// Hints are only shown once a template object has been assigned.
		if (builtObjectGO != null)
		{
			updateTutorial();
		}
	}

	/// <summary>
	/// Also called from onMouseToolDisable; while the game is quitting it returns before any
	/// cleanup.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		
		if(GameController.Instance.isQuittingGame) return;

		if (checkEnableUndergroundModeDelayedCoroutine != null)
		{
			StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
		}

		if(canEscapeOut)
			EscapeHierarchy.Instance.remove(stopBuilding);
		
		if (ghost != null)
		{
			ghost.gameObject.SetActive(false);
		}
		
		if (blueprintRenderer != null)
		{
			blueprintRenderer.gameObject.SetActive(false);
		}

		if (priceTag != null)
		{
			priceTag.gameObject.SetActive(false);
		}

		if (builderHeightMarker != null)
		{
			builderHeightMarker.gameObject.SetActive(false);
		}

		if (buildIndicator != null)
		{
			buildIndicator.gameObject.SetActive(false);
		}

		clearGhostMaterial();

		HintMessages.Instance.hideAll();
	}

	

	/// <summary>
	/// Reuses the Unity lifecycle handlers so tool switching and component enabling share one
	/// show/hide path.
	/// </summary>
	public override void onMouseToolEnable()
	{
		base.onMouseToolEnable();
		OnEnable();
	}

	public override void onMouseToolDisable()
	{
		base.onMouseToolDisable();
		OnDisable();
	}

	/// <summary>
	/// The ghost is built here, so builtObjectGO must be set before the first frame for a real
	/// preview; otherwise an empty ghost is created.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		Initialize();
		updateTutorial();
	}

	protected virtual void Initialize()
	{
		instantiateGhost();
	}

	/// <summary>
	/// Destroying the GameObject runs OnDestroy, which calls Kill to remove the ghost and helpers.
	/// </summary>
	public virtual void stopBuilding()
	{
		if (gameObject != null)
		{
        	Destroy(gameObject);
        }
        
        if (OnCancelled != null)
        { 
	        OnCancelled();
        }
	}

	/// <summary>
	/// Kill first removes any earlier ghost, indicator, marker and price tag, so this can rebuild
	/// from scratch. The blueprint renderer and height marker are created after the preview because
	/// both reference the ghost.
	/// </summary>
	protected virtual void instantiateGhost()
	{
		Kill();

		instantiatePriceTag();
		
		instantiateBuildableObjectPreview();
		
		if(usesBlueprintRenderer())
		{
			blueprintRenderer = Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintCameraGO);
			blueprintRenderer.blueprintObject = ghost;
		}

		instantiateHeightMarker();
	}

	/// <summary>
	/// No price tag is made in the scenario editor; the screen offset moves the label beside the
	/// cursor.
	/// </summary>
	protected void instantiatePriceTag()
	{
		if (showPriceTag && !GameController.Instance.isInScenarioEditor)
		{
			priceTag = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
			priceTag.screenOffset = new Vector3(60, -20, 0);
		}
	}
	
	/// <summary>
	/// Made when height can change or is forced on, unless forced off; it is parented to the
	/// builder and its active state follows enabled.
	/// </summary>
	protected virtual void instantiateHeightMarker()
	{
		if (canChangeHeight() || forceUseHeightMarker())
		{
			if (!forceDontUseHeightMarker())
			{
				builderHeightMarker = Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
				builderHeightMarker.attachedTo = ghost.transform;
				builderHeightMarker.heightChangeDelta = getHeightChangeDelta();

				builderHeightMarker.transform.position = Vector3.zero;
				builderHeightMarker.transform.parent = transform;
				builderHeightMarker.gameObject.SetActive(enabled);
			}
		}
	}

	/// <summary>
	/// Clones the template, lets subclasses adjust it before parenting, records it, and wraps it in
	/// a new "Ghost" object placed at the snapped ghostPos facing forward. The flags keep the
	/// preview from being refunded or saved. Without a template an empty ghost still lets Update
	/// run.
	/// </summary>
	protected virtual void instantiateBuildableObjectPreview()
	{
		if (builtObjectGO != null)
		{
			BuildableObject buildableObjectInstance = Instantiate(builtObjectGO);

			onNewGhostInstantiated(buildableObjectInstance);

			actualBuiltObjects.Add(buildableObjectInstance);
			

			ghost = new GameObject("Ghost");

			ghost.transform.position = makeValidPreviewPosition(ghostPos);
			ghost.transform.rotation = Quaternion.LookRotation(forward);
							
			buildableObjectInstance.transform.parent = ghost.transform;
			buildableObjectInstance.transform.localPosition = Vector3.zero;
			buildableObjectInstance.transform.localRotation = Quaternion.identity;
			buildableObjectInstance.gameObject.SetActive(true);

			buildableObjectInstance.canBeRefunded = false;
			buildableObjectInstance.dontSerialize = true;
			buildableObjectInstance.isPreview = true;

			buildableObjectInstance.Initialize();
			
			ghostChanged = true;
			ghost.gameObject.SetActive(enabled);
		}else{
			ghost = new GameObject("EmptyGhost");
		}
	}
	
	protected virtual void updateTutorial()
	{
		HintMessages.Instance.setVisible("ObjectChangeRotation", canManuallyRotate());
		HintMessages.Instance.setVisible("ObjectChangeHeight", canChangeHeight());
		HintMessages.Instance.setVisible("ObjectDelete", true);
	}
	
	protected virtual void onNewGhostInstantiated(BuildableObject buildableObjectInstance) {}

	/// <summary>
	/// Returns while quitting; otherwise unregisters from escape handling and tears down helpers
	/// with Kill.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		if(GameController.Instance.isQuittingGame) return;

		if(canEscapeOut)
			EscapeHierarchy.Instance.remove(stopBuilding);
		
		Kill();
	}
	
	/// <summary>
	/// Runs only while a ghost exists and, for mouse tools, only while this tool is active.
	/// </summary>
	protected virtual void Update()
	{	
		if(ghost == null)
			return;

		if (isMouseTool && !gameController.isActiveMouseTool(this))
		{
			return;
		}

		// Kept to detect whether target position or facing changed this frame.
		Vector3 prevGhostPos = ghostPos;
		Vector3 prevForward = forward;

		// change height
		if (canChangeHeight())
		{
			// Pressing the height key starts height mode and records the world point under the
			// mouse as the drag origin.
			if (InputManager.getKeyDown("BuildingChangeHeight"))
			{
				changeHeight = true;
				hasChangedHeight = false;
				
				BuilderMousePositionInfo hit = getHitInfo(Input.mousePosition);
				if (hit.hitSomething)
				{
					changeHeightStartWorldPosition = hit.hitPosition;
				}
			}
			else if (InputManager.getKeyUp("BuildingChangeHeight"))
			{
				// A tap without dragging toggles fixed height; fixed height then survives only if
				// one was ever set and maintainGhostHeight is true. Example: a first tap toggles
				// to true, then the AND with hasFixedGhostHeight false returns it to false.
				changeHeight = false;
				
				//if didn't adjust height with dragging, then toggle fixed height
				if (!hasChangedHeight)
				{
					useFixedGhostHeight = !useFixedGhostHeight;
				}

				useFixedGhostHeight &= hasFixedGhostHeight && maintainGhostHeight;
			}
			else if (InputManager.getKey("BuildingSnapToHeight"))
			{
				// While held, the fixed height is taken from the buildable object under the mouse,
				// rounded to the height grid.
				Utility.ObjectBelowMouseInfo hitInfo = Utility.getObjectBelowMouse<BuildableObject>();
				if (hitInfo.hitSomething)
				{
					useFixedGhostHeight = true;
					fixedGhostHeight = getRoundedHeight(((BuildableObject)hitInfo.hitObject).transform.position.y);
				}
			}
		}

		// rotate the object
		if (canManuallyRotate() && InputManager.getKeyDown("BuildingRotateObject") && !UIUtility.isInputFieldFocused())
		{
			// Holding the height key reverses the turn direction.
			int direction = 1;
			if (InputManager.getKey("BuildingChangeHeight"))
			{
				direction = -1;
			}
			
			changeRotation(direction);
			onRotationChanged();
		}

		// increase/decrease object scale
		if (InputManager.getKey("BuildingIncreaseObjectSize") && !UIUtility.isInputFieldFocused())
		{
			// Size changes by 0.01 per frame while a key is held; setSize clamps it.
			changeSize(+0.01f);
		}
		else if (InputManager.getKey("BuildingDecreaseObjectSize") && !UIUtility.isInputFieldFocused())
		{
			changeSize(-0.01f);
		}

		if (!mouseDown)
		{
			if (!dontReposition)
			{
				//check raise height by dragging
				if (changeHeight)
				{
					// One world unit upward is measured in screen pixels at the start point, at
					// least 20, and the vertical mouse offset is divided by it. Example: one unit
					// spans 50 pixels and the mouse is 100 pixels higher, giving 2 units, snapped
					// by makeValidPreviewPosition.
					Vector3 screenStartPos = Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition);
					float altitudeDragDistance = Mathf.Max(20, Vector3.Distance(Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition + Vector3.up), screenStartPos));
					float altitudeDelta = (Input.mousePosition.y - screenStartPos.y) / altitudeDragDistance;

					float prevHeight = makeValidPreviewPosition(changeHeightStartWorldPosition).y;
					float targetHeight = makeValidPreviewPosition(changeHeightStartWorldPosition + Vector3.up * altitudeDelta).y;

					// Once fixed height is on, every frame writes the snapped target back, even if
					// it did not change.
					if (targetHeight != prevHeight || useFixedGhostHeight)
					{
						useFixedGhostHeight = true;
						fixedGhostHeight = targetHeight;
						hasFixedGhostHeight = true;
					}

					hasChangedHeight |= targetHeight != prevHeight;
				}
				else
				{
					currentMousePositionInfo = getHitInfo(Input.mousePosition);

					if (currentMousePositionInfo.hitSomething)
					{
						Vector3 newGhostPos = makeValidPreviewPosition(currentMousePositionInfo.hitPosition);

						// A zero previous position means the ghost was never placed, so it jumps
						// straight to the target instead of sliding in from the origin.
						if (prevGhostPos == Vector3.zero && moveGhostToPreviewPosition)
						{
							ghost.transform.position = newGhostPos;
						}

						ghostVelocity += (ghost.transform.position - newGhostPos)*acceleration;
						ghostPos = newGhostPos;
						
					}
				}
				
				if (useFixedGhostHeight)
				{
					ghostPos.y = fixedGhostHeight;
				}
				
				// Called whenever repositioning is allowed and the mouse is up, even if the target
				// did not move.
				onNewGhostTargetPosition(ghostPos);
			}
		}
		else
		{
			// While pressed, the mouse is projected onto a horizontal plane through the press
			// point to measure the drag.
			Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			Plane mousePlane = new Plane(Vector3.up, mouseDownWorldPosition);

			float rayDistanceToPlane = 0;
			if (mousePlane.Raycast(mouseRay, out rayDistanceToPlane))
			{
				Vector3 mousePointOnPlane = mouseRay.GetPoint(rayDistanceToPlane);

				Vector3 dragDelta = mousePointOnPlane - mouseDownWorldPosition;
				dragDelta.y = 0;
				
				// Past the threshold, the drag snaps to its dominant axis and becomes a unit
				// vector. Example: (0.8, 0, -0.3) becomes (1, 0, 0). Auto-rotation is switched off
				// for this press.
				if (dragDelta.magnitude >= clickDragThreshold)
				{
					//is actually a click drag
					if (Mathf.Abs(dragDelta.x) > Mathf.Abs(dragDelta.z))
					{
						dragDelta.z = 0;
					}else
					{
						dragDelta.x = 0;
					}

					dragDelta.Normalize();
					
					dontAutoRotate = true;

					// The handed-over point lies on a plane at the ghost's height, not at the
					// press point's height.
					mousePlane = new Plane(Vector3.up, ghostPos);
					mousePlane.Raycast(mouseRay, out rayDistanceToPlane);
					handleClickDrag(mouseRay.GetPoint(rayDistanceToPlane), dragDelta);
				}
			}
		}

		if (checkIsMouseDown())
		{
			// A press over UI is cancelled and the rest of this frame is skipped.
			if(UIUtility.isMouseOverUIElement())
			{
				setMouseDown(false);
				return;
			}
			
			BuilderMousePositionInfo hitInfo = getHitInfo(Input.mousePosition);
			mouseDownWorldPosition = hitInfo.hitPosition;
			
			buildStartWorldHitPosition = mouseDownWorldPosition;

			clickedOnPath = hitInfo.hitLayerMask != LayerMasks.TERRAIN;
			
			setMouseDown(true);
		}

		if (moveGhostToPreviewPosition)
		{
			// Smoothed follow toward the target raised by the ghost offset; the factor 14 times
			// real frame time ignores game time scale.
			Vector3 finalGhostPos = ghostPos + Vector3.up*getGhostOffsetY();
			ghost.transform.position = Vector3.Lerp(ghost.transform.position, finalGhostPos,
				Time.unscaledDeltaTime * 14);

			Vector3 hoverGhostPos = ghost.transform.position;
			// Hover bobbing replaces the height with a sine of ghostPulse, only when both hover
			// range and offset are non-zero.
			if (getGhostHoverRange() != 0 && getGhostOffsetY() != 0)
			{
				hoverGhostPos.y = finalGhostPos.y + Mathf.Sin(ghostPulse / 2) * getGhostHoverRange();
			}

			ghost.transform.position = hoverGhostPos;

			ghostForwardRotation = Quaternion.Lerp(ghostForwardRotation, Quaternion.LookRotation(forward),
				Time.unscaledDeltaTime * 20);
			
			// The tilt turns world up toward velocity plus up, so a lagging ghost leans along its
			// motion.
			ghostRotation = Quaternion.FromToRotation(Vector3.up, ghostVelocity + Vector3.up) * ghostForwardRotation;
			
			ghostVelocity *= drag;

			ghost.transform.rotation = ghostRotation;

			if (ghostBuildVolume != null)
			{
				ghostBuildVolume.position = ghostPos;
				ghostBuildVolume.forward = forward;
			}
		}

		if (!dontAutoRotate)
		{
			Vector3 autoRotation = getAutoRotation();
			
			// Auto-rotation applies only after a passing check, for a non-zero direction that
			// differs from forward; a dot below 0.9 means more than about 25.8 degrees apart.
			if (canBuild.result && autoRotation != Vector3.zero && Vector3.Dot(autoRotation, forward) < .9f)
			{
				forward = autoRotation.normalized;
				onRotationChanged();
			}
		}

		Vector3 oldPos = ghost.transform.position;
		Quaternion oldRot = ghost.transform.rotation;
		
		// The ghost is moved to its exact target for the checks below, so they judge the logical
		// placement rather than the animated one; the smoothed transform is put back at the end.
		ghost.transform.position = ghostPos;
		ghost.transform.rotation = Quaternion.LookRotation(forward);

		BuildableObject.CanBuild oldCanBuild = canBuild;
		
		//check changes
		bool changed = ghostPos != prevGhostPos || forward != prevForward;
		if (changed)
		{
			if (!ghost.gameObject.activeSelf)
			{
				// Re-shows a ghost that was hidden after a build in multi-build mode.
				ghost.gameObject.SetActive(true);
				ghostChanged = true;
			}
			onGhostTargetPositionChanged();
		}

		// The per-piece cache is cleared so every piece is checked again. Underground mode is
		// updated at once while changing height, and otherwise after 0.1 real seconds, restarted
		// on each change.
		if (changed || ghostChanged || Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
		{
			builtObjectsCanBuildCache.Clear();
			canBuild = canBuildAt();

			if (changeHeight)
			{
				checkEnableUndergroundMode();
			}else
			{
				checkEnableUndergroundModeDelayed();
			}

			updatePriceTag();
		}
		
		// The indicator is rebuilt when the result's equivalence changes, when none exists, or
		// when the ghost changed.
		if (!canBuild.isEquivalent(oldCanBuild) || buildIndicator == null || ghostChanged)
		{
			destroyBuildIndicator();

			if (!canBuild.result)
			{
				instantiateNoBuildIndicator();
			}
			else
			{
				instantiateBuildIndicator();
			}
		}

		if (multiObjectBuildType == MultiObjectBuildType.DONT_BUILD_IF_ONE_OBJECT_FAILS)
		{
			if (ghost.gameObject.activeSelf)
			{
				if (!canBuild.isEquivalent(oldCanBuild) || ghostChanged)
				{
					clearGhostMaterial();

					Material ghostMaterial;
					// Failure wins over removesObjects, which wins over the normal material; all
					// preview pieces get the same one.
					if (!canBuild.result)
					{
						ghostMaterial = ghostCantBuildMaterial;
					}
					else if (canBuild.removesObjects)
					{
						ghostMaterial = ghostIntersectMaterial;
					}
					else
					{
						ghostMaterial = this.ghostMaterial;
					}

					for (int i = 0; i < actualBuiltObjects.Count; i++)
					{
						BuildableObject bObject = actualBuiltObjects[i];
						
						turnIntoGhostMaterial(bObject.transform, ghostMaterial);
					}
				}
			}
		}

		ghostChanged = false;
		
		if (buildIndicator != null && moveGhostToPreviewPosition)
		{
			// The indicator sits 0.05 above the target, at its exact height without hover.
			buildIndicator.transform.position = ghostPos + Vector3.up*0.05f;
			setBuildIndicatorForward();
		}

		if (checkIsMouseUp())
		{
			// A release builds only if the press began with this builder.
			if (!mouseDown)
			{
				return;
			}

			if (dontBuildDuringThisClick)
			{
				setMouseDown(false);
				return;
			}

			// The local result shadows the field and is only used for this build attempt.
			BuildableObject.CanBuild canBuild = canBuildAt();
			if (canBuild.result)
			{
				onBuild();
				
				// When placement removes objects, every preview piece destroys what it collides
				// with before the real objects are made.
				if (canBuild.removesObjects)
				{
					foreach (BuildableObject bObject in actualBuiltObjects)
					{
						bObject.destructCollidingObjects();
					}
				}

				// The build position is snapped again with the build rule, which can differ from
				// the preview rule in subclasses.
				Vector3 pos = makeValidBuildPosition(ghostPos);

				var builtObjectInstances = new List<BuildableObject>();
				
				foreach (BuildableObject bObject in build(pos))
				{
					if (bObject != null)
					{
						builtObjectInstances.Add(bObject);

						handleOnBuild(bObject, pos);
						onAfterBuild(bObject);
					
						InternalEventManager.Instance.RaiseOnObjectBuilt(bObject);
					}
				}
				
				onAfterBuild(builtObjectInstances);
				
				if (onlyBuildOne)
				{
					// The tag floats away and is detached so Kill does not destroy it; the builder
					// itself is destroyed when the spawn animation finishes.
					if (priceTag != null)
					{
						priceTag.floatAwayFast();
						priceTag = null;
					}

					Kill();
				}
				else
				{
					// In multi-build mode the ghost hides and is flagged, and a floating copy of a
					// non-zero price label is shown while the original tag stays for the next
					// placement.
					ghostChanged = true;
					ghost.gameObject.SetActive(false);
					clearGhostMaterial();

					
					if (priceTag != null && !GameController.Instance.isInScenarioEditor && priceTag.money != 0)
					{
						MoneyLabel moneyLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
						moneyLabel.worldPosition = priceTag.worldPosition;
						moneyLabel.useWorldPosition = priceTag.useWorldPosition;
						moneyLabel.screenOffset = priceTag.screenOffset;
						moneyLabel.screenPosition = priceTag.screenPosition;
						moneyLabel.setMoney(priceTag.money);
						moneyLabel.floatAwayFast();
					}
					

				}
			}else
			{
				ErrorMessageController.showErrorMessage( canBuild.message);
				// Stopping first restarts the wobble instead of overlapping two runs.
				StopCoroutine("animateCantBuild");
				StartCoroutine("animateCantBuild");
			}

			setMouseDown(false);
		}
		
		// Puts the smoothed transform back after the checks and build.
		ghost.transform.position = oldPos;
		ghost.transform.rotation = oldRot;
	}

	protected virtual bool checkIsMouseDown()
	{
		return Input.GetMouseButtonDown(0);
	}

	protected virtual bool checkIsMouseUp()
	{
		return Input.GetMouseButtonUp(0);
	}

	/// <summary>
	/// Activates the object, charges its cost as a negative construction transaction, clears the
	/// preview flags so it is saved, raises OnBuilt, registers the drop animation, then calls
	/// onBuild on its BuildableObject component.
	/// </summary>
	protected void handleOnBuild(BuildableObject builtObjectInstance, Vector3 buildPosition)
	{
		builtObjectInstance.gameObject.SetActive(true);

		gameController.park.parkInfo.moneyTransaction(
			-calculateBuildingCosts(builtObjectInstance), MonthlyTransactions.Transaction.CONSTRUCTION);

		builtObjectInstance.dontSerialize = false;
		builtObjectInstance.isPreview = false;
		
		if (OnBuilt != null)
		{
			OnBuilt(builtObjectInstance);		
		}
		
		startAnimateSpawn(builtObjectInstance);
		
		
		BuildableObject buildableObject = builtObjectInstance.GetComponent<BuildableObject>();
		
		if (buildableObject != null)
		{
			buildableObject.onBuild();
		}
	}


	protected virtual void onAfterBuild(BuildableObject builtObjectInstance) {}

	protected virtual void onAfterBuild(List<BuildableObject> builtObjectInstances) {}

	/// <summary>
	/// Called only when target position or facing changed; lets each preview piece react to its new
	/// placement.
	/// </summary>
	protected virtual void onGhostTargetPositionChanged() {
		foreach (BuildableObject bObject in actualBuiltObjects)
		{
			bObject.onPositionedForPreview();
		}
	}

	/// <summary>
	/// On release, clears the per-press flags so the next press can auto-rotate and build.
	/// </summary>
	protected override void onMouseDownChanged()
	{
		if (!mouseDown)
		{
			dontAutoRotate = false;
			dontBuildDuringThisClick = false;
		}
	}

	/// <summary>
	/// Turns forward by 90 degrees around Y. Example: (0, 0, -1) with direction 1 becomes (-1, 0,
	/// 0); normalizing stops drift from repeated turns.
	/// </summary>
	protected virtual void changeRotation(int direction)
	{
		int angle = direction * 90;
		
		forward = (Quaternion.AngleAxis(angle, Vector3.up)*forward);
		forward = forward.normalized;

		dontAutoRotate = true;
	}

	protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
	{
		return getHitInfo(mousePosition, hitLayerMask);
	}

	/// <summary>
	/// Each stage accepts only hits closer than the best so far, starting from the largest float.
	/// With fixed height, only a plane at that height is tested and the layer mask is ignored.
	/// </summary>
	protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
	{
		Ray ray = Camera.main.ScreenPointToRay(mousePosition);

		
		BuilderMousePositionInfo result;
		result = new BuilderMousePositionInfo();
		result.hitDistance = float.MaxValue;

		if (useFixedGhostHeight)
		{
			Plane fixedPlane = new Plane(Vector3.up, Vector3.up*fixedGhostHeight);
			
			if (fixedPlane.Raycast(ray, out result.hitDistance))
			{
				result.hitSomething = true;
				result.hitPosition = ray.GetPoint(result.hitDistance);
				result.hitNormal = Vector3.up;
			}

			return result;
		}
		
		if ((layerMask & LayerMasks.MOUSECOLLIDERS) != 0)
		{
			// Custom mouse colliders; unselectable objects and surfaces rejected by the hook are
			// skipped.
			MouseCollider.HitInfo[] uiHitInfo = MouseCollisions.Instance.raycastAll(ray, result.hitDistance);
			foreach (var hit in uiHitInfo)
			{
				if (hit.hitDistance < result.hitDistance)
				{
					IMouseSelectable mouseSelectable = hit.hitObject.GetComponentInParent<IMouseSelectable>();

					if(mouseSelectable != null && !mouseSelectable.canBeSelected())
						continue;
					
					if(!isValidMouseCollisionSurface(hit))
						continue;
					
					int hitLayerMask = 1 << (hit.hitObject.layer);

					result.hitSomething = true;
					result.hitObject = hit.hitObject;
					result.hitPosition = getModifiedSurfacePosition(hit.hitPosition);
					result.hitDistance = hit.hitDistance;
					result.hitNormal = hit.hitNormal;
					result.hitLayerMask = hitLayerMask;
				}
			}
		}
		
		
		if ((layerMask & ~LayerMasks.MOUSECOLLIDERS) != 0)
		{
			// first hit buildable objects
			if (gameController.park.isInUndergroundMode() && (layerMask & LayerMasks.TERRAIN) != 0)
			{
				int buildableObjectLayerMask = layerMask &~LayerMasks.TERRAIN;
				if (buildableObjectLayerMask != 0)
				{
					RaycastHit[] hitInfo = Physics.RaycastAll(ray, result.hitDistance, buildableObjectLayerMask);
					foreach (var hit in hitInfo)
					{
						if (hit.distance < result.hitDistance)
						{
							IMouseSelectable mouseSelectable =
								hit.collider.GetComponentInParent<IMouseSelectable>();

							if (mouseSelectable != null && !mouseSelectable.canBeSelected())
								continue;

							if (!isValidBuildCollisionSurface(hit))
								continue;

							int hitLayerMask = 1 << hit.collider.gameObject.layer;

							result.hitSomething = true;
							result.hitObject = hit.collider.gameObject;
							result.hitPosition = hit.point;
							result.hitDistance = hit.distance;
							result.hitNormal = hit.normal;
							result.hitLayerMask = hitLayerMask;
						}
					}
				}
			}
			
			// The full test, with terrain added, runs outside underground mode or when nothing was
			// picked; once something is hit, later hits must pass isValidBuildCollisionSurface.
			// RaycastAll returns hits unordered, so the loop keeps the nearest.
			if(!gameController.park.isInUndergroundMode() || !result.hitObject)
			{
				RaycastHit[] hitInfo =
					Physics.RaycastAll(ray, result.hitDistance, layerMask | LayerMasks.TERRAIN);// hit path as last
				foreach (var hit in hitInfo)
				{
					if (hit.distance < result.hitDistance)
					{
						IMouseSelectable mouseSelectable = hit.collider.GetComponentInParent<IMouseSelectable>();
						if (mouseSelectable != null && !mouseSelectable.canBeSelected())
							continue;

						//when path hit skip if other objects where hit
						if (result.hitObject && !isValidBuildCollisionSurface(hit))
							continue;

						int hitLayerMask = 1 << hit.collider.gameObject.layer;

						result.hitSomething = true;
						result.hitObject = hit.collider.gameObject;
						result.hitPosition = hit.point;
						result.hitDistance = hit.distance;
						result.hitNormal = hit.normal;
						result.hitLayerMask = hitLayerMask;
					}
				}
			}
			
			// A water hit, when this builder's mask is not exactly water, rounds the height up to
			// a 0.5 step. Example: 2.3 becomes 2.5.
			if (result.hitLayerMask == LayerMasks.WATER && hitLayerMask != LayerMasks.WATER)
			{
				result.hitPosition.y = MathUtility.ceilToNearest(result.hitPosition.y, .5f);
			}
		}

		return result;
	}

	protected virtual bool isValidMouseCollisionSurface(MouseCollider.HitInfo hitInfo)
	{
		return true;
	}
	
	protected virtual bool isValidBuildCollisionSurface(RaycastHit hitInfo)
	{
		return true;
	}

	protected virtual Vector3 getModifiedSurfacePosition(Vector3 surfacePosition)
	{
		return surfacePosition;
	}

	/// <summary>
	/// Unregisters onEscapeBuilding, then destroys ghost, indicator, blueprint renderer, height
	/// marker and price tag.
	/// </summary>
	protected virtual void Kill()
	{	
		EscapeHierarchy.Instance.remove(onEscapeBuilding);
		
		destroyGhost();
		
		destroyBuildIndicator();

		if (blueprintRenderer != null)
		{
			Destroy(blueprintRenderer.gameObject);
		}

		if (builderHeightMarker != null)
		{
			Destroy(builderHeightMarker.gameObject);
		}

		if (priceTag != null)
		{
			Destroy(priceTag.gameObject);
			priceTag = null;
		}
	}

	/// <summary>
	/// Pieces are killed before the ghost is destroyed, and the pending underground check, which
	/// reads the ghost, is stopped.
	/// </summary>
	protected void destroyGhost()
	{
		clearGhost();

		if (checkEnableUndergroundModeDelayedCoroutine != null)
		{
			StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
		}		
		
		if (ghost != null)
		{
			Destroy(ghost);
		}	
	}

	protected void clearGhost()
	{
		if (ghost != null)
		{
			foreach (BuildableObject bo in ghost.GetComponentsInChildren<BuildableObject>())
			{
				bo.Kill();
			}
		}
		
		actualBuiltObjects.Clear();
	}

	protected virtual void destroyBuildIndicator()
	{
		Destroy(buildIndicator);
	}
	
	protected virtual void setBuildIndicatorForward()
	{
		buildIndicator.transform.forward = forward;
	}

	/// <summary>
	/// Preview and build positions share one rule unless a subclass overrides this.
	/// </summary>
	protected virtual Vector3 makeValidPreviewPosition(Vector3 position)
	{
		return makeValidBuildPosition(position);
	}

	protected virtual Vector3 makeValidBuildPosition(Vector3 position)
	{
		// Only the height is snapped; X and Z pass through.
		position.y = getRoundedHeight(position.y);
		return position;
	}

	protected virtual void onBuild()
	{
		EventManager.Instance.RaiseOnBuildableObjectBuilt(builtObjectGO);
	}

	public virtual float calculateBuildingCosts(BuildableObject builtObject)
	{
		return builtObject.getRealPrice();
	}

	/// <summary>
	/// Debounces the underground check by cancelling any pending run before starting a new one.
	/// </summary>
	private void checkEnableUndergroundModeDelayed()
	{
		if (checkEnableUndergroundModeDelayedCoroutine != null)
		{
			StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
		}

		checkEnableUndergroundModeDelayedCoroutine = StartCoroutine(checkEnableUndergroundModeDelayedCoroutineImpl());
	}

	private IEnumerator checkEnableUndergroundModeDelayedCoroutineImpl()
	{
		yield return new WaitForSecondsRealtime(.1f);
		checkEnableUndergroundMode();
	}

	/// <summary>
	/// Uses the exact target transform and only switches underground view when the last check
	/// passed.
	/// </summary>
	protected virtual void checkEnableUndergroundMode()
	{
		Vector3 oldPos = ghost.transform.position;
		Quaternion oldRot = ghost.transform.rotation;

		ghost.transform.position = ghostPos;
		ghost.transform.rotation = Quaternion.LookRotation(forward);

		if (canBuild.result)
		{
			if (isUnderground())
			{
				gameController.park.forceEnableUndergroundMode();
			}
			else
			{
				gameController.park.forceDisableUndergroundMode();
			}
		}

		ghost.transform.position = oldPos;
		ghost.transform.rotation = oldRot;
	}

	/// <summary>
	/// Starts as passing and merges each piece's cached result. In the default mode the loop stops
	/// at the first failure; in the other mode failing pieces are tinted and skipped. The total
	/// cost is then checked against park funds. Example: three pieces at 10 with one failing checks
	/// 20.
	/// </summary>
	protected virtual BuildableObject.CanBuild canBuildAt()
	{
		BuildableObject.CanBuild result;
		result = new BuildableObject.CanBuild();
		result.result = true;
	
		if (multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
		{
			clearGhostMaterial();
		}
		
		for (int i = 0; i < actualBuiltObjects.Count; i++)
		{
			BuildableObject bObject = actualBuiltObjects[i];
			
			BuildableObject.CanBuild canBuildPiece = getBuiltObjectCanBuildCached(bObject);
			
			if (multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
			{
				if (!canBuildPiece.result)
				{
					turnIntoGhostMaterial(bObject.transform, ghostCantBuildMaterial);
				}else
				{
					if (canBuildPiece.removesObjects)
					{
						turnIntoGhostMaterial(bObject.transform, ghostIntersectMaterial);
					}else
					{
						turnIntoGhostMaterial(bObject.transform, ghostMaterial);
					}
				}
			}
			
			if (!canBuildPiece.result && multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
			{
				continue;
			}
			
			result.merge(canBuildPiece);
			
			if (!result.result)
			{
				break;
			}
		}

		if (result.result && !GameController.Instance.park.parkInfo.mayDoPurchase(calculateTotalBuildingCosts()))
		{
			result.result = false;
			result.message = GlobalStrings.NOT_ENOUGH_MONEY;
		}
		
		return result;
	}

	/// <summary>
	/// Cleared in Update before each recompute, so each piece's canBuild runs at most once per
	/// recompute and is shared with the cost total.
	/// </summary>
	private Dictionary<BuildableObject, BuildableObject.CanBuild> builtObjectsCanBuildCache = new Dictionary<BuildableObject, BuildableObject.CanBuild>();
	private BuildableObject.CanBuild getBuiltObjectCanBuildCached(BuildableObject builtObject)
	{
		if (!builtObjectsCanBuildCache.ContainsKey(builtObject))
		{
			builtObjectsCanBuildCache.Add(builtObject, builtObject.canBuild());
		}
		
		return builtObjectsCanBuildCache[builtObject];
	}

	/// <summary>
	/// True if any preview piece needs the underground view.
	/// </summary>
	protected virtual bool isUnderground()
	{
		for (int i = 0; i < actualBuiltObjects.Count; i++)
		{
			if (actualBuiltObjects[i].needsUndergroundViewEnabled())
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Shows the cost as a negative amount; with several pieces the label follows the last one.
	/// </summary>
	protected virtual void updatePriceTag()
	{
		float costs = calculateTotalBuildingCosts();
		
		Vector3 pos = ghostPos;
		if (actualBuiltObjects.Count > 1)
		{
			pos = actualBuiltObjects[actualBuiltObjects.Count - 1].transform.position;
		}
		
		if (priceTag != null)
		{
			priceTag.setMoney(-costs);
			priceTag.worldPosition = pos;
		}
	}
	
	/// <summary>
	/// In non-failing mode, failing pieces are left out of the total.
	/// </summary>
	private float calculateTotalBuildingCosts()
	{
		float result = 0;
		
		for (int i = 0; i < actualBuiltObjects.Count; i++)
		{
			if (multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
			{
				if (!getBuiltObjectCanBuildCached(actualBuiltObjects[i]).result)
				{
					continue;
				}
			}
			
			result += calculateBuildingCosts(actualBuiltObjects[i]);
		}

		return result;
	}

	protected virtual void onNewGhostTargetPosition(Vector3 worldPosition) {}
	
	/// <summary>
	/// Waits for the object's OnStarted, then adds a DropAnimator using the ghost's vertical
	/// offset. When it finishes, shockwave, camera shake, dust and sound play; the this check uses
	/// Unity's destroyed-object test before destroying the builder.
	/// </summary>
	protected virtual void startAnimateSpawn(BuildableObject builtObjectInstance)
	{
		builtObjectInstance.OnStarted += (() =>
		{
			onSpawnAnimationStarted(builtObjectInstance);
			
			DropAnimator animator = builtObjectInstance.gameObject.AddComponent<DropAnimator>();
			animator.offsetY = getGhostOffsetY();
			animator.OnAnimationFinished += (() =>
			{
				ShockwaveController.Instance.addShockwave(builtObjectInstance.transform.position, getShockAmount(builtObjectInstance));
				GameController.Instance.cameraController.shake(.25f, getShakeAmount(builtObjectInstance));

				spawnDust(builtObjectInstance, builtObjectInstance.transform.position);
				playSpawnSound(builtObjectInstance);

				if (onlyBuildOne && this != null)
				{
                    Destroy(gameObject);
				}
			});
		});
	}

	/// <summary>
	/// Only stores the template; the ghost is built from it in Start.
	/// </summary>
	public virtual void setBuiltObject(BuildableObject builtObjectGO)
	{
		this.builtObjectGO = builtObjectGO;
	}

	/// <summary>
	/// Turns to the drag direction if it differs by more than about 25.8 degrees and blocks
	/// building on this release, then snaps the ghost and resets the drag origin to it.
	/// </summary>
	protected virtual void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
	{
		if (canManuallyRotate() && Vector3.Dot(forward, dragTo) < .9f)
		{
			forward = dragTo;	
			onRotationChanged();
			dontBuildDuringThisClick = true;
		}

		//cut to grid
		ghostPos = makeValidPreviewPosition(ghostPos);
		mouseDownWorldPosition = ghostPos;
	}

	protected virtual bool canManuallyRotate()
	{
		return true;
	}
	
	protected virtual bool canChangeHeight()
	{
		return getHeightChangeDelta() > 0;
	}
	
	protected virtual float getHeightChangeDelta()
	{
		return .5f;
	}
	
	protected virtual float getDefaultRoundToHeight()
	{
		return 0;
	}
	
	/// <summary>
	/// Rounds to the nearest multiple of the step. Example with 0.5: 1.3 times 2 rounds to 3,
	/// giving 1.5; 1.25 gives 2.5, which Mathf.RoundToInt rounds to the even 2, giving 1.0. A zero
	/// or negative step falls back to the default, else the height is returned unchanged.
	/// </summary>
	protected virtual float getRoundedHeight(float height)
	{
		float delta = getHeightChangeDelta();
		if (delta <= 0)
		{
			delta = getDefaultRoundToHeight();
			if (delta <= 0)
			{
				return height;
			}
		}

		float divider = 1 / delta;
		return Mathf.RoundToInt(height * divider) / divider;
	}
	
	protected virtual bool forceUseHeightMarker()
	{
		return false;
	}
	
	protected virtual bool forceDontUseHeightMarker()
	{
		return false;
	}

	protected virtual bool usesBlueprintRenderer()
	{
		return false;
	}

	protected virtual float getShockAmount(BuildableObject builtObjectInstance)
	{
		return .3f;
	}

	protected virtual float getShakeAmount(BuildableObject builtObjectInstance)
	{
		return .03f;
	}

	protected virtual float getGhostOffsetY()
	{
		return .2f;
	}

	protected virtual float getGhostHoverRange()
	{
		return .03f;
	}

	protected virtual void onSpawnAnimationStarted(BuildableObject builtObjectInstance) {}

	protected virtual void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
	{
		GameObject g = Instantiate(plopParticlesGO);
		g.transform.position = position;
	}
	
	/// <summary>
	/// Sets both target and smoothed rotation, so the ghost turns without an animation.
	/// </summary>
	public void snapRotation(Vector3 forward)
	{
		this.forward = forward;
		ghostForwardRotation = Quaternion.LookRotation(forward);
		if (ghost != null)
		{
			ghost.transform.forward = forward;
		}
	}
	
	public void setFixedGhostHeightIfRaised(Vector3 position)
	{
		if(!canChangeHeight()) return;
		
		// Fixes the height only when the point is more than half a step off the terrain. Example
		// with step 0.5: 0.3 above exceeds 0.25.
		if (Mathf.Abs(position.y - gameController.park.getHeightAt(position)) > getHeightChangeDelta() / 2)
		{
			setFixedGhostHeight(position.y);
		}
	}

	public void setFixedGhostHeight(float ghostHeight)
	{
		useFixedGhostHeight = true;
		fixedGhostHeight = ghostHeight;
		hasFixedGhostHeight = true;
	}

	/// <summary>
	/// Runs about a third of a real second, swinging yaw by up to 10 degrees through two full sine
	/// cycles, then restores ghostRotation.
	/// </summary>
	private IEnumerator animateCantBuild()
	{
		ScriptableSingleton<SoundAssetManager>.Instance.buildError.play2D();
		for (float t = 0; t < 1;)
		{
			t += Time.unscaledDeltaTime * 3;
			Vector3 rot = ghostRotation.eulerAngles;
				
			rot.y = ghostRotation.eulerAngles.y + Mathf.Sin(2 * t * 2 * Mathf.PI)*10;
			ghost.transform.eulerAngles = rot;
			yield return null;
		}
		ghost.transform.rotation = ghostRotation;
	}

	protected virtual void playSpawnSound(BuildableObject builtObject)
	{
		if (!builtObject.spawnSound.isUnset()) {
			builtObject.spawnSound.play2D ();
		} else {
			defaultSpawnSound.play2D ();
		}
	}

	protected virtual void onRotationChanged()
	{
		if (turnSound != null) {
			turnSound.play2D();
		}
	}

	/// <summary>
	/// Reads the template's CustomSize; without one nothing happens.
	/// </summary>
	private void changeSize(float sizeDelta)
	{
		CustomSize customSize = builtObjectGO.GetComponent<CustomSize>();
		if (customSize != null)
		{
			setSize(customSize.getValue() + sizeDelta);
		}
	}

	/// <summary>
	/// Colors go to the template and to the ghost's copy so the preview matches later builds.
	/// </summary>
	public void setColors(Color[] colors)
	{
		CustomColors customColors = builtObjectGO.GetComponent<CustomColors>();
		if (customColors != null)
		{
			customColors.setColors(colors);
			if (ghost != null)
			{
				ghost.GetComponentInChildren<CustomColors>().setColors(colors);
			}
		}
	}

	/// <summary>
	/// Clamps to the component's range. Example: min 0.5, max 2, request 2.5 gives 2. Flagging
	/// ghostChanged refreshes the check and materials next frame.
	/// </summary>
	public void setSize(float size)
	{
		CustomSize customSize = builtObjectGO.GetComponent<CustomSize>();
		if (customSize != null)
		{
			float newSize = Mathf.Clamp(size, customSize.minSize, customSize.maxSize);
			customSize.setValue(newSize);

			if (ghost != null)
			{
				ghost.GetComponentInChildren<CustomSize>().setValue(newSize);
			}

			ghostChanged = true;
		}
	}
}
