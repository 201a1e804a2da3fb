/*
 * Base for mouse-driven build tools. OnEnable registers the tool with the game controller and
 * turns on the terrain grid. setMouseDown ties the drag state to the escape hierarchy so Escape
 * cancels a drag. Ghost previews are drawn through two camera command buffers at AfterLighting: a
 * stencil pass and a coloured pass. turnIntoGhostMaterial creates the buffers on first use and
 * appends draws. clearGhostMaterial empties the buffers but leaves them on the camera, and
 * OnDestroy detaches them from Camera.main.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class BuilderBase : MonoBehaviour, IMouseTool {
  public Material ghostStencilMaterial;
  public Material ghostMaterial;
  public Material ghostCantBuildMaterial;
  public Material ghostIntersectMaterial;

  protected GameController gameController;

  protected float ghostPulse;
  protected Vector3 mouseDownWorldPosition;
  protected BuilderMousePositionInfo currentMousePositionInfo;
  /// <summary>
  /// Only setMouseDown changes this, so pushes and removals of the escape handler stay paired with
  /// the state.
  /// </summary>
  protected bool mouseDown {
    get;
    private set;
  }

  protected int mainTexturePropertyID;

  public bool canEscapeOut = true;
  public bool isMouseTool = true;

  /// <summary>
  /// Not serialized, so it is set only from code. When false, OnDisable leaves underground mode and
  /// the terrain grid as they are for whatever follows this tool.
  /// </summary>
  [NonSerialized]
  public bool shouldDisableTerrainGridAndUndergroundMode = true;

  private CommandBuffer commandBufferStencil;
  private CommandBuffer commandBuffer;

  protected virtual void Awake() {
    gameController = GameController.Instance;
    // The cached ID is reused for every material and submesh in turnIntoGhostMaterial.
    mainTexturePropertyID = Shader.PropertyToID("_MainTex");
  }

  protected virtual void Start() {}

  protected virtual void OnEnable() {
    if (isMouseTool) {
      gameController.enableMouseTool(this);
    }

    // The grid is switched on even when the builder is not registered as a mouse tool.
    gameController.terrainGridProjector.setCurrentlyEnabled(true);
  }

  protected virtual void OnDisable() {
    // During game shutdown all teardown is skipped.
    if (GameController.Instance.isQuittingGame) {
      return;
    }
    // The escape handler is dropped directly here, so mouseDown itself keeps its value and
    // onMouseDownChanged is not called.
    EscapeHierarchy.Instance.remove(onEscapeBuilding);

    if (shouldDisableTerrainGridAndUndergroundMode) {
      gameController.park.forceDisableUndergroundMode();
      gameController.terrainGridProjector.setCurrentlyEnabled(false);
    }
  }

  protected virtual void OnDestroy() {
    if (gameController.isQuittingGame) {
      return;
    }
    if (commandBufferStencil != null) {
      Camera.main.RemoveCommandBuffer(CameraEvent.AfterLighting, commandBufferStencil);
    }
    if (commandBuffer != null) {
      Camera.main.RemoveCommandBuffer(CameraEvent.AfterLighting, commandBuffer);
    }
    gameController.removeMouseTool(this);
  }

  /// <summary>
  /// Returns early on an unchanged value, so the escape handler is pushed once per press and
  /// removed once per release.
  /// </summary>
  protected void setMouseDown(bool newMouseDown) {
    if (mouseDown == newMouseDown) {
      return;
    }

    mouseDown = newMouseDown;

    if (mouseDown) {
      EscapeHierarchy.Instance.push(onEscapeBuilding);
    }
    else {
      EscapeHierarchy.Instance.remove(onEscapeBuilding);
    }

    onMouseDownChanged();
  }

  /// <summary>
  /// Escape during a drag goes through setMouseDown(false), which also pops this handler and fires
  /// onMouseDownChanged.
  /// </summary>
  protected virtual void onEscapeBuilding() {
    setMouseDown(false);
  }

  protected virtual void onMouseDownChanged() {}

  public virtual void onMouseToolEnable() {
    ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.CONSTRUCT);
  }

  public virtual void onMouseToolDisable() {
    // Empties the ghost draws so no preview lingers once another tool takes over.
    clearGhostMaterial();

    // The cursor is reset only if it is still the construct cursor, so a cursor set by another
    // tool is left alone.
    if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.CONSTRUCT) {
      ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
    }
  }

  public virtual void onMouseToolRemove() {}

  public virtual bool canEscapeMouseTool() {
    return canEscapeOut;
  }

  public virtual GameController.GameFeature getDisallowedFeatures() {
    // By default, picking is blocked while this tool is active.
    return GameController.GameFeature.Picking;
  }

  /// <summary>
  /// Only the recorded commands are emptied. The buffers stay attached to the camera and are
  /// refilled by the next turnIntoGhostMaterial call.
  /// </summary>
  protected void clearGhostMaterial() {
    if (commandBuffer != null) {
      commandBuffer.Clear();
    }
    if (commandBufferStencil != null) {
      commandBufferStencil.Clear();
    }
  }

  /// <summary>
  /// It would be nice to be able to override shaders, but sadly that's only supported in Deferred.
  /// Moreover, in deferred, you need to criss-cross the shader texture properties, to make sure the proper albedo/specular/normal maps are used.
  /// </summary>
  protected void turnIntoGhostMaterial(Transform transform, Material material) {
    // Both buffers are created together here and only here, so testing one covers both. The
    // stencil buffer is added to the camera first.
    if (commandBuffer == null) {
      commandBufferStencil = new CommandBuffer();
      commandBufferStencil.name = "Builder Ghost Stencil";
      Camera.main.AddCommandBuffer(CameraEvent.AfterLighting, commandBufferStencil);
      commandBuffer = new CommandBuffer();
      commandBuffer.name = "Builder Ghost";
      Camera.main.AddCommandBuffer(CameraEvent.AfterLighting, commandBuffer);
    }

    // Draws are appended, not replaced, so callers must call clearGhostMaterial before ghosting
    // again or the old draws pile up.
    foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>()) {
      if (renderer.gameObject.layer == LayerMasks.ID_TRANSPARENTFX) {
        continue;
      }
      // Skip renderers that we don't need to render in the stencil buffer/behind the environment.
      if (renderer is ParticleSystemRenderer || renderer is TrailRenderer) {
        continue;
      }

      // Each submesh index i gets its own pair of draws. Before them, the material's main texture,
      // or null if it has none, is set as the global _MainTex for the ghost shaders.
      Material[] materials = renderer.sharedMaterials;
      for (int i = 0; i < materials.Length; i++) {
        Texture tex = null;
        if (materials[i].HasProperty(mainTexturePropertyID)) {
          tex = materials[i].GetTexture(mainTexturePropertyID);
        }
        commandBufferStencil.SetGlobalTexture(mainTexturePropertyID, tex);
        commandBuffer.SetGlobalTexture(mainTexturePropertyID, tex);
        // The stencil pass uses ghostStencilMaterial, and the second pass uses the caller's
        // material, such as ghostMaterial, ghostCantBuildMaterial or ghostIntersectMaterial.
        commandBufferStencil.DrawRenderer(renderer, ghostStencilMaterial, i);
        commandBuffer.DrawRenderer(renderer, material, i);
      }
    }
  }
}
