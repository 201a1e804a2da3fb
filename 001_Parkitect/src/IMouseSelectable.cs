using UnityEngine;

public interface IMouseSelectable
{
    GameObject gameObject { get; }
    bool canBeSelected();
}
