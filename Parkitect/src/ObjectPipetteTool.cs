/*
 * Mouse tool that shows the name of the pickable building object under the cursor as a tooltip
 * and, on a left click, raises OnObjectSelected with that object. Only Deco, PathAttachment, Shop,
 * UtilityBuilding and FlatRide objects whose isAvailable returns true qualify. Nothing qualifies
 * while no handler is subscribed.
 */
using Parkitect.UI;
using UnityEngine;

public class ObjectPipetteTool : AbstractMouseTool
{
    public delegate void OnObjectSelectedHandler(BuildableObject buildableObject);

    public event OnObjectSelectedHandler OnObjectSelected;

    private float updateTooltipTimeout;

    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();

        ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
    }

    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();

        // Resets the cursor only if it is still the picking cursor, leaving any other cursor type
        // in place.
        if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING)
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
    }

    public void tick()
    {
        if (UIUtility.isMouseOverUIElement())
            return;

        if (Input.GetMouseButtonDown(0))
        {
            BuildableObject buildableObject = getBuildableObjectBelowMouse();
            if (buildableObject != null)
            {
                // getBuildableObjectBelowMouse returns null when OnObjectSelected has no
                // subscribers, so this invocation only happens when at least one handler exists.
                OnObjectSelected(buildableObject);
            }
        }
        else if (updateTooltipTimeout <= 0)
        {
            // The lookup runs at most every 0.2 s; the tooltip lasts 0.22 s, slightly longer, so
            // it stays visible between refreshes while the cursor rests on an object.
            updateTooltipTimeout = 0.2f;
            BuildableObject buildableObject = getBuildableObjectBelowMouse();

            if (buildableObject != null)
                UITooltipController.Instance.showTooltip(buildableObject.getName(), true, updateTooltipTimeout * 1.1f);
        }


        // Counts down in unscaled time, so refreshes continue even while Time.timeScale is zero.
        updateTooltipTimeout -= Time.unscaledDeltaTime;
    }

    private BuildableObject getBuildableObjectBelowMouse()
    {
        Utility.ObjectBelowMouseInfo info = Utility.getObjectBelowMouse<BuildableObject>();
        if (info.hitSomething 
            && this.OnObjectSelected != null
            && (info.hitObject as BuildableObject is Deco 
                || info.hitObject as BuildableObject is PathAttachment 
                || info.hitObject as BuildableObject is Shop 
                || info.hitObject as BuildableObject is UtilityBuilding
                || info.hitObject as BuildableObject is FlatRide)
                && (info.hitObject as BuildableObject).isAvailable())
        {
            return info.hitObject as BuildableObject;
        }
        return null;
    }

    public override bool canEscapeMouseTool()
    {
        return true;
    }

    public override GameController.GameFeature getDisallowedFeatures()
    {
        return GameController.GameFeature.Picking;
    }
}
