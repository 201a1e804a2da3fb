/*
 * Mouse tool that keeps a list of selected objects, picking either the object under the cursor or
 * every object inside a tile-aligned box. In individual mode, holding the left button adds and
 * holding the right button removes each root object the cursor passes over. Box mode is a
 * three-step state machine: place the start corner, which the height key can raise; drag the flat
 * rectangle; then drag its height. The final release boxcasts that volume and adds or removes each
 * hit depending on the button. Selection changes raise OnAddedSelectedObject and
 * OnRemovedSelectedObject. The box-mode marker objects are built when box mode is entered and
 * destroyed when it is left or the tool is removed.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using Input = UnityEngine.Input;

public class ObjectSelectionTool : AbstractMouseTool, IMouseToolTicked
{
    #region Public fields

    /// <summary>
    /// Tested against the object actually hit, before it is replaced by its root; null accepts
    /// everything.
    /// </summary>
    public ObjectFilter objectFilter;
    /// <summary>
    /// When true, removing the tool deselects everything, raising one removal event per object.
    /// </summary>
    public bool deselectOnRemove = true;

    #endregion

    #region Fields

    /// <summary>
    /// Defaults to SELECTION_INDIVIDUAL, the first enum value, until setMode changes it.
    /// </summary>
    private Mode mode;
    private RectangleSelectionState rectangleSelectionState;
    /// <summary>
    /// Holds root objects only, each at most once.
    /// </summary>
    private List<SerializedMonoBehaviour> selectedObjects = new List<SerializedMonoBehaviour>();

    // Selection marker
    private GameObject selectionMarker;
    /// <summary>
    /// selectionCube and selectionOutline are children of selectionMarker: the marker is moved to
    /// the box centre and the children are scaled to the box size.
    /// </summary>
    private GameObject selectionCube;
    private WireCube selectionOutline;
    /// <summary>
    /// Tile-rounded terrain point under the cursor when the button went down in PLACE_START;
    /// dragging off this tile starts the rectangle here.
    /// </summary>
    private Vector3 rectangleSelectionPlaceStartDragMouseDown;
    /// <summary>
    /// Anchor corner of a started rectangle; the horizontal drag plane passes through it, raised by
    /// both offsets.
    /// </summary>
    private Vector3 mouseDownWorldPosition;
    /// <summary>
    /// The moving corner: it follows the terrain in PLACE_START, the drag plane in DRAG_FLAT, and
    /// only the plane's height in DRAG_HEIGHT.
    /// </summary>
    private Vector3 currentMouseWorldPosition;
    private bool mouseDown;

    // Height changing
    private bool changeHeight;
    /// <summary>
    /// Point the vertical mouse movement is measured from, with the current offset subtracted so an
    /// adjustment continues from the present height.
    /// </summary>
    private Vector3 changeHeightStartWorldPosition;
    /// <summary>
    /// Only y is used: the raise of the start corner. It survives finished selections, unlike
    /// endPositionOffset.
    /// </summary>
    private Vector3 startPositionOffset;
    /// <summary>
    /// Only y is used: extra height added in DRAG_HEIGHT, cleared when a selection finishes or is
    /// escaped.
    /// </summary>
    private Vector3 endPositionOffset;
    private BuilderHeightMarker heightMarkerStart;
    private BuilderHeightMarker heightMarkerEnd;
    /// <summary>
    /// Together with changeHeightStartTime, tells a quick tap of the height key from a real
    /// adjustment.
    /// </summary>
    private bool didChangeHeight;
    private float changeHeightStartTime;

    #endregion

    #region Public Event Handling

    public event OnAddedSelectedObjectHandler OnAddedSelectedObject;
    public event OnRemovedSelectedObjectHandler OnRemovedSelectedObject;

    #endregion

    public virtual void tick()
    {
        if (mode == Mode.SELECTION_INDIVIDUAL)
            handleIndividualObjectSelection();
        else if (mode == Mode.SELECTION_BOX)
            handleRectangleObjectSelection();
    }


    private void handleIndividualObjectSelection()
    {
        // Releases are checked before presses; a press over unusable screen space never sets
        // mouseDown.
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            mouseDown = false;

        if (UIUtility.isMouseUsable() && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
            mouseDown = true;

        if (!mouseDown)
            return;

        bool left = Input.GetMouseButton(0);
        bool right = Input.GetMouseButton(1);

        // Every tick while a button is held, the object under the cursor is picked again, so
        // sweeping the cursor selects or deselects many objects; addSelectedObject ignores objects
        // already selected.
        if (left || right)
        {
            Utility.ObjectBelowMouseInfo info = Utility.getObjectBelowMouse<SerializedMonoBehaviour>();
            SerializedMonoBehaviour selectedObject = info.hitObject as SerializedMonoBehaviour;

            if (selectedObject != null)
            {
                if (this.objectFilter == null || this.objectFilter.Invoke(selectedObject))
                {
                    // The filter sees the hit part, but the root is what gets stored, so different
                    // parts of one object map to the same entry.
                    if (left)
                        this.addSelectedObject(selectedObject.getRootObject());
                    else
                        this.removeSelectedObject(selectedObject.getRootObject());
                }
            }
        }
    }

    /// <summary>
    /// Each tick runs in this order: input-driven state changes, then height adjustment, then
    /// tracking of the moving corner, then snapping and marker placement, and finally, on a release
    /// in DRAG_HEIGHT, the selection itself.
    /// </summary>
    private void handleRectangleObjectSelection()
    {
        // Do state changes and handle mouse up / mouse down
        bool usableMouse = UIUtility.isMouseUsable();
        if (usableMouse)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                mouseDown = true;

                if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
                {
                    BuilderMousePositionInfo placeInfo = this.getHitInfo(Input.mousePosition);
                    if (placeInfo.hitSomething)
                    {
                        // Rounded to a tile so the drag check below compares whole tiles rather
                        // than cursor jitter.
                        rectangleSelectionPlaceStartDragMouseDown = placeInfo.hitPosition.RoundToTile();
                    }
                }
            }


            if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
            {
                if (InputManager.getKeyDown("BuildingChangeHeight"))
                {
                    changeHeight = true;

                    BuilderMousePositionInfo placeInfo = this.getHitInfo(Input.mousePosition);
                    if (placeInfo.hitSomething)
                    {
                        // Subtracting the current offset makes the new measurement continue from
                        // the existing raise instead of jumping back to zero.
                        changeHeightStartWorldPosition = placeInfo.hitPosition - startPositionOffset;
                    }

                    didChangeHeight = false;
                    changeHeightStartTime = Time.time;
                }
                else if (InputManager.getKeyUp("BuildingChangeHeight"))
                {
                    changeHeight = false;

                    // A tap shorter than one second that changed nothing resets the start raise to
                    // zero.
                    if (!didChangeHeight && (Time.time - changeHeightStartTime) < 1.0f) // Less than 1 second
                    {
                        startPositionOffset.y = 0;
                    }
                }
            }


            if (mouseDown && rectangleSelectionState == RectangleSelectionState.PLACE_START)
            {
                BuilderMousePositionInfo placeInfo = this.getHitInfo(Input.mousePosition);
                if (placeInfo.hitSomething)
                {
                    Vector3 newPosition = placeInfo.hitPosition.RoundToTile();
                    // Only x and z are compared; once the held cursor leaves the starting tile,
                    // the rectangle begins at that tile.
                    if (newPosition.x != rectangleSelectionPlaceStartDragMouseDown.x ||
                        newPosition.z != rectangleSelectionPlaceStartDragMouseDown.z)
                    {
                        rectangleSelectionStart(rectangleSelectionPlaceStartDragMouseDown);
                    }
                }
            }


            // A click on one tile starts the rectangle at the release point, and a release after
            // the flat drag moves on to height adjustment. Both return early, so the same release
            // cannot also finish the selection further down.
            if (mouseDown && (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)))
            {
                BuilderMousePositionInfo placeInfo = this.getHitInfo(Input.mousePosition);
                if (placeInfo.hitSomething)
                {
                    if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
                    {
                        rectangleSelectionStart(placeInfo.hitPosition);
                        return;
                    }
                    else if (rectangleSelectionState == RectangleSelectionState.DRAG_FLAT)
                    {
                        rectangleSelectionState = RectangleSelectionState.DRAG_HEIGHT;

                        changeHeight = true;

                        // Hitting the horizontal plane at the current corner height and
                        // subtracting endPositionOffset gives the baseline, so the height drag
                        // starts from the present offset.
                        Plane plane = new Plane(Vector3.up,
                            mouseDownWorldPosition + startPositionOffset + endPositionOffset);
                        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
                        float dist;
                        if (plane.Raycast(mouseRay, out dist))
                        {
                            changeHeightStartWorldPosition = mouseRay.GetPoint(dist) - endPositionOffset;
                        }
                        return;
                    }
                }
            }
        }

        if (changeHeight)
        {
            float changeHeightDelta = 1;

            Vector3 changeHeightStartScreenPosition =
                Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition);
            // Pixels per step are the projected screen length of one world unit upward at the
            // baseline, but at least 20 px, so even a distant view needs a usable mouse movement
            // per step.
            float pixelsPerChangeUnit =
                Mathf.Max(20,
                    Vector3.Distance(
                        Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition + Vector3.up * changeHeightDelta),
                        changeHeightStartScreenPosition));

            // Example: if one unit projects to 50 px and the mouse is 130 px above the baseline,
            // 130/50 = 2.6 rounds to 3. If it projects to 10 px, the 20 px minimum applies and 125
            // px gives 6.25, rounded to 6. Moving below the baseline gives negative values.
            float newChangeHeightValue = Mathf.RoundToInt((Input.mousePosition.y - changeHeightStartScreenPosition.y) / pixelsPerChangeUnit) * changeHeightDelta;

            // The same value drives the start raise while placing and the end offset while
            // dragging height; didChangeHeight records any real change for the tap test.
            if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
            {
                if (!startPositionOffset.y.Equals(newChangeHeightValue))
                {
                    didChangeHeight = true;
                }
                this.startPositionOffset.y = newChangeHeightValue;
            }
            else if (rectangleSelectionState == RectangleSelectionState.DRAG_HEIGHT)
            {
                if (!endPositionOffset.y.Equals(newChangeHeightValue))
                {
                    didChangeHeight = true;
                }
                this.endPositionOffset.y = newChangeHeightValue;
            }
        }

        if (rectangleSelectionState != RectangleSelectionState.PLACE_START)
        {
            // A started rectangle projects the cursor onto a horizontal plane at corner height
            // rather than onto the terrain, so the ground under the cursor does not shift the
            // corner.
            Plane plane = new Plane(Vector3.up, mouseDownWorldPosition + startPositionOffset + endPositionOffset);
            Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            float dist;
            if (plane.Raycast(mouseRay, out dist))
            {
                Vector3 hitPoint = mouseRay.GetPoint(dist);
                // In DRAG_HEIGHT, x and z stay where the flat drag left them, and only the height
                // follows the plane, which the offsets have raised.
                if (rectangleSelectionState == RectangleSelectionState.DRAG_HEIGHT)
                {
                    currentMouseWorldPosition.y = hitPoint.y;
                }
                else
                {
                    currentMouseWorldPosition = hitPoint;
                }
            }
        }
        else
        {
            // While the height key is held, the preview stays put, so vertical mouse movement
            // changes height instead of moving it.
            if (!changeHeight)
            {
                BuilderMousePositionInfo currentMouseInfo = this.getHitInfo(Input.mousePosition);
                if (currentMouseInfo.hitSomething)
                {
                    currentMouseWorldPosition = currentMouseInfo.hitPosition;
                }
            }
        }


        Vector3 start = mouseDownWorldPosition + startPositionOffset;
        Vector3 end = currentMouseWorldPosition;

        // Before a start is placed, the box is a single-tile preview at the cursor, lifted by the
        // start raise.
        if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
        {
            start = currentMouseWorldPosition + startPositionOffset;
            end = currentMouseWorldPosition + startPositionOffset;
        }

        // The 0.0001 nudge keeps a coordinate such as 2.99999 from flooring to 2; y snaps to the
        // terrain step height.
        Vector3 start2 = new Vector3(Mathf.FloorToInt(start.x + 0.0001f),
            start.y.roundToNearest(LandPatch.TERRAIN_STEP_HEIGHT), Mathf.FloorToInt(start.z + 0.0001f));
        Vector3 end2 = new Vector3(Mathf.FloorToInt(end.x + 0.0001f), end.y.roundToNearest(LandPatch.TERRAIN_STEP_HEIGHT),
            Mathf.FloorToInt(end.z + 0.0001f));

        // Compute selection values
        Vector3 min = Vector3.Min(start2, end2);
        Vector3 max = Vector3.Max(start2, end2);
        // Adding one makes the size include both end tiles. Example: corners (2,0,5) and (4,0,3)
        // give min (2,0,3), max (4,0,5), size (3,1,3) and centre (3.5,0.5,4.5).
        Vector3 size = max - min + Vector3.one;
        Vector3 position = min + (max - min) / 2 + Vector3.one / 2;

        // Update selection markers
        this.selectionCube.transform.localScale = size;
        this.selectionOutline.setSize(size);
        this.selectionMarker.transform.position = position;
        this.heightMarkerStart.transform.position = min + new Vector3(0.5f, 0, 0.5f);
        this.heightMarkerEnd.transform.position = max + new Vector3(0.5f, 0, 0.5f);
        // When both corners snap to the same cell, the end marker would sit on the start marker,
        // so it is hidden.
        this.heightMarkerEnd.gameObject.SetActive(min != max);

        if (usableMouse && rectangleSelectionState == RectangleSelectionState.DRAG_HEIGHT)
        {
            // Only a release in DRAG_HEIGHT finishes the selection; a left release adds and any
            // other release removes.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                mouseDown = false;
                changeHeight = false;
                rectangleSelectionState = RectangleSelectionState.PLACE_START;

                // The escape handler pushed by rectangleSelectionStart is removed here, since the
                // box is finished.
                EscapeHierarchy.Instance.remove(onEscapeRectangleMode);
                this.selectionCube.transform.localScale = Vector3.one;
                this.selectionOutline.setSize(Vector3.one);

                // Shrinking the box by 0.01 horizontally and lowering its top by 0.005 keeps
                // colliders that only touch its side or top faces out of the cast. Setting max
                // leaves min unchanged.
                Bounds bounds = new Bounds(position, size - new Vector3(0.01f, 0, 0.01f));
                Vector3 boundsMax = bounds.max;
                boundsMax.y -= 0.005f;
                bounds.max = boundsMax;

                foreach (MouseCollider.HitInfo hitInfo in MouseCollisions.Instance.boxcastAll(bounds))
                {
                    // Hits may be child colliders, so the owning SerializedMonoBehaviour is looked
                    // up the hierarchy; hits without one are skipped.
                    SerializedMonoBehaviour selectedObject =
                        hitInfo.hitObject.GetComponentInParent<SerializedMonoBehaviour>();
                    if (selectedObject == null)
                        continue;

                    if (this.objectFilter == null || this.objectFilter.Invoke(selectedObject))
                    {
                        if (Input.GetMouseButtonUp(0))
                            this.addSelectedObject(selectedObject.getRootObject());
                        else
                            this.removeSelectedObject(selectedObject.getRootObject());
                    }
                }

                // startPositionOffset is left as it is, so the next box starts at the same raise.
                endPositionOffset = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Moves to DRAG_FLAT with the given anchor and registers onEscapeRectangleMode, so escape can
    /// cancel the box.
    /// </summary>
    private void rectangleSelectionStart(Vector3 startPosition)
    {
        mouseDownWorldPosition = startPosition;
        rectangleSelectionState = RectangleSelectionState.DRAG_FLAT;
        EscapeHierarchy.Instance.push(onEscapeRectangleMode);
    }

    /// <summary>
    /// Cancels a started box back to PLACE_START, dropping the end height but keeping the start
    /// raise, and unregisters itself.
    /// </summary>
    private void onEscapeRectangleMode()
    {
        rectangleSelectionState = RectangleSelectionState.PLACE_START;
        mouseDown = false;
        endPositionOffset = Vector3.zero;
        changeHeight = false;

        EscapeHierarchy.Instance.remove(onEscapeRectangleMode);
    }

    /// <summary>
    /// Casts only against the terrain layer and keeps the nearest hit, because RaycastAll returns
    /// hits in no guaranteed order; hitSomething stays false when nothing is hit.
    /// </summary>
    protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(mousePosition);

        BuilderMousePositionInfo info;
        info = new BuilderMousePositionInfo();
        // Starting at MaxValue lets the first hit pass the distance test.
        info.hitDistance = Single.MaxValue;
        int terrainLayer = LayerMasks.ID_TERRAIN;

        foreach (RaycastHit hit in Physics.RaycastAll(mouseRay, Single.PositiveInfinity, 1 << terrainLayer))
        {
            if (hit.distance >= info.hitDistance)
                continue;

            int layerMask = 1 << hit.collider.gameObject.layer;
            info.hitSomething = true;
            info.hitObject = hit.collider.gameObject;
            info.hitPosition = hit.point;
            info.hitDistance = hit.distance;
            info.hitNormal = hit.normal;
            info.hitLayerMask = layerMask;
        }

        return info;
    }

    /// <summary>
    /// Setting the current mode again returns early, so markers and hints are not rebuilt.
    /// </summary>
    public void setMode(Mode mode)
    {
        if (this.mode == mode)
            return;

        this.mode = mode;
        this.onChangeMode();
    }

    /// <summary>
    /// Used by both mode switches and tool enabling. It sets the cursor and clears hints, then for
    /// box mode resets the state to PLACE_START and reactivates or builds the markers; for
    /// individual mode it destroys them.
    /// </summary>
    private void onChangeMode()
    {
        this.updateCursor();
        HintMessages.Instance.hideAll();

        if (mode == Mode.SELECTION_BOX)
        {
            rectangleSelectionState = RectangleSelectionState.PLACE_START;

            // Markers hidden by onMouseToolDisable are reused; they are only built when they do
            // not exist.
            if (selectionMarker != null)
            {
                this.selectionMarker.SetActive(true);
                this.selectionCube.transform.localScale = Vector3.one;
                this.selectionOutline.setSize(Vector3.one);
            }
            else
            {
                // Create selection marker
                this.selectionMarker = new GameObject("SelectionMarker");

                this.selectionCube = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectionCubeGO);
                this.selectionCube.transform.parent = selectionMarker.transform;

                this.selectionOutline = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectionOutlineGO);
                this.selectionOutline.transform.parent = this.selectionMarker.transform;
            }


            if (heightMarkerStart != null)
            {
                heightMarkerStart.gameObject.SetActive(true);
            }
            else
            {
                // Create height marker
                heightMarkerStart =
                    UnityEngine.Object.Instantiate(
                        ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                // Both height markers are children of selectionMarker; their positions are set
                // from min and max on each box-mode tick.
                this.heightMarkerStart.heightChangeDelta = LandPatch.TERRAIN_STEP_HEIGHT;
                this.heightMarkerStart.transform.position = Vector3.zero;
                this.heightMarkerStart.transform.parent = this.selectionMarker.transform;
            }

            if (heightMarkerEnd != null)
            {
                heightMarkerEnd.gameObject.SetActive(true);
            }
            else
            {
                // Create height marker
                heightMarkerEnd =
                    UnityEngine.Object.Instantiate(
                        ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                this.heightMarkerEnd.heightChangeDelta = LandPatch.TERRAIN_STEP_HEIGHT;
                this.heightMarkerEnd.transform.position = Vector3.zero;
                this.heightMarkerEnd.transform.parent = this.selectionMarker.transform;
            }

            HintMessages.Instance.setVisible("ObjectSelectionBox", true);
        }
        else
        {
            this.cleanupModeRectangle();
            HintMessages.Instance.setVisible("ObjectSelectionAdd", true);
            HintMessages.Instance.setVisible("ObjectSelectionRemove", true);
        }
    }

    /// <summary>
    /// Each field is set to null after Destroy, so the next switch to box mode builds fresh
    /// markers.
    /// </summary>
    private void cleanupModeRectangle()
    {
        if (this.selectionMarker != null)
        {
            UnityEngine.Object.Destroy(this.selectionMarker);
            this.selectionMarker = null;
        }

        if (this.heightMarkerStart != null)
        {
            UnityEngine.Object.Destroy(this.heightMarkerStart.gameObject);
            this.heightMarkerStart = null;
        }

        if (this.heightMarkerEnd != null)
        {
            UnityEngine.Object.Destroy(this.heightMarkerEnd.gameObject);
            this.heightMarkerEnd = null;
        }
    }

    private void updateCursor()
    {
        if (this.mode == Mode.SELECTION_INDIVIDUAL)
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.ADD_OBJECT);
        else if (this.mode == Mode.SELECTION_BOX)
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.RECTANGLE_SELECTION);
    }

    /// <summary>
    /// Raises OnAddedSelectedObject only for objects not already in the list.
    /// </summary>
    public void addSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (selectedObjects.Contains(selectedObject))
            return; // double select

        selectedObjects.Add(selectedObject);

        if (this.OnAddedSelectedObject != null)
            this.OnAddedSelectedObject.Invoke(selectedObject);
    }
    
    public void removeSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        // List.Remove returns false when the object is not in the list, and then no event is
        // raised.
        if (!selectedObjects.Remove(selectedObject))
            return; // Did not remove

        if (this.OnRemovedSelectedObject != null)
            this.OnRemovedSelectedObject.Invoke(selectedObject);
    }

    public void deselectAll()
    {
        // The list is cleared before the events are raised, so handlers already see it empty; the
        // copy keeps the entries to report.
        List<SerializedMonoBehaviour> oldList = new List<SerializedMonoBehaviour>(selectedObjects);
        selectedObjects.Clear();
        if (OnRemovedSelectedObject != null)
        {
            foreach(SerializedMonoBehaviour serializedMonoBehaviour in oldList)
            {
                OnRemovedSelectedObject.Invoke(serializedMonoBehaviour);
            }
        }
    }

    public IList<SerializedMonoBehaviour> getSelectedObjects()
    {
        // A read-only wrapper over the live list: later selection changes show through it.
        return selectedObjects.AsReadOnly();
    }

    /// <summary>
    /// Re-running onChangeMode restores the cursor, hints and markers hidden on disable; clearing
    /// mouseDown keeps a press from before enabling from counting as held.
    /// </summary>
    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();

        this.onChangeMode();
        mouseDown = false;
    }

    /// <summary>
    /// Markers are only hidden here, not destroyed, so enabling again reuses them.
    /// </summary>
    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();

        ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);

        if (this.selectionMarker != null)
        {
            this.selectionMarker.SetActive(false);
        }

        if (this.heightMarkerStart != null)
        {
            heightMarkerStart.gameObject.SetActive(false);
        }

        if (this.heightMarkerEnd != null)
        {
            heightMarkerEnd.gameObject.SetActive(false);
        }

        HintMessages.Instance.hideAll();
    }

    /// <summary>
    /// Removal also destroys the markers, after optionally clearing the selection.
    /// </summary>
    public override void onMouseToolRemove()
    {
        base.onMouseToolRemove();

        if (this.deselectOnRemove)
            this.deselectAll();

        cleanupModeRectangle();
    }

    public override bool canEscapeMouseTool()
    {
        return true;
    }

    public override GameController.GameFeature getDisallowedFeatures()
    {
        // Three game features combined as bit flags.
        return GameController.GameFeature.Picking | GameController.GameFeature.Delete | GameController.GameFeature.DragDelete;
    }

    public enum Mode
    {
        SELECTION_INDIVIDUAL,
        SELECTION_BOX
    }

    /// <summary>
    /// Returns true to let an object be selected or deselected.
    /// </summary>
    public delegate bool ObjectFilter(SerializedMonoBehaviour selectedObject);

    public delegate void OnAddedSelectedObjectHandler(SerializedMonoBehaviour selectedObject);

    public delegate void OnRemovedSelectedObjectHandler(SerializedMonoBehaviour selectedObject);

    // Inner classes / interfaces / enums

    private enum RectangleSelectionState
    {
        /// <summary>
        /// PLACE_START chooses the first corner, DRAG_FLAT sizes the rectangle, and DRAG_HEIGHT
        /// sets its height until the final release.
        /// </summary>
        PLACE_START,
        DRAG_FLAT,
        DRAG_HEIGHT,
    }
}
