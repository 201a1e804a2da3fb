using UnityEngine;

public class ThemeContainer : ScriptableObject
{
}
