/*
 * Asset wrapping a single Unity gradient, created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mapbox/PaletteGradient")]
public class PaletteGradient : ScriptableObject
{
    public Gradient gradient;
}
