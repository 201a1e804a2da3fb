using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A tool opened from a button of the main menu bar. It closes itself (on escape, or when its work is done),
/// telling the button in OnToolClosed.
/// </summary>
public class MenuTool : MonoBehaviour
{
    public delegate void OnToolClosedHandler();

    public event OnToolClosedHandler OnToolClosed;

    [System.NonSerialized]
    public UIMenuToolButton button;

    protected virtual void OnEnable()
    {
        // While enabled, escape closes this tool. The handler is removed on disable, so a disabled
        // or destroyed tool is never called from the escape stack.
        EscapeHierarchy.Instance.push(close);
    }

    protected virtual void OnDisable()
    {
        EscapeHierarchy.Instance.remove(close);
    }

    public void close()
    {
        if (OnToolClosed != null)
        {
            OnToolClosed();
        }

        // Listeners are told before the object is destroyed, so they can still read its state.
        Destroy(gameObject);
    }
}
