/// <summary>
/// Places one wooden support location for each tile the segment crosses. Each location is parented
/// to the segment, told which tile sides are crossed, offset half a unit in x and z, set at the
/// tile's lowest rail height, and then rebuilt. Nothing is placed when the ride has no support
/// configuration.
/// </summary>
public class WoodenSupportInstantiator : SupportInstantiator
{
    public override void instantiateSupports(MeshGenerator meshGenerator, TrackSegment4 trackSegment, UnityEngine.GameObject putMeshOnGO)
    {
        CrossedTiles crossedTiles = trackSegment.getCrossedTiles();

        SupportConfiguration supportConfiguration = trackSegment.track.TrackedRide.supportConfiguration;
        if (supportConfiguration != null)
        {
            foreach (CrossedTileInfo info in crossedTiles.crossedTilesInfo)
            {
                // The configured prefab is cast with as, so it must carry a SupportLocationWooden
                // for the following lines to work.
                SupportLocationWooden supportLocationWooden =
                    UnityEngine.Object.Instantiate(supportConfiguration.supportLocationGO)
                        as SupportLocationWooden;
                supportLocationWooden.trackSegment = trackSegment;
                supportLocationWooden.crossedSides = crossedTiles.getCrossedSides(
                    info.getWorldX(),
                    info.getWorldZ());
                supportLocationWooden.crossedTile = info;
                supportLocationWooden.transform.parent = trackSegment.transform;
                // Offsets x and z by half a unit from the tile's world coordinates; for example, 3
                // and 7 become 3.5 and 7.5.
                supportLocationWooden.transform.position = new UnityEngine.Vector3(
                    info.getWorldX() + 0.5f,
                    info.getMinYOnRails(),
                    info.getWorldZ() + 0.5f);
                supportLocationWooden.rebuild();
            }
        }
    }
}
