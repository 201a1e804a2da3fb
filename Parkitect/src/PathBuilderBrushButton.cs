/*
 * Turns a toggle into a paint brush that restyles already built paths. While the brush's mouse
 * tool is active and the left button is held, Update picks the path under the cursor and gives it
 * the builder's current style and picker colors. Toggling the button enables or removes the tool
 * and locks the build buttons, and the tool's enable and disable events keep the toggle in sync.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = System.Random;

public class PathBuilderBrushButton : MonoBehaviour {

    public PathBuilder pathBuilder;

    private Toggle toggle;

    private Path lastHitObject;

    PathBrushTool pathBrushTool = new PathBrushTool();

    private void Awake() {
        toggle = GetComponent<Toggle>();

        pathBrushTool.OnDisabled += () => { toggle.isOn = false; };
        pathBrushTool.OnEnabled += () => { toggle.isOn = true; };
    }

    private void OnDestroy() {
        GameController.Instance.removeMouseTool(pathBrushTool);
    }

    private void Update() {
        if (Input.GetMouseButton(0) && UIUtility.isMouseUsable() && GameController.Instance.isActiveMouseTool(pathBrushTool)) {
            var result = Utility.getObjectBelowMouse<Path>();

            if (!result.hitSomething)
                return;

            var path = result.hitObject as Path;

            // Only paths of the builder's prefab type are painted, except that the regular path
            // brush also paints guest entrances; the path last painted in this drag and paths
            // outside the park are skipped.
            if(path == null || (path.getPrefabType() != pathBuilder.getPathPrefab() &&
                                (pathBuilder.getPathPrefab() != Prefabs.Path || path.getPrefabType() != Prefabs.GuestEntrance)  )
                            || path == lastHitObject || !path.belongsToPark())
                return;

            lastHitObject = path;

            path.changePathStyle(pathBuilder.getPathStyleID());

            var customColors = path.GetComponent<CustomColors>();
            if (customColors != null) {
                customColors.setColorsAndFade(pathBuilder.colorPickerButton.getColors());
            }
        }
        // Releasing the button lets the same path be painted again on the next drag.
        if (Input.GetMouseButtonUp(0))
            lastHitObject = null;
    }

    public void onStartPathBrush() {
        pathBuilder.buildButtonsCanvasGroup.interactable = !toggle.isOn;

        if(toggle.isOn)
            GameController.Instance.enableMouseTool(pathBrushTool);
        else
            GameController.Instance.removeMouseTool(pathBrushTool);
    }


    class PathBrushTool : AbstractMouseTool {

        public override void onMouseToolEnable() {
            base.onMouseToolEnable();
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_DRAWING);
        }

        public override void onMouseToolDisable() {
            base.onMouseToolDisable();
            // The default cursor is restored only if no other cursor has replaced the brush
            // cursor.
            if(ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_DRAWING)
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
        }

        public override bool canEscapeMouseTool() {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures() {
            // Picking and deleting are turned off while the brush is active.
            return GameController.GameFeature.Picking | GameController.GameFeature.Delete;
        }
    }
}
