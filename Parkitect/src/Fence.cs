/// <summary>
/// A fence piece, standing on a tile edge. Fences are drawn in rows along the tile edges with the FenceBuilder.
/// </summary>
public class Fence : Deco
{
    public override Builder instantiateBuilder()
    {
        // Each placement gets a new fence builder that is told which fence it places.
        Builder builder = Instantiate<Builder>(ScriptableSingleton<AssetManager>.Instance.fenceBuilderGO);
        builder.setBuiltObject(this);
        return builder;
    }
}
