/*
 * Singleton asset that sets the hardware cursor from a serialized table of cursor types and
 * textures, raising a cursor-changed event only when the type actually changes.
 */
using UnityEngine;
using System;

public class CursorManager : ScriptableSingleton<CursorManager>
{

    /// <summary>
    /// NonSerialized, so the current cursor type is not saved with the asset.
    /// </summary>
    [NonSerialized]
    private CursorType __cursorType;

    public CursorType cursorType {
        get {
            return __cursorType;
        }
        private set {
            __cursorType = value;
        }
    }

    [SerializeField]
    private CursorTypeConfiguration[] cursorTypeConfigurations;

    public void setCursorType(CursorType cursorType) {
        // DEFAULT becomes CONSTRUCT while a builder window is foremost. DEFAULT_FORCE skips that
        // check and then maps to plain DEFAULT.
        if(cursorType == CursorType.DEFAULT && Parkitect.UI.UIWindowsController.Instance.foremostWindowIsBuilderWindow()) {
            cursorType = CursorType.CONSTRUCT;
        }
        if (cursorType == CursorType.DEFAULT_FORCE) {
            cursorType = CursorType.DEFAULT;
        }

        // The event fires only on a real change, but the texture lookup and Cursor.SetCursor still
        // run on every call.
        bool changing = cursorType != this.cursorType;
        this.cursorType = cursorType;
        if (changing) {
            InternalEventManager.Instance.RaiseOnCursorChanged();
        }

        // The first matching configuration wins. If none matches, the new type is still recorded
        // but the displayed cursor stays as it was.
        foreach (CursorTypeConfiguration typeConfig in cursorTypeConfigurations) {
            if(typeConfig.cursorType == cursorType) {
                Cursor.SetCursor(typeConfig.texture, typeConfig.hotspot, CursorMode.Auto);
                return;
            }
        }
    }
}

[Serializable]
public class CursorTypeConfiguration {
    public CursorType cursorType;
    public Texture2D texture;
    public Vector2 hotspot;
}
