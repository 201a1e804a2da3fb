using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

// What the Escape key does: whatever pushed its handler last is escaped first (a builder, a mouse tool, a
// menu, a bubble). With no handler left, Escape closes the foremost window, then does the fallback action
// (the splash menu sets one), and in a park it opens the options menu.
public class EscapeHierarchy : MonoBehaviour
{
    public delegate void OnEscapeHandler();

    private static EscapeHierarchy __instance;

    private readonly List<OnEscapeHandler> handlers = new List<OnEscapeHandler>();

    public OnEscapeHandler fallbackAction;

    public static EscapeHierarchy Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject gameObject = new GameObject("EscapeHierarchy");
                __instance = gameObject.AddComponent<EscapeHierarchy>();
                // Survives scene loads together with its handler list, so handlers of unloaded
                // objects can remain and are skipped in escape.
                DontDestroyOnLoad(gameObject);
            }

            return __instance;
        }
    }

    public void push(OnEscapeHandler handler)
    {
        // Pushing again moves a handler to the top; it is never listed twice.
        handlers.Remove(handler);
        handlers.Add(handler);
    }

    public void remove(OnEscapeHandler handler)
    {
        handlers.RemoveAll(h => h == handler);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            escape();
        }
    }

    private void escape()
    {
        while (handlers.Count > 0)
        {
            OnEscapeHandler handler = handlers[handlers.Count - 1];
            // Popped before it is called, so each Escape consumes one handler. A handler that
            // wants to stay must push itself again.
            handlers.RemoveAt(handlers.Count - 1);

            // the object that pushed the handler may be gone without removing it
            Object target = handler.Target as Object;
            // A destroyed Unity object compares equal to null while the reference remains. The
            // type check keeps static and non-Unity targets, whose cast gives null.
            if (handler.Target is Object && target == null)
            {
                continue;
            }

            handler();
            return;
        }

        if (closeForemostWindow())
        {
            return;
        }

        if (fallbackAction != null)
        {
            fallbackAction();
            return;
        }

        // Opens the options menu only inside a park and only when it isn't already open.
        if (GameController.Instance != null && OptionsMenu.instance == null)
        {
            OptionsMenu.launch();
        }
    }

    private bool closeForemostWindow()
    {
        if (UIWindowsController.Instance == null)
        {
            return false;
        }

        IList<UIWindowFrame> windows = UIWindowsController.Instance.getWindows();
        for (int i = windows.Count - 1; i >= 0; i--)
        {
            UIWindowFrame window = windows[i];
            // Searched from the last window, the foremost one. Pinned or non-closable windows are
            // passed over.
            if (window.pinned || window.windowSettings == null || !window.windowSettings.closable)
            {
                continue;
            }

            window.close();
            return true;
        }

        return false;
    }
}
