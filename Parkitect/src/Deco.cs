/*
 * Base for placeable decorations. It holds inspector settings for surface sticking, grid snapping,
 * spawn animation, visibility and rain blocking, and adds research gating and a scenery score. A
 * placed, non-preview deco may clear ground decorators on its tile, registers for terraform
 * changes when it is terrain-stuck and already near the ground, and joins the park's visibility
 * grid; onKill undoes the grid and terraform entries. deserialize corrects the rotation or
 * position of certain named decos loaded from older savegames. The terraform callback re-snaps
 * terrain-stuck decos to the new ground height and refreshes the grid and mouse colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/Deco/Deco")]
[SerializedPosition]
[SerializedRotation]
public class Deco : BuildableObject, IResearchable, IVisibilityGridEntry, ITileListenerTerraformingChange
{
    public const string noResearchNeededDecoCategory = "uncategorized";

    #region Attributes
    [OnlyVisibleIfLayerMaskAttribute("buildOnLayerMask", 1 << ((int)BuildableObject.BuildLayer.SURFACES_FOR_DECO)), SerializeField] public bool stickToAnySurface = false;
    [OnlyVisibleIfLayerMaskAttribute("buildOnLayerMask", 1 << ((int)BuildableObject.BuildLayer.SURFACES_FOR_DECO)), SerializeField] public bool stickToVerticalSurfaces = false;

    [OnlyVisibleIfLayerMaskAttribute("buildOnLayerMask", 1 << ((int)BuildableObject.BuildLayer.SURFACES_FOR_DECO))] public float heightChangeDelta = 0.25f;
    [OnlyVisibleIfLayerMaskAttribute("buildOnLayerMask", 1 << ((int)BuildableObject.BuildLayer.SURFACES_FOR_DECO)), SerializeField] public float stickToSurfaceForwardOffset = 0;

    /// <summary>
    /// By default only the terrain layer bit is set, so a deco builds on terrain unless the prefab
    /// changes the mask.
    /// </summary>
    public LayerMask buildOnLayerMask = 1 << ((int)BuildableObject.BuildLayer.TERRAIN);

    [OnlyVisibleIfLayerMaskAttribute("buildOnLayerMask", 1 << ((int)BuildableObject.BuildLayer.SURFACES_FOR_DECO))] public bool stickToHorizontalSurfaces = true;

    public bool buildOnGrid = false;
    public float defaultGridSubdivision = 1f; // 1 = tile width/height, 0.5f = 0.5 tile width/height

    public float gridSnapOffset;

    public bool defaultSnapToGridCenter = true;

    public bool removeGroundDecorators = false;

    public bool canSeeThrough = true;

    public bool randomRotation = false;

    public enum SpawnAnimation { Drop, Grow, GrowNoY, GrowOnlyY, GrowYAndFoomp, WiggleDrop, DropForward, DropBackward }
    public SpawnAnimation spawnAnimation = SpawnAnimation.Drop;

    public bool stickToTerrain = false;
    [SerializeField] public bool canBlockRain = false;
    /// <summary>
    /// Zero means no override, and getVisualScore then derives the score from price instead.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0), DontSerializeIn(SerializationContext.Context.Blueprint)] public float overrideSceneryRatingScore = 0;
    #endregion

    #region ResearchCategory Attribute

    /// <summary>
    /// This package name is the key checked against scenario research in isAvailable and is also
    /// returned by extractString.
    /// </summary>
    [DecoResearchCategoryProperty] public string researchPackage = noResearchNeededDecoCategory;
    #endregion

    protected override void Reset()
    {
        base.Reset();

        // make decos destroyable by default. Objects will still decide if their overrideable because they need to set this value in Initialize()
        canAutoRemove = true;
        // move decos to deco layer
        gameObject.SetLayerRecursively(LayerMasks.ID_DECO);
    }

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            // The ground under the deco is looked up once and used both for clearing decorators
            // and for the terraform registration below.
            LandPatch tile = gameController.park.getTerrain(transform.position);

            if (removeGroundDecorators && tile != null)
            {
                // Decorators are cleared only when the deco's height lies within the tile's lowest
                // to highest terrain height. With a tile spanning 1.0 to 1.5, a deco at 1.25
                // clears them, while one at 3.0 on a structure above does not.
                if (transform.position.y >= tile.getLowestHeight() && transform.position.y <= tile.getHighestHeight())
                {
                    tile.removeGroundDecorators();
                }
            }

            if (stickToTerrain)
            {
                // if the height of the deco is about the same as the height that the terrain is at, snap it
                float heightAtDecoPosition = gameController.park.getHeightAt(transform.position);
                float distFromDecoAndHeight = Mathf.Abs(transform.position.y - heightAtDecoPosition);
                // Only decos within 0.1 of the ground follow terraforming. With ground at 2.0, a
                // deco at 2.05 registers, but one at 2.5 sitting on something else stays where it
                // is.
                if (distFromDecoAndHeight < 0.1f)
                {
                    gameController.park.tileTerraformingChangeRegistry.addObject(this, tile.x, tile.z);
                }
            }
            // Every placed deco enters the visibility grid; onKill removes it under the same
            // non-preview condition.
            GameController.Instance.park.visibilityGrid.add(this);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (!isPreview)
        {
            GameController.Instance.park.visibilityGrid.remove(this);
            if (stickToTerrain)
            {
                LandPatch tile = gameController.park.getTerrain(transform.position);
                // Unregisters by the tile under the current position, mirroring the registration
                // in Initialize.
                gameController.park.tileTerraformingChangeRegistry.removeObject(this, tile.x, tile.z);
            }
        }
    }

    public virtual void startAnimateSpawn(Vector3 ghostVelocity)
    {
        // Adds one animator component for the chosen animation, and that component drives the
        // spawn on its own. Subclasses such as Flowerbox and Rock replace this choice entirely.
        switch (spawnAnimation)
        {
            case SpawnAnimation.Drop:
                gameObject.AddComponent<DropAnimator>();
                break;

            case SpawnAnimation.DropForward:
                gameObject.AddComponent<DropForwardAnimator>();
                break;

            case SpawnAnimation.DropBackward:
                DropForwardAnimator dropBackwards = gameObject.AddComponent<DropForwardAnimator>();
                // DropBackward reuses the forward-drop animator with its direction reversed.
                dropBackwards.direction = -1;
                break;

            case SpawnAnimation.Grow:
                gameObject.AddComponent<GrowAnimator>();
                break;


            case SpawnAnimation.GrowNoY:
                GrowAnimator growNoY = gameObject.AddComponent<GrowAnimator>();
                // GrowNoY starts at full height and grows only in width and depth; GrowOnlyY below
                // is the reverse.
                growNoY.startScale = new Vector3(0, 1, 0);
                break;

            case SpawnAnimation.GrowOnlyY:
                GrowAnimator growOnlyY = gameObject.AddComponent<GrowAnimator>();
                growOnlyY.startScale = new Vector3(1, 0, 1);
                break;

            case SpawnAnimation.GrowYAndFoomp:
                GrowFoompAnimator growYFoomp = gameObject.AddComponent<GrowFoompAnimator>();
                growYFoomp.startScale = new Vector3(0, 0, 0);
                // GrowYAndFoomp starts from zero scale, with foompScale given as a flattened shape
                // of a quarter width and depth at full height.
                growYFoomp.foompScale = new Vector3(0.25f, 1, 0.25f);
                break;

            case SpawnAnimation.WiggleDrop:
                WiggleDropAnimator wiggleDrop = gameObject.AddComponent<WiggleDropAnimator>();
                // Only WiggleDrop uses the ghost velocity passed in.
                wiggleDrop.ghostVelocity = ghostVelocity;
                break;
        }
    }

    public override CanBuild canBuild()
    {
        // A base refusal is returned unchanged, so its message takes priority over the water
        // check.
        CanBuild result = base.canBuild();

        if (result.result == false)
        {
            return result;
        }

        // The water rule applies only when the mask is exactly the water-only layer bit; a mask
        // that combines water with other layers skips this check.
        if (buildOnLayerMask == 1 << ((int)BuildLayer.DECO_ONLY_ON_WATER) && isPlacedOnWater() == false)
        {
            result.result = false;
            result.message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER);

            return result;
        }

        return result;
    }

    public override bool canBeSelected()
    {
        // While scenery is hidden, decos cannot be selected.
        return base.canBeSelected() && !gameController.park.hideSceneryEnabled;
    }

    public override Builder instantiateBuilder()
    {
        // Each call creates a fresh deco builder from the shared asset and tells it which deco it
        // builds.
        Builder builder = Instantiate((Builder)ScriptableSingleton<AssetManager>.Instance.decoBuilderGO);
        builder.setBuiltObject(this);
        return builder;
    }

    // Awful hardcoding but it works: There used to be some walls/roofs that needed to be turned by hand in nodeFence,
    // but when we checked their rotation it turned out they were just at an angle of 180° so simply flipping their
    // forwards-vector around should do the job
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // Each fix below runs only for saves older than its version threshold, so a very old save
        // can pass through several blocks in order.
        base.deserialize(context, values);

        if (context.header.savegameVersion < (int)GameController.SavegameVersion.octagonal_walls_retain_their_angles)
        {
            string[] decosThatGotFlippedBack = new string[]
            {
                "WallGenericWindowWide",
                "WallGenericWindowRounded",
                "WallGenericWindowRound",
                "WallGenericWindowPill",
                "WallGenericWindowMoon",
                "WallGenericWindow",
                "WallGenericHalf",
                "WallGenericDoorRound",
                "WallGenericDoor",
                "WallGenericArchTop",
                "WallGenericArchRound",
                "WallGenericArchPole",
                "WallGenericArch",
                "RoofGenericSlopeSingle",
                "RoofGenericFlatQuarter",
                "RoofGenericFlatHalf",
                "RoofGenericFlat",
                "BorderGenericWallArch",
                "BlockGenericQuarter"
            };

            // A non-negative index means the deco's reference name is in the list.
            if (Array.IndexOf(decosThatGotFlippedBack, getReferenceName()) >= 0)
            {
                transform.forward = -transform.forward;
            }

            // Awful hardcoding extra: But because "RoofSpookySlopeHalfCorner" is special in turning out different from the
            // other decos that need to be flipped, we need to do another pass after the above to get it right
            if (getReferenceName() == "RoofSpookySlopeHalfCorner")
            {
                // This name is not in the list above, so this 90 degree turn about its own up axis
                // is the only change it gets in this block.
                transform.Rotate(0, 90, 0);
            }

            // OK even more: WallGenericSlopeHalf needs to be moved forward by 1 for some reason
            if (getReferenceName() == "WallGenericSlopeHalf")
            {
                Vector3 newPos = transform.position;
                // This name is not in the flip list either, so the move is one unit along its
                // unchanged forward direction.
                newPos += transform.forward;
                transform.position = newPos;
            }
        }

        if (context.header.savegameVersion < (int)GameController.SavegameVersion.diagonal_glass_wall_fix)
        {
            string[] decosThatGotFlippedRight = new string[]
            {
                "WallGlassDiagonal",
                "WallGlassDiagonalHalf"
            };

            if (Array.IndexOf(decosThatGotFlippedRight, getReferenceName()) >= 0)
            {
                // Rotate without a space argument turns about the deco's own Y axis, here by a
                // quarter turn.
                transform.Rotate(0, 90, 0);
            }
        }

        if (context.header.savegameVersion < (int)GameController.SavegameVersion.glass_roof_angle_fix)
        {
            string[] decosThatNeedFlip = new string[]
            {
                "RoofGlassSlope",
                "RoofGlassSlopeHalf"
            };

            if (Array.IndexOf(decosThatNeedFlip, getReferenceName()) >= 0)
            {
                // Setting forward to its negative makes the roof face the opposite way.
                transform.forward = -transform.forward;
            }
        }

        if (context.header.savegameVersion < (int)GameController.SavegameVersion.inverse_ghost_preview_corner_fix)
        {
            string[] decosToFix = new string[]
            {
                "WallBrickSlopeHalfInverse",
                "WallSpookySlopeHalfInverse",
                "WallHangarSlopeHalfInverse",
                "WallGenericSlopeHalfInverse"
            };

            if (Array.IndexOf(decosToFix, getReferenceName()) >= 0)
            {
                Vector3 newPos = transform.position;
                // Raises these inverse slope walls by half a unit in world space.
                newPos += Vector3.up * 0.5f;
                transform.position = newPos;
            }
        }
    }

    #region ResearchUtility

    public ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.DECO;
    }

    public string getResearchReferenceName()
    {
        return researchPackage;
    }

    public string getResearchName()
    {
        return I18N.GetString(researchPackage);
    }

    public override bool isAvailable()
    {
        // A deco is available when the base allows it and either there is no scenario, its
        // research package is unlocked, or the scenario editor is open. The null-conditional chain
        // also treats a missing GameController or park as having no scenario.
        return base.isAvailable() && (GameController.Instance?.park?.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(getResearchReferenceName()) || GameController.Instance.isInScenarioEditor);
    }

    #endregion

    public override IEnumerable<object> extractString()
    {
        foreach (object str in base.extractString())
        {
            yield return str;
        }

        // Yields every base string first, then the research package name.
        yield return researchPackage;
    }

    #region IVisibilityGridEntry
    public VisibilityGridEntryData visibilityGridData { get; set; }

    #region blocking
    public virtual VoxelizeInstruction getVoxelizeInstruction()
    {
        var refName = getReferenceName();

        // The two settings are mapped to flags and joined by bitwise OR, so a see-through deco
        // that blocks rain carries TRANSPARENT together with SOLID.
        VisibilityGridObjectTypeFlag flagOpaque = canSeeThrough ? VisibilityGridObjectTypeFlag.TRANSPARENT : VisibilityGridObjectTypeFlag.OPAQUE;
        VisibilityGridObjectTypeFlag flagBlockRain = canBlockRain ? VisibilityGridObjectTypeFlag.SOLID : VisibilityGridObjectTypeFlag.TRANSPARENT;
        var visibilityFlags = (VisibilityGridObjectTypeFlag)((byte)flagOpaque | (byte)flagBlockRain);

        return new VoxelizeInstruction
        {
            flags = visibilityFlags,
            obj = this,
            localToWorldMatrix = transform.localToWorldMatrix
        };
    }
    #endregion
    #endregion

    #region Recycling
    public virtual VisualScoreInfo getVisualScore()
    {
        // The score scales with price at a rate of 1/1400, and any nonzero override replaces it.
        var score = price / 1400;
        if(overrideSceneryRatingScore != 0)
        {
            score = overrideSceneryRatingScore;
        }
        // The third value is 10 for free decos, otherwise 140/price clamped to 1..20: price 7
        // gives 20, price 70 gives 2, and price 1400 is clamped to 1.
        return new VisualScoreInfo(score, getReferenceName(), price <= 0 ? 10 : Mathf.Clamp(140 / price, 1, 20));
    }
    #endregion

    #region prewievWobble
    public virtual float previewWobbleMultiplier() { return 1f; }
    #endregion

    public virtual void onTileTerraformed()
    {
        if(stickToTerrain)
        {
            // Keeps x and z and takes the new terrain height there; Buoy overrides this method but
            // still calls it first.
            var newPos = new Vector3(transform.position.x, gameController.park.getHeightAt(transform.position), transform.position.z);
            if(transform.position != newPos)
            {
                // The grid and mouse colliders are refreshed only when the height actually
                // changed, so they match the deco's new position.
                transform.position = newPos;
                gameController.park.visibilityGrid.update(this);
                foreach (var collider in mouseColliders)
                {
                    collider.updatePosition();
                }
            }
        }
    }

    /// <summary>
    /// Explicit interface member that exposes the component's gameObject to the terraform listener.
    /// </summary>
    GameObject ITileListenerTerraformingChange.gameObject => gameObject;
}
