/// <summary>
/// A tree: scenery that the land generator plants (see TreesPreset) and that can be toggled as a whole for debugging.
/// </summary>
public class TreeEntity : Deco
{
}
