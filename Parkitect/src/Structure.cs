using UnityEngine;

/// <summary>
/// A building part that snaps to the edge of a tile (see StructureBuilder).
/// </summary>
[SerializedPosition]
[SerializedRotation]
public class Structure : BuildableObject
{
    public override Builder instantiateBuilder()
    {
        // there is no structure builder prefab; the builder takes the ghost look of the deco builder
        DecoBuilder template = ScriptableSingleton<AssetManager>.Instance.decoBuilderGO;
        StructureBuilder builder = new GameObject("StructureBuilder").AddComponent<StructureBuilder>();
        // Without a deco builder template the ghost materials stay unset, but the builder is still
        // created and bound to this object.
        if (template != null)
        {
            builder.ghostStencilMaterial = template.ghostStencilMaterial;
            builder.ghostMaterial = template.ghostMaterial;
            builder.ghostCantBuildMaterial = template.ghostCantBuildMaterial;
            builder.ghostIntersectMaterial = template.ghostIntersectMaterial;
        }

        builder.setBuiltObject(this);
        return builder;
    }
}
