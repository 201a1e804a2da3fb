using UnityEngine;

public interface IMouseToolTicked
{
}
