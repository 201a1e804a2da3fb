using UnityEngine;

public interface IMouseTool
{
}
