using System.Collections.Generic;
using UnityEngine;

// A window of the debug UI: while debug drawing is on (DebugPreferences.drawDebugUI), each open debug window
// shows its name and its controls (drawUI) in a column of its own, side by side in the order they were opened.
public abstract class DebugWindow : MonoBehaviour
{
    private const float left = 270f;
    private const float top = 30f;
    private const float spacing = 10f;

    /// <summary>
    /// Shared by all debug windows. The order of registration in Awake is the left-to-right order
    /// on screen.
    /// </summary>
    private static readonly List<DebugWindow> openWindows = new List<DebugWindow>();

    protected GameController gameController;

    private Vector2 scrollPosition;

    protected virtual void Awake()
    {
        gameController = GameController.Instance;
        openWindows.Add(this);
    }

    protected virtual void OnDestroy()
    {
        openWindows.Remove(this);
    }

    public abstract string getName();

    protected abstract void drawUI();

    protected virtual float getWidth()
    {
        return 250f;
    }

    private void OnGUI()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
        {
            return;
        }

        // Adds up the widths of the active windows opened earlier. With two 250-wide windows
        // before this one, x = 270 + 260 + 260 = 790.
        float x = left;
        foreach (DebugWindow window in openWindows)
        {
            if (window == this)
            {
                break;
            }

            // Destroyed windows compare equal to null, and disabled ones take no space.
            if (window != null && window.isActiveAndEnabled)
            {
                x += window.getWidth() + spacing;
            }
        }

        GUILayout.BeginArea(new Rect(x, top, getWidth(), Screen.height - top));
        GUILayout.Label(getName());
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        drawUI();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
