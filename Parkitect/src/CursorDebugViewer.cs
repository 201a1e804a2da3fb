/*
 * Debug overlay, shown only while Global.DRAW_COORDS_AT_MOUSE is set, that draws a label next to
 * the mouse. The label shows where the cursor ray hits terrain or paths and its tile coordinates,
 * debug info for the object under the cursor, the last left-click point on terrain, and the screen
 * position. Clicks are recorded in OnGUI after the early return, so the stored click point only
 * updates while the overlay is enabled.
 */
using UnityEngine;

public class CursorDebugViewer : MonoBehaviour
{
    private Vector3 mouseDown;

    void OnGUI()
    {
        if (!Global.DRAW_COORDS_AT_MOUSE)
        {
            return;
        }

        GUIStyle gs4 = new GUIStyle(GUI.skin.textField);
        gs4.normal.textColor = Color.white;
        gs4.fontSize = 10;

        if (Global.DRAW_COORDS_AT_MOUSE)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMasks.TERRAIN | LayerMasks.PATHS))
            {
                Vector3 terrainGrabPoint = hit.point;

                // Tile x and z come from truncating the hit position to int, while y goes through
                // MathUtility.roundToTileY.
                string stringToDisplay = terrainGrabPoint.ToString("F2") + "\nTerrain: " + (int)terrainGrabPoint.x + ":" + MathUtility.roundToTileY(terrainGrabPoint.y) + ":" + (int)terrainGrabPoint.z;

                stringToDisplay += retrieveObjectDebugInfo();

                stringToDisplay += "\n\nLast MouseDown\n";
                stringToDisplay += mouseDown.ToString("F2") + "\nTerrain: " + (int)mouseDown.x + ":" + MathUtility.roundToTileY(mouseDown.y) + ":" + (int)mouseDown.z;

                stringToDisplay += "\n\nScreen Position\n";
                stringToDisplay += Input.mousePosition.x + ":" + Input.mousePosition.y;

                //draw coordinates
                Rect labelRect = GUILayoutUtility.GetRect(new GUIContent(stringToDisplay), gs4);
                labelRect.x = Input.mousePosition.x + 15.0f;
                // GUI space has its origin at the top left and Input.mousePosition at the bottom
                // left, hence Screen.height minus the mouse y. The label is offset 15 pixels right
                // and down from the cursor.
                labelRect.y = Screen.height - Input.mousePosition.y + 15.0f;
                // Moves the label back by its overflow so it stays on screen. For example, y 1070
                // with height 40 on a 1080 screen overflows by 30 and moves up to 1040.
                if (labelRect.y + labelRect.height > Screen.height) labelRect.y -= (labelRect.y + labelRect.height) - Screen.height;
                if (labelRect.x + labelRect.width > Screen.width) labelRect.x -= (labelRect.x + labelRect.width) - Screen.width;
                GUI.Label(labelRect, stringToDisplay, gs4);
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMasks.TERRAIN))
            {
                mouseDown = hit.point;
            }
        }
    }

    /// <summary>
    /// Returns an empty string unless the thing under the mouse implements IExtractDebugInfo. When
    /// the hit object doesn't, it falls back to the park block at the hit position and checks that
    /// instead.
    /// </summary>
    private string retrieveObjectDebugInfo() {
        string debugInfo = string.Empty;
        Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse<SerializedMonoBehaviour>(0);
        if(objectBelowMouse.hitSomething && !(objectBelowMouse.hitObject is IExtractDebugInfo)) {
            objectBelowMouse.hitObject = GameController.Instance.park.blockData.getBlock(objectBelowMouse.hitPosition);
            objectBelowMouse.hitSomething = objectBelowMouse.hitObject != null;
        }
        if (objectBelowMouse.hitSomething && objectBelowMouse.hitObject is IExtractDebugInfo){
            debugInfo += "\n\n" + (objectBelowMouse.hitObject as SerializedMonoBehaviour).ToString() + "\n";
            debugInfo += (objectBelowMouse.hitObject as IExtractDebugInfo).getDebugInfo();
        }

        return debugInfo;
    }
}
