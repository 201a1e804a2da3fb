/// <summary>
/// Base for mouse tools that mirrors the tool lifecycle into events: enabling registers
/// removeMouseTool with the escape hierarchy when the subclass allows escaping and raises
/// OnEnabled, disabling unregisters it and raises OnDisabled, and removal raises OnRemoved.
/// Pressing escape therefore asks GameController to remove this tool.
/// </summary>
public abstract class AbstractMouseTool : IMouseTool 
{
    public delegate void OnEnabledHandler();
    public delegate void OnDisabledHandler();
    public delegate void OnRemovedHandler();

    public event OnEnabledHandler OnEnabled;
    public event OnDisabledHandler OnDisabled;
    public event OnRemovedHandler OnRemoved;

    public virtual void onMouseToolEnable()
    {
        if (canEscapeMouseTool())
        {
            EscapeHierarchy.Instance.push(removeMouseTool);
        }

        if (OnEnabled != null)
        {
            OnEnabled();
        }
    }

    public virtual void onMouseToolDisable()
    {
        EscapeHierarchy.Instance.remove(removeMouseTool);

        if( OnDisabled != null )
        {
            OnDisabled();
        }
    }

    public virtual void onMouseToolRemove()
    {
        if (OnRemoved != null)
        {
            OnRemoved();
        }
    }

    protected void removeMouseTool()
    {
        GameController.Instance.removeMouseTool(this);
    }

    public abstract bool canEscapeMouseTool();
    public abstract GameController.GameFeature getDisallowedFeatures();

}
