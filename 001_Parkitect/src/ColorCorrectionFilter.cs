using UnityEngine;

public class ColorCorrectionFilter : ScriptableObject
{
}
