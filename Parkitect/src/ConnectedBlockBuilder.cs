/*
 * Lets the player lay connected blocks in a park grid, either by dragging the mouse in a straight
 * line or by stepping a keyboard/button cursor one tile at a time. In drag mode, BlockDrawer turns
 * the drag into a row of tiles along one axis and follows the terrain height. It hands each tile
 * to a TileDrawer delegate: drawGhostBlocks builds the preview, drawBlocks builds real blocks and
 * drawDelete collects existing ones. In cursor mode, currentPosition and currentDirection mark the
 * last built tile and its heading; build, rotate and remove move them. Each of these calls
 * setGhostToCurrentPosition, so the preview ghost always sits one step ahead. Preview blocks live
 * in the park's ghostBlockData, kept apart from the real blockData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using Parkitect.UI;
using UnityEngine.EventSystems;
using Random = System.Random;

/// <summary>
/// A Builder that also handles pointer enter and exit on its own UI element. While the pointer is
/// over that element, the ghost stops following the mouse and is pinned to the cursor's next slot.
/// </summary>
public class ConnectedBlockBuilder : Builder, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Stays non-interactable until the cursor has been placed once. The currentPosition setter and
    /// OnEnable copy hasPlacedCursor into it.
    /// </summary>
    public CanvasGroup buildButtonsGroup;
    
    public GameObject buildIndicatorPathGO;
    public GameObject buildPreviewIndicatorPathGO;
    public CaldavoEvent pathTickAddSound;
    public CaldavoEvent pathTickSubtractSound;
    

    /// <summary>
    /// Only ever set to true, by the currentPosition setter. Until then the button actions,
    /// rotation and the build indicator do nothing.
    /// </summary>
    private bool hasPlacedCursor = false; 
    private Vector3 __currentDirection = Vector3.forward;
    /// <summary>
    /// The setter snaps any vector to one horizontal axis. If |x| is greater than 0.8 it keeps the
    /// sign of x; otherwise it keeps the sign of z. For example, (0.6, 0, 0.8) becomes (0, 0, 1).
    /// Mathf.Sign returns 1 for 0, so a zero vector becomes forward.
    /// </summary>
    private Vector3 currentDirection
    {
        get
        {
            return __currentDirection;
        }
        set
        {
            if (Mathf.Abs(value.x) > 0.8f)
            {
                this.__currentDirection = new Vector3(Mathf.Sign(value.x), 0, 0);
            }
            else
            {
                this.__currentDirection = new Vector3(0, 0, Mathf.Sign(value.z));
            }
            positionBuildIndicator();
        }
    }
    private Vector3 __currentPosition;
    /// <summary>
    /// Assigning the cursor position marks the cursor as placed, moves the indicator and unlocks
    /// the build buttons, all in that order.
    /// </summary>
    private Vector3 currentPosition
    {
        get
        {
            return __currentPosition;
        }
        set
        {
            this.__currentPosition = value;
            this.hasPlacedCursor = true;
            positionBuildIndicator();
            buildButtonsGroup.interactable = this.hasPlacedCursor;
        }
    }

    private Vector3 __currentPreviewDirection = Vector3.forward;
    /// <summary>
    /// Written by getHitInfo from which half of the hovered tile the mouse is on. It is used as the
    /// heading when a click has no drag.
    /// </summary>
    private Vector3 currentPreviewDirection
    {
        get
        {
            return __currentPreviewDirection;
        }
        set
        {
            this.__currentPreviewDirection = value;
            positionBuildPreviewIndicator();
        }
    }
    private Vector3 __currentPreviewPosition;
    /// <summary>
    /// Setting it only moves the preview indicator; it is not read elsewhere in this class.
    /// </summary>
    private Vector3 currentPreviewPosition
    {
        get
        {
            return __currentPreviewPosition;
        }
        set
        {
            this.__currentPreviewPosition = value;
            positionBuildPreviewIndicator();
        }
    }

    /// <summary>
    /// Recreated in each OnEnable, so its start position and drawn list do not carry over between
    /// activations.
    /// </summary>
    protected BlockDrawer blockDrawer;
    /// <summary>
    /// The preview blocks from the most recent drag redraw. updateGhostDragPath reuses the ones
    /// that still match and kills the rest.
    /// </summary>
    List<ConnectedBlock> ghostBlocks = new List<ConnectedBlock>();
    /// <summary>
    /// The drag distance at the last redraw. handleClickDrag compares against it so the path is
    /// only rebuilt when the tile count or axis changes.
    /// </summary>
    private Vector3 lastDragDistance;

    private GameObject buildIndicatorPath;
    private GameObject buildPreviewIndicatorPath;
    private BuilderHeightMarker builderHeightMarkerEnd;
    
    protected Prefabs objectPrefab = Prefabs.Path;

    protected override void Awake()
    {
        base.Awake();
        // The tool cannot be left with the escape key; stopBuilding closes the parent window
        // instead.
        canEscapeOut = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        blockDrawer = new BlockDrawer(gameController);
        // Adds the water layer to the hit mask so blocks can be targeted over water.
        this.hitLayerMask |= (1 << LayerMasks.ID_WATER);

        // Failing tiles in a multi-tile build are skipped rather than cancelling the whole row. A
        // zero click-drag threshold makes any drag count.
        this.multiObjectBuildType = MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS;
        this.clickDragThreshold = 0f;
        this.onlyBuildOne = false;
        
        this.acceleration = 0f;
        this.drag = 1f;

        // Restores the button state and indicator when re-enabled after the cursor was already
        // placed.
        buildButtonsGroup.interactable = this.hasPlacedCursor;
        positionBuildIndicator();
    }
    
    /// <summary>
    /// Returns early unless this tool is the active mouse tool.
    /// </summary>
    protected override void Update()
    {
        if (!gameController.isActiveMouseTool(this))
        {
            return;
        }
        
        if (mouseDown)
        {
            // Pressing or releasing the height key while dragging switches BlockDrawer.draw
            // between terrain-following and flat mode, so the preview is rebuilt at once.
            if (InputManager.getKeyDown(
                "BuildingChangeHeight") || InputManager.getKeyUp("BuildingChangeHeight"))
            {
                updateGhostDragPath();
            }
        }
        
        base.Update();

        // While the ghost follows the mouse, it is hidden over any tile that already holds a real
        // block.
        if (!dontReposition)
        {
            bool disallowedToBePlaced = false;
            Block block = gameController.park.blockData.getBlock(ghostPos);

            if (block != null)
            {
                disallowedToBePlaced = true;
            }
            ghost.SetActive(!disallowedToBePlaced);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Does nothing mid-drag or before the cursor exists. Otherwise it pins the ghost to the
        // cursor's next slot for the buttons to preview.
        if (mouseDown || !hasPlacedCursor)
        {
            return;
        }
        dontReposition = true;
        setGhostToCurrentPosition();
        
        if (!gameController.isActiveMouseTool(this))
        {
            return;
        }
        
        // The mouse-following preview indicator is hidden while the buttons are hovered;
        // OnPointerExit shows it again.
        if (buildPreviewIndicatorPath != null)
        {
            buildPreviewIndicatorPath.gameObject.SetActive(false);
        }

        if (ghost != null)
        {
            ghost.SetActive(true);
        }
    }
    /// <summary>
    /// Called with the height change of the hovered slope button. onGhostTargetPositionChanged
    /// reads hoveredSlopeDeltaHeight to tilt the pinned ghost up or down.
    /// </summary>
    public void onHoverSlopeButton(float slopeDeltaHeight)
    {
        if (!enabled || !hasPlacedCursor)
        {
            return;
        }
        hoveredSlopeDeltaHeight = slopeDeltaHeight;
        ghostChanged = true;
        onNewGhostTargetPosition(ghostPos);
        onGhostTargetPositionChanged();
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        // Lets the ghost follow the mouse again.
        dontReposition = false;
        if (gameController.isActiveMouseTool(this))
        {
            positionBuildPreviewIndicator();
        }
    }
    public override GameController.GameFeature getDisallowedFeatures()
    {
        // Drag-delete is turned off while this tool is active, because right-drag already removes
        // blocks through build.
        return base.getDisallowedFeatures() | GameController.GameFeature.DragDelete;
    }

    public override void stopBuilding()
    {
        // Stopping means closing the window this component sits in, if any.
        UIWindowFrame uiWindowFrame = GetComponentInParent<UIWindowFrame>();
        if (uiWindowFrame != null)
        {
            uiWindowFrame.close();
        }
    }

    /// <summary>
    /// Sets the ghost building to be between the previous path and the new one that can be built
    /// </summary>
    private void setGhostToCurrentPosition()
    {
        // ghostPos becomes the centre of the tile one step ahead of the cursor. For example,
        // cursor (4,2,5) heading +x gives ghostPos (5.5,2,5.5).
        if (!hasPlacedCursor)
        {
            return;
        }
        ghostPos = makeValidPreviewPosition(currentPosition + currentDirection);
        forward = currentDirection;
        ghostChanged = true;
        onNewGhostTargetPosition(ghostPos);
        onGhostTargetPositionChanged();
    }

    protected override void onNewGhostInstantiated(BuildableObject builableObjectInstance)
    {
        base.onNewGhostInstantiated(builableObjectInstance);

        // Ghost instances are pointed at ghostBlockData and kept from registering, so previews
        // never occupy real tiles.
        ConnectedBlock connectedBlock = builableObjectInstance as ConnectedBlock;
        connectedBlock.blockData = gameController.park.ghostBlockData;
        connectedBlock.dontRegisterBlock = true;
    }

    /// <summary>
    /// This is an iterator, so nothing here runs, including the right-button check, until the
    /// caller starts enumerating. The code after the loop runs only if enumeration finishes.
    /// </summary>
    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        bool remove = false;
        if (Input.GetMouseButtonUp(1))  // make also right click remove blocks for convenience
        {
            remove = true;
        }

        // The horizontal drag fixes the cursor heading. A plain click falls back to the side of
        // the tile the mouse was on.
        Vector3 dir = blockDrawer.getDragDistance();
        dir.y = 0;

        if (dir != Vector3.zero)
        {
            currentDirection = dir.normalized;
        }
        else
        {
            currentDirection = currentPreviewDirection;
        }

        // The cursor moves to the last tile the drawer visited, which is the far end of the drag.
        currentPosition = blockDrawer.getLastDrawWorldPos();

        if (remove)
        {
            // drawDelete only collects existing blocks, so deletion happens after the whole row is
            // gathered.
            blockDrawer.draw(drawDelete);

            foreach (ConnectedBlock block in blockDrawer.drawnBlocks)
            {
                deleteBlock(block);
            }
        }
        else
        {
            blockDrawer.draw(drawBlocks);
            ConnectedBlock lastBlock = null;
            foreach (var block in blockDrawer.drawnBlocks)
            {
                lastBlock = block;
                yield return block;
            }

            // After a single click that placed a slope, the cursor heading is set opposite to the
            // block's forward vector.
            if (lastBlock != null && lastBlock.slopeHeight != 0f && dir == Vector3.zero)
            {
                currentDirection = -lastBlock.transform.forward;
            }
        }

        // Passing false skips the neighbour search and only corrects the cursor height on a sloped
        // tile.
        repositionCursorToValidPosition(false);
    }

    /// <summary>
    /// Protected and virtual so subclasses can change how a dragged-over block is removed. Here,
    /// blocks the player may not destroy are left alone.
    /// </summary>
    protected virtual void deleteBlock(ConnectedBlock block)
    {
        if (block.canBeDestroyedByPlayer())
        {
            block.destruct();
        }
    }

    protected override void instantiateBuildIndicator()
    {
        // The indicator is an empty object holding a grid-cell projector raised one unit above it.
        buildIndicator = new GameObject("PathBuildIndicator");

        var marker = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
        marker.transform.parent = buildIndicator.transform;
        marker.transform.localPosition = new Vector3(0, 1, 0);
    }
    protected override void instantiateNoBuildIndicator()
    {
        buildIndicator = new GameObject("PathNoBuildIndicator");
        buildIndicator.transform.parent = transform;
    }
    
    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // Clamped into the park, then floored to the tile corner. The 0.0001 nudge keeps a value
        // such as 3.99995 from flooring to 3 (3.99995 + 0.0001 gives 4).
        position = gameController.park.clampToValidPosition(position);
        return new Vector3(Mathf.FloorToInt(position.x + 0.0001f), getRoundedHeight(position.y), Mathf.FloorToInt(position.z + 0.0001f));
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        position = gameController.park.clampToValidPosition(position);
        // Same snapping as the build position, plus 0.5 on x and z to reach the tile centre. For
        // example, (3.2, y, 7.9) becomes (3.5, h, 7.5).
        return new Vector3(Mathf.FloorToInt(position.x + 0.0001f)+0.5f, getRoundedHeight(position.y), Mathf.FloorToInt(position.z + 0.0001f)+0.5f);
    }

    protected override void startAnimateSpawn(BuildableObject buildObjectInstance)
    {
        // no animation
    }
    
    /// <summary>
    /// Lifts the ghost slightly to keep it from z-fighting with the ground.
    /// </summary>
    protected override float getGhostOffsetY()
    {
        return 0.01f;
    }

    protected override float getGhostHoverRange()
    {
        return 0f;
    }

    protected override void changeRotation(int direction)
    {
        // Rotation keys turn the cursor in 90° steps, and only once it exists.
        if (hasPlacedCursor)
        {
            rotate(direction * 90);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // When the game is quitting, scene teardown removes these objects, so the cleanup is
        // skipped.
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }

        if (buildIndicatorPath != null)
        {
            Destroy(buildIndicatorPath);
        }

        if (buildPreviewIndicatorPath != null)
        {
            Destroy(buildPreviewIndicatorPath);
        }
        
        // The pooled projectors are destroyed here rather than just hidden, and the list is
        // emptied so a later enable rebuilds it.
        foreach (var gridCellProjector in gridCellProjectors)
        {
            Destroy(gridCellProjector);
        }
        gridCellProjectors.Clear();

        killBlockGhost();
    }

    /// <summary>
    /// Builds one block in the slot ahead of the cursor, using slopeDeltaHeight as set by
    /// build(float). A positive delta makes the block face back toward the cursor; a negative one
    /// makes it face forward.
    /// </summary>
    private void addBlock()
    {
        Vector3 position = currentPosition;
        position += currentDirection;
        Vector3 slopeDirection = Vector3.zero;
        if (slopeDeltaHeight > 0f)
        {
            slopeDirection = -currentDirection;
        }
        else if (slopeDeltaHeight < 0f)
        {
            slopeDirection = currentDirection;
        }
        BuildableObject.CanBuild canBuild;
        // Index 0 of length 1 plays the spawn animation as a single block.
        ConnectedBlock connectedBlock = drawBlocks(position, slopeDirection, slopeDeltaHeight, 0, 1, out canBuild);
        if (connectedBlock != null)
        {
            // On success the cursor advances and climbs by the delta. For example, cursor (4,2,5)
            // heading +x with delta 1 builds at (5,2,5) and moves the cursor to (5,3,5). With
            // delta -1, drawBlocks lowers the block to (5,1,5) and the cursor also ends at
            // (5,1,5).
            currentPosition = position; 
            if (slopeDeltaHeight != 0f)
            {
                Vector3 newPos = currentPosition;
                    newPos.y += slopeDeltaHeight;
                currentPosition = newPos;
            }
            connectedBlock.destructCollidingObjects();
            handleOnBuild(connectedBlock, connectedBlock.transform.position);
            onAfterBuild(connectedBlock);
            // Both after-build hooks run, the second with the new block as the only counterpart
            // candidate.
            var possibleCounterparts = new List<BuildableObject>() {connectedBlock};
            onAfterBuild(possibleCounterparts);
        }
        else
        {
            // canBuild carries the reason from drawBlocks: occupied, not enough money, or the
            // block's own check.
            ErrorMessageController.showErrorMessage(canBuild.message);
        }

        // Runs whether or not the build succeeded, so the ghost always shows the next slot.
        setGhostToCurrentPosition();
    }

    protected override bool checkIsMouseDown()
    {
        // The right button starts a drag too; build turns its release into a removal.
        return base.checkIsMouseDown() || Input.GetMouseButtonDown(1);
    }

    protected override bool checkIsMouseUp()
    {
        return base.checkIsMouseUp() || Input.GetMouseButtonUp(1);
    }

    /// <summary>
    /// Releasing clears the path preview and restores the single ghost. Pressing hides the single
    /// ghost and draws the path from it.
    /// </summary>
    protected override void onMouseDownChanged()
    {
        base.onMouseDownChanged();

        if (!this.mouseDown)
        {
            killBlockGhost();
            instantiateGhost();
        }
        else
        {
            clearGhost();
            updateGhostDragPath();
        }
    }

    /// <summary>
    /// A pool of tile highlight projectors, one per ghost path tile. It grows as needed and surplus
    /// entries are deactivated, not destroyed.
    /// </summary>
    private List<GameObject> gridCellProjectors = new List<GameObject>();
    
    protected override void onNewGhostTargetPosition(Vector3 worldPosition)
    {
        // The drag always starts where the ghost currently targets.
        blockDrawer.setStartPosition(worldPosition);
    }
   
    protected override void onGhostTargetPositionChanged()
    {
        base.onGhostTargetPositionChanged();
        
        positionBuildPreviewIndicator();

        // Stops here if the ghost has no ConnectedBlock.
        var b = ghost.GetComponentInChildren<ConnectedBlock>();
        if (b == null) return;
        
        float slopeHeight = 0f;
        Vector3 slopeDirection = Vector3.forward;

        if (!dontReposition)
        {
            // When following the mouse, the ghost takes the terrain's own slope, or lies flat if
            // the tile has no terrain.
            var worldPosition = ghostPos;
            var landPatch = gameController.park.getTerrain(Mathf.FloorToInt(worldPosition.x), Mathf.FloorToInt(worldPosition.z));
            if (landPatch == null) return;

            getSlopeAt(worldPosition, landPatch, out slopeHeight, out slopeDirection);
        }
        else
        {
            // When pinned by the buttons, the ghost sits at the cursor's next slot. The hovered
            // slope button decides the tilt: up faces back toward the cursor, down faces forward
            // and is lowered by the drop, matching addBlock.
            ghostPos = makeValidPreviewPosition(currentPosition + currentDirection);
            if (hoveredSlopeDeltaHeight != 0)
            {
                slopeHeight = hoveredSlopeDeltaHeight;
                if (hoveredSlopeDeltaHeight > 0)
                {
                    slopeDirection = -currentDirection;
                }
                else
                {
                    slopeDirection = currentDirection;
                    ghostPos.y += slopeHeight;
                }
            }
        }

        forward = slopeDirection;
        b.setSlopeHeight(slopeHeight);
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = Quaternion.LookRotation(forward);
        b.onPositionedForPreview();
        b.updateTile();
    }

    private float slopeDeltaHeight = 0f;
    private float hoveredSlopeDeltaHeight = 0f;
    
    /// <summary>
    /// Uses the patch's slope only when pos sits exactly at the patch's lowest height, so the block
    /// starts at the bottom of the incline. In every other case the block is flat and faces
    /// forward.
    /// </summary>
    private static void getSlopeAt(Vector3 pos, LandPatch landPatch, out float slopeHeight, out Vector3 slopeDirection)
    {
        slopeHeight = 0f;
        slopeDirection = landPatch.getSlopeDirection();
        if (slopeDirection != Vector3.zero && pos.y == landPatch.getLowestHeight())
        {
            slopeHeight = landPatch.getSlopeHeight();
        }
        else
        {
            slopeDirection = Vector3.forward;
        }
    }

    protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
    {
        Vector3 dragDistance = blockDrawer.getDragDistance();
        // Keeps the ghost pinned at the drag start while the pointer moves.
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = Quaternion.LookRotation(forward);

        if (dragDistance != lastDragDistance)
        {
            updateGhostDragPath();
        }
    }

    /// <summary>
    /// Rebuilds the preview row and refreshes actualBuiltObjects, which is cleared first so it
    /// holds only current ghosts. drawGhostBlocks reuses a block already in ghostBlockData at the
    /// same tile with the same slope, so unchanged tiles are not recreated.
    /// </summary>
    private void updateGhostDragPath()
    {
        this.actualBuiltObjects.Clear();
        List<ConnectedBlock> oldBlocks = ghostBlocks;
        blockDrawer.draw(drawGhostBlocks);
        ghostBlocks = new List<ConnectedBlock>(blockDrawer.drawnBlocks);

        // One of the two tick sounds plays, chosen by comparing the old and new block counts,
        // whenever the path has at least one block.
        if (ghostBlocks.Count > 0)
        {
            if (oldBlocks.Count > ghostBlocks.Count)
            {
                pathTickAddSound.play2D();
            }
            else
            {
                pathTickSubtractSound.play2D();
            }
        }
        
        int i = 0;

        foreach (var ghostBlock in ghostBlocks)
        {
            this.actualBuiltObjects.Add(ghostBlock);

            if (i >= gridCellProjectors.Count)
            {
                GameObject gridCellProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                gridCellProjectors.Add(gridCellProjector);
            }
            
            var go = gridCellProjectors[i];
            go.SetActive(true);
            go.transform.position = ghostBlock.transform.position;
            
            // Each reused block is taken off the old list, so only blocks no longer in the path
            // remain to be killed below.
            oldBlocks.Remove(ghostBlock);
            i++;
        }

        for (int j = i; j < gridCellProjectors.Count; j++)
        {
            gridCellProjectors[j].SetActive(false);
        }

        // If ghost block failed to position, remove
        foreach (var oldBlock in oldBlocks)
        {
            if (oldBlock != null)
            {
                oldBlock.Kill();
            }
        }
        
        // The end height marker appears only for paths longer than one tile, at the centre of the
        // last drawn tile. It is destroyed when the path shrinks back to one.
        if (ghostBlocks.Count > 1)
        {
            if (builderHeightMarkerEnd == null)
            {
                builderHeightMarkerEnd = Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                builderHeightMarkerEnd.heightChangeDelta = getHeightChangeDelta();
                builderHeightMarkerEnd.transform.position = Vector3.zero;
            }

            builderHeightMarkerEnd.transform.position = blockDrawer.getLastDrawWorldPos() + new Vector3(0.5f, 0, 0.5f);
        }
        else if (builderHeightMarkerEnd != null)
        {
            Destroy(builderHeightMarkerEnd.gameObject);
        }

        lastDragDistance = blockDrawer.getDragDistance();

        ghostChanged = true;
    }

    /// <summary>
    /// While dragging with a price tag shown, the tag gets a pluralised tile count for two or more
    /// tiles, and no extra text otherwise.
    /// </summary>
    protected override void updatePriceTag()
    {
        base.updatePriceTag();

        if (mouseDown && priceTag != null)
        {
            if (blockDrawer.drawnBlocks.Count > 1)
            {
                priceTag.setAdditionalText(I18N.GetPluralString("1 tile", "{0} tiles", blockDrawer.drawnBlocks.Count));
            }
            else
            {
                priceTag.setAdditionalText(null);
            }
        }
    }

    public void rotate(int angle)
    {
        // The setter snaps the rotated vector back to an axis, which absorbs small floating-point
        // drift from the rotation.
        currentDirection = (Quaternion.AngleAxis(angle, Vector3.up) * currentDirection).normalized;

        // If the buttons are hovered, the cursor height is corrected for the new heading and the
        // pinned ghost moves to the new next slot.
        if (dontReposition)
        {
            repositionCursorToValidPosition(false);
            setGhostToCurrentPosition();
        }
        gameController.cameraController.panToIfOutsideScreenBounds(currentPosition);
    }

    /// <summary>
    /// Button entry point. deltaHeight stays in slopeDeltaHeight for addBlock and is not reset
    /// afterwards.
    /// </summary>
    public void build(float deltaHeight)
    {
        slopeDeltaHeight = deltaHeight;
        addBlock();
        gameController.cameraController.panToIfOutsideScreenBounds(currentPosition);
    }
    /// <summary>
    /// Removes the block under the cursor, then steps the cursor back onto a neighbouring block.
    /// </summary>
    public void remove()
    {
        if (!hasPlacedCursor)
        {
            return;
        }

        var block = gameController.park.blockData.getBlock(currentPosition);
        if (block is ConnectedBlock)
        {
            ConnectedBlock connectedBlock = (ConnectedBlock)block;
            // A rising slope can be found from either its low or its high end. If the same block
            // is also found one slopeHeight above, the cursor is at the low end and moves up;
            // otherwise it moves down.
            if (connectedBlock.slopeHeight > 0f)
            {
                if (block == gameController.park.blockData.getBlock(currentPosition, 0, connectedBlock.slopeHeight, 0))
                {
                    currentPosition += Vector3.up*connectedBlock.slopeHeight;
                }
                else
                {
                    currentPosition += Vector3.down*connectedBlock.slopeHeight;
                }
            }
            // If the block is protected or its destruction fails, the method returns here. Any
            // height change made above is kept.
            if (!block.canBeDestroyedByPlayer() || !block.destruct())
            {
                return;
            }
        }
        else
        {
            return;
        }
        
        repositionCursorToValidPosition();
        setGhostToCurrentPosition();
        gameController.cameraController.panToIfOutsideScreenBounds(currentPosition);
    }

    /// <summary>
    /// Corrects currentPosition for when user overwrote a position or someone removed the block at that position
    /// </summary>
    private void repositionCursorToValidPosition(bool guessRotation = true)
    {
        if (guessRotation)
        {
            Vector3 direction = -currentDirection;
            for (int i = 0; i < 4; i++)
            {
                Block block = gameController.park.blockData.getBlock(
                    currentPosition,
                    Mathf.RoundToInt(direction.x),
                    Mathf.RoundToInt(direction.y),
                    Mathf.RoundToInt(direction.z)
                    );

                if (isBlockCorrectTypeForThisBuilder(block))
                { 
                    currentPosition = currentPosition + direction;
                    currentDirection = -direction;
                    setGhostToCurrentPosition();
                    return;
                }

                direction = (Quaternion.AngleAxis(90, Vector3.up) * direction).normalized;
                
            }  // failed -> set to path start
            currentPosition = currentPosition - currentDirection;
        }
        
        // On a sloped tile the cursor height depends on travel direction. Heading along the
        // block's forward puts it at the tile base; heading against it puts it at base plus
        // slopeHeight. Perpendicular headings leave it unchanged.
        var b = gameController.park.blockData.getBlock(currentPosition);
        if (b is ConnectedBlock)
        {
            ConnectedBlock block = (ConnectedBlock) b;
            if (block.slopeHeight > 0f)
            {
                float dot = Vector3.Dot(currentDirection, block.transform.forward);
                if (dot > 0.5f)
                {
                    Vector3 pos = currentPosition;
                    pos.y = block.tilePosition.y;
                    currentPosition = pos;
                }
                else if (dot < -0.5f)
                {
                    Vector3 pos = currentPosition;
                    pos.y = block.tilePosition.y + block.slopeHeight;
                    currentPosition = pos;
                }
            }
        }
    }

    /// <summary>
    /// Kills the path preview, hides the projectors and drops the height marker, so the pool can be
    /// reused by the next drag.
    /// </summary>
    private void killBlockGhost()
    {
        foreach (ConnectedBlock ghostBlock in ghostBlocks)
        {
            if (ghostBlock != null)
            {
                ghostBlock.Kill();
            }
        }

        foreach (var gridCellProjector in gridCellProjectors)
        {
            gridCellProjector.SetActive(false);
        }

        if (builderHeightMarkerEnd != null)
        {
            Destroy(builderHeightMarkerEnd.gameObject);
        }
    }

    private ConnectedBlock drawGhostBlocks(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
    {
        // Normalises the slope arguments. No direction means flat; a negative height lowers the
        // block base by that amount; a flat block faces forward.
        canBuild = new BuildableObject.CanBuild();
        if (slopeDirection == Vector3.zero)
        {
            slopeHeight = 0f;
        }
        if (slopeHeight < 0f)
        {
            position.y += slopeHeight;
        }
        if (slopeHeight == 0f)
        {
            slopeDirection = Vector3.forward;
        }

        var existingBlock = gameController.park.ghostBlockData.getBlock(position) as ConnectedBlock;
        ConnectedBlock connectedBlock = null;
        bool reusePrevious = false;

        // An existing ghost is reused only if both its slope height and facing match exactly.
        if (existingBlock != null)
        {
            bool differentType = false;
            differentType = differentType || existingBlock.slopeHeight != slopeHeight;
            differentType = differentType || existingBlock.transform.forward != slopeDirection;

            if (!differentType)
            {
                connectedBlock = existingBlock;
                reusePrevious = true;
            }
        }

        if (connectedBlock == null)
        {
            connectedBlock = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ConnectedBlock>(objectPrefab, position, Quaternion.identity);
            onNewGhostInstantiated(connectedBlock);
            // onNewGhostInstantiated blocks registration; it is turned back on here so the new
            // ghost registers in ghostBlockData, where the next redraw can find and reuse it.
            connectedBlock.dontRegisterBlock = false;
        }

        connectedBlock.canBeRefunded = false;
        connectedBlock.dontSerialize = true;
        connectedBlock.isPreview = true;

        connectedBlock.setSlopeHeight(slopeHeight);
        connectedBlock.transform.forward = slopeDirection;

        // Only new blocks are placed, bound to ghostBlockData and initialised. The 0.001 lift
        // avoids z-fighting with real blocks at the same spot.
        if (!reusePrevious)
        {
            connectedBlock.transform.position = position;
            connectedBlock.blockData = gameController.park.ghostBlockData;
            connectedBlock.Initialize();
            connectedBlock.transform.Translate(0f, 0.001f, 0f);
        }

        return connectedBlock;
    }
    /// <summary>
    /// Builds a real block, or returns null with canBuild explaining why.
    /// </summary>
    private ConnectedBlock drawBlocks(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
    {
        canBuild = new BuildableObject.CanBuild();
        if (slopeDirection == Vector3.zero)
        {
            slopeHeight = 0f;
        }
        if (slopeHeight < 0f)
        {
            position.y += slopeHeight;
        }
        if (slopeHeight == 0f)
        {
            slopeDirection = Vector3.forward;
        }

        // A tile holding a block that cannot be destroyed is refused before any instance is made.
        Block block = gameController.park.blockData.getBlock(position);
        if (block != null && !block.canBeDestroyed())
        {
            canBuild.result = false;
            canBuild.message = GlobalStrings.LOCATION_OCCUPIED;
            return null;
        }

        // The block stays unregistered while canBuild and the price check run, so a refused block
        // never touches blockData before it is killed.
        ConnectedBlock connectedBlock = instantiateNewBlock(position, slopeHeight, slopeDirection);
        connectedBlock.dontRegisterBlock = true;
        canBuild = connectedBlock.canBuild();
        if (canBuild.result && !GameController.Instance.park.parkInfo.mayDoPurchase((connectedBlock.getRealPrice())))
        {
            canBuild.result = false;
            canBuild.message = GlobalStrings.NOT_ENOUGH_MONEY;
        }
        if (!canBuild.result)
        {
            connectedBlock.Kill();
            return null;
        }
        else
        {
            connectedBlock.dontRegisterBlock = false;
        }
        connectedBlock.Initialize();
        // The spawn animation waits for the block's OnStarted event and is staggered by its index
        // in the row of the given length.
        connectedBlock.OnStarted += delegate
        {
            connectedBlock.animateSpawn(i, length);
        };
        
        return connectedBlock;
    }

    /// <summary>
    /// Overridable factory. The block is centred on its tile at position + (0.5, 0, 0.5) before the
    /// build checks run.
    /// </summary>
    protected virtual ConnectedBlock instantiateNewBlock(Vector3 position, float slopeHeight, Vector3 slopeDirection)
    {
        ConnectedBlock connectedBlock = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ConnectedBlock>(objectPrefab, position, Quaternion.identity);
        connectedBlock.setSlopeHeight(slopeHeight);
        connectedBlock.transform.forward = slopeDirection;
        connectedBlock.transform.position = position + new Vector3(0.5f, 0f, 0.5f);
        connectedBlock.onPositionedForPreview();
        return connectedBlock;
    }
    
    /// <summary>
    /// Creates nothing; it only reports the real block already at the tile, or null if that block
    /// is not a ConnectedBlock.
    /// </summary>
    protected virtual ConnectedBlock drawDelete(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
    {
        canBuild = new BuildableObject.CanBuild();
        Block block = gameController.park.blockData.getBlock(position);
        return block as ConnectedBlock;
    }
    
    /// <summary>
    /// The cursor indicator is created lazily on first use. It sits at the centre of the cursor
    /// tile and faces the cursor heading.
    /// </summary>
    private void positionBuildIndicator()
    {
        if (!hasPlacedCursor)
        {
            return;
        }
        if (buildIndicatorPath == null)
        {
            buildIndicatorPath = Instantiate(buildIndicatorPathGO);
        }

        buildIndicatorPath.transform.position = currentPosition + new Vector3(0.5f, 0f, 0.5f);
        buildIndicatorPath.transform.forward = currentDirection;
    }

    private void positionBuildPreviewIndicator()
    {
        if (buildPreviewIndicatorPath == null)
        {
            buildPreviewIndicatorPath = Instantiate(buildPreviewIndicatorPathGO);
        }
        // Hidden while the buttons are hovered, so only the pinned ghost shows.
        buildPreviewIndicatorPath.gameObject.SetActive(!dontReposition);
        buildPreviewIndicatorPath.transform.position = ghostPos + Vector3.up*0.05f;
        buildPreviewIndicatorPath.transform.forward = currentPreviewDirection;
    }

    /// <summary>
    /// Hovering a flat block of this builder's type snaps the hit height to that block, so a new
    /// path joins at its level. Sloped blocks keep the raw hit height.
    /// </summary>
    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        var hit = base.getHitInfo(mousePosition);

        if (hit.hitObject != null)
        {
            var hitBlock = hit.hitObject.GetComponentInParent<Block>();
            if (hitBlock != null && isBlockCorrectTypeForThisBuilder(hitBlock))
            {
                var connectedBlock = hitBlock as ConnectedBlock;
                if (connectedBlock == null || connectedBlock.slopeHeight <= 0f)
                {
                    hit.hitPosition.y = hitBlock.transform.position.y;
                }
            }
        }

        // Determine build direction
        if (hit.hitSomething)
        {
            // Check if nearer to x or z
            float x = Mathf.Floor(hit.hitPosition.x) + 0.5f;
            float z = Mathf.Floor(hit.hitPosition.z) + 0.5f;
            
            float differenceX = hit.hitPosition.x - x;
            float differenceZ = hit.hitPosition.z - z;

            if (Mathf.Abs(differenceX) > Mathf.Abs(differenceZ))
            {
                currentPreviewDirection = Vector3.right * Mathf.Sign(differenceX) ;
            }
            else
            {
                currentPreviewDirection = Vector3.forward * Mathf.Sign(differenceZ);
            }
        }

        return hit;
    }

    /// <summary>
    /// Here any block counts as a match; subclasses can narrow this for neighbour search and hit
    /// snapping.
    /// </summary>
    protected virtual bool isBlockCorrectTypeForThisBuilder(Block block)
    {
        return block != null;
    }

    /// <summary>
    /// Turns a mouse drag from a start tile into a straight row of tiles and hands each one to a
    /// TileDrawer. It records the blocks that delegate returns and the last tile visited.
    /// </summary>
    protected class BlockDrawer
    {
        private GameController gameController;
        public int heightOffset;
        private Vector3 startWorldPos;
        private Vector3 lastDrawCurrentWorldPos;
        public bool useTilePositions = true;
        public List<ConnectedBlock> drawnBlocks = new List<ConnectedBlock>();

        public BlockDrawer(GameController gameController)
        {
            this.gameController = gameController;
        }

        /// <summary>
        /// Casts the mouse ray onto the horizontal plane at the start height. Above ground, a
        /// terrain hit higher than that point wins, so raised ground is not looked through.
        /// </summary>
        public Vector3 getEndPosition()
        {
            Vector3 currentWorldPos = Vector3.zero;

            Ray ray;
            ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.up, startWorldPos);
            float enter;
            if (plane.Raycast(ray, out enter))
            {
                currentWorldPos = ray.GetPoint(enter);
            }

            if (!gameController.park.isInUndergroundMode())
            {
                // check if mouse is on an occupied spot, blocking out terrain
                RaycastHit raycastHit;
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, LayerMasks.TERRAIN))
                {
                    if (raycastHit.point.y > currentWorldPos.y)
                    {
                        currentWorldPos = raycastHit.point;
                    }
                }
            }
            
            if(!useTilePositions)
                return currentWorldPos;

            currentWorldPos = new Vector3(Mathf.FloorToInt(currentWorldPos.x + 0.0001f), MathUtility.roundToTileY(currentWorldPos.y), Mathf.FloorToInt(currentWorldPos.z + 0.0001f));

            return currentWorldPos;
        }

        public void setStartPosition(Vector3 worldPosition)
        {
            // The height is rounded to the tile grid when stored; x and z are floored only when
            // read back.
            worldPosition.y = MathUtility.roundToTileY(worldPosition.y);
            startWorldPos = worldPosition;
        }

        public Vector3 getStartPosition()
        {
            Vector3 pos = startWorldPos;
            if (useTilePositions)
            {
                pos = new Vector3(Mathf.FloorToInt(pos.x + 0.0001f), MathUtility.roundToTileY(pos.y), Mathf.FloorToInt(pos.z + 0.0001f));
            }
            return pos;
        }
        public Vector3 getLastDrawWorldPos()
        {
            return lastDrawCurrentWorldPos;
        }

        /// <summary>
        /// Keeps only the larger horizontal axis and truncates it toward zero. For example, (-2.7,
        /// 0.5, 1.2) becomes (-2, 0, 0). When the two are equal, z is kept.
        /// </summary>
        public Vector3 getDragDistance()
        {
            Vector3 dragDistance = getEndPosition() - getStartPosition();
            if (Mathf.Abs(dragDistance.x) > Mathf.Abs(dragDistance.z))
            {
                dragDistance.z = 0f;
            }
            else
            {
                dragDistance.x = 0f;
            }
            dragDistance.x = Mathf.Sign(dragDistance.x) * Mathf.FloorToInt(Mathf.Abs(dragDistance.x));
            dragDistance.y = 0f;
            dragDistance.z = Mathf.Sign(dragDistance.z) * Mathf.FloorToInt(Mathf.Abs(dragDistance.z));
            return dragDistance;
        }

        public delegate ConnectedBlock TileDrawer(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild);

        /// <summary>
        /// forceOffset, set when the start is below the terrain or the height key is held, turns
        /// off terrain following so every tile stays at the start height. Otherwise each tile's
        /// slope comes from the terrain and the next tile starts where this one ends.
        /// </summary>
        public void draw(TileDrawer tileDrawer)
        {
            drawnBlocks.Clear();

            var worldPosition = getStartPosition();
            LandPatch landPatch = gameController.park.getTerrain(worldPosition);
            bool forceOffset = worldPosition.y < landPatch.getLowestHeight() || InputManager.getKey("BuildingChangeHeight");

            Vector3 dragDistance = getDragDistance(); // rounds to natural numbers
            Vector3 dragDirection = dragDistance.normalized; // creates 1, 0, -1 axis values
            // A drag of (-2, 0, 0) gives length 3: the start tile plus two more.
            int length = Mathf.RoundToInt(dragDistance.magnitude) + 1; // length >= 1
            Vector3 position = worldPosition;

            // construct direction selector
            int direction = 0;
            {
                // Maps the drag axis to the side index used by the LandPatch side queries. +x is
                // 1, -x is 3, +z is 2, -z is 0. A zero drag keeps 0, and direction + 2 is the
                // opposite side.
                if (dragDirection.x > 0.5f)
                {
                    direction = 1;
                }
                else if (dragDirection.x < -0.5f)
                {
                    direction = 3;
                }
                else if (dragDirection.z > 0.5f)
                {
                    direction = 2;
                }
                else if (dragDirection.z < -0.5f)
                {
                    direction = 0;
                }
            }

            for (int index = 0; index < length; index++)
            {
                if (index > 0)
                {
                    position += dragDirection;
                }
                position.x = Mathf.FloorToInt(position.x);
                position.z = Mathf.FloorToInt(position.z);
                // Tiles outside the build area are skipped. The height progression and
                // lastDrawCurrentWorldPos are not updated for them.
                if (!gameController.park.isValidBuildPosition(position))
                {
                    continue;
                }

                float slopeHeight = 0f;
                Vector3 slopeDirection = Vector3.zero;
                LandPatch current = null;
                if (!forceOffset)
                {
                    current = gameController.park.getTerrain(position);

                    slopeHeight = current.getSlopeHeight();
                    slopeDirection = current.getSlopeDirection();

                    float highestHeight = current.getHighestHeight();
                    float lowestHeightSide = current.getSideLowestHeight(direction);
                    float highestHeightSide = current.getSideHighestHeight(direction);
                    float highestHeightSideOpposite = current.getSideHighestHeight(direction + 2);

                    // Drag-based height auto-calc
                    slopeHeight = 0f;
                    slopeDirection = Vector3.zero;

                    // A one-tile drag just follows the terrain slope through getSlopeAt.
                    if (length == 1) // single block can only climb up/down
                    {
                        getSlopeAt(position, current, out slopeHeight, out slopeDirection);
                    }
                    else if (highestHeightSideOpposite <= position.y) // only allow changes is terrain is flat behind both us and the opposite sides of the block
                    {
                        // Ground lower on both sides in the drag direction gives a negative
                        // height, sloping down along the drag. Ground rising anywhere on the tile
                        // overrides this with a positive height, sloping up.
                        if (lowestHeightSide < position.y && highestHeightSide < position.y)
                        {
                            // Land lower on whichever side, make it lower in the direction we're dragging
                            slopeDirection = dragDirection;
                            slopeHeight = Mathf.Max(lowestHeightSide, highestHeightSide) - position.y;
                        }

                        if (highestHeight > position.y)
                        {
                            slopeDirection = -dragDirection;
                            slopeHeight = highestHeight - position.y;
                        }

                        // Clamp to ensure we only go up or down from our start block, minimizes the chance of 
                        // calculating a slopeHeight across a gap in box colliders (which causes a gap in the block)
                        float minSlopeHeight = -1f;
                        // The descent is limited to one unit, and to no lower than the start
                        // height. For example, at 0.5 above the start the minimum becomes -0.5.
                        if (position.y > worldPosition.y)
                        {
                            minSlopeHeight = Mathf.Max(minSlopeHeight, worldPosition.y-position.y);
                        }
                        
                        slopeHeight = Mathf.Clamp(slopeHeight, minSlopeHeight, 1);
                    }

                    // Raise the path as necessary (when terrain is too low)
                    if (position.y + slopeHeight < worldPosition.y)
                    {
                        // A tile that would end below the start height is instead laid flat at the
                        // start height.
                        position.y = worldPosition.y;
                        slopeDirection = Vector3.zero;
                        slopeHeight = 0f;
                    }
                }

                // Draw block
                BuildableObject.CanBuild canBuild;
                ConnectedBlock connectedBlock = tileDrawer(position, slopeDirection, slopeHeight, index, length, out canBuild);

                // If a new block was selected to be built, add it to our list so we can check how much it costs and its position for the height marker
                if (connectedBlock != null)
                {
                    drawnBlocks.Add(connectedBlock);
                }

                // Progress for the next iteration
                if (!forceOffset && current != null)
                {
                    // The next tile starts at this tile's far end, then is rounded back onto the
                    // tile grid.
                    position.y += slopeHeight;
                }
                position.y = MathUtility.roundToTileY(position.y);
                lastDrawCurrentWorldPos = position;
            }
        }
    }
}
