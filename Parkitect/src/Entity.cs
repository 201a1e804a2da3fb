using UnityEngine;

/// <summary>
/// Base of the game's plain scene objects that are not serialized with the park (for example spawned particle effects).
/// </summary>
public class Entity : MonoBehaviour
{
}
