/*
 * While this is the active mouse tool and interactable, Update polls the mouse every frame. A
 * press on the terrain stores the start point in the inherited mouseDownWorldPosition and marks
 * the drag with setMouseDown. Each later frame, the rectangle spans from that point to the latest
 * terrain hit and is shown on the highlight. Releasing the same button fires OnSelected.
 */
using UnityEngine;

/// <summary>
/// A mouse tool to pick a rectangle of tiles: press a mouse button on the terrain, drag and release. Tells which
/// button and which tiles (inclusive) in OnSelected, and OnDisabled when another tool takes over the mouse.
/// </summary>
public class TerrainSelectionTool : BuilderBase
{
    public delegate void OnSelectedHandler(int mouseButton, int fromX, int toX, int fromZ, int toZ);

    public delegate void OnDisabledHandler();

    public event OnSelectedHandler OnSelected;

    public event OnDisabledHandler OnDisabled;

    /// <summary>
    /// When false, Update does nothing, and a drag already begun stays open.
    /// </summary>
    public bool interactable = true;

    private int mouseButton;
    private Vector3 currentMouseWorldPosition;
    private TerrainAreaHighlightRectangle selectionHighlight;

    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();

        // The highlight is optional: without its asset, selecting still works but shows nothing.
        if (selectionHighlight == null && ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO != null)
        {
            selectionHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
            selectionHighlight.setMaterial(ghostMaterial);
        }
    }

    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();
        // This cancels a drag in progress, so the next enable starts from scratch.
        setMouseDown(false);

        if (selectionHighlight != null)
        {
            Destroy(selectionHighlight.gameObject);
            selectionHighlight = null;
        }

        if (OnDisabled != null)
        {
            OnDisabled();
        }
    }

    protected void Update()
    {
        if (!interactable || !gameController.isActiveMouseTool(this))
        {
            return;
        }

        // Only buttons 0 and 1 are checked. If both go down in one frame, button 0 wins, because
        // the loop stops once a drag starts.
        for (int button = 0; button < 2 && !mouseDown; button++)
        {
            if (Input.GetMouseButtonDown(button) && !UIUtility.isMouseOverUIElement())
            {
                Vector3 hitPosition;
                // A press that misses the terrain starts nothing.
                if (getMouseTerrainPosition(out hitPosition))
                {
                    mouseDownWorldPosition = hitPosition;
                    currentMouseWorldPosition = hitPosition;
                    mouseButton = button;
                    setMouseDown(true);
                }
            }
        }

        if (!mouseDown)
        {
            return;
        }

        Vector3 currentPosition;
        // When the mouse leaves the terrain, the last hit is kept and the rectangle stays as it
        // was.
        if (getMouseTerrainPosition(out currentPosition))
        {
            currentMouseWorldPosition = currentPosition;
        }

        // Example: a press at x 3.2 and a drag to x 1.7 give fromX 1 and toX 3, so tiles 1 to 3,
        // whichever way the mouse went.
        int fromX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
        int toX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
        int fromZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
        int toZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

        if (selectionHighlight != null)
        {
            selectionHighlight.setRectangle(fromX, fromZ, toX, toZ);
        }

        // Only releasing the button that started the drag ends it.
        if (Input.GetMouseButtonUp(mouseButton))
        {
            setMouseDown(false);
            if (selectionHighlight != null)
            {
                selectionHighlight.clear();
            }

            if (OnSelected != null)
            {
                OnSelected(mouseButton, fromX, toX, fromZ, toZ);
            }
        }
    }

    private static bool getMouseTerrainPosition(out Vector3 position)
    {
        // This needs Camera.main to be set.
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(mouseRay, out hit, float.PositiveInfinity, LayerMasks.TERRAIN))
        {
            // on the edge of a tile, count the next one
            position = hit.point + new Vector3(0.0001f, 0, 0.0001f);
            return true;
        }

        // On a miss, false is returned and the caller keeps its previous positions.
        position = Vector3.zero;
        return false;
    }
}
