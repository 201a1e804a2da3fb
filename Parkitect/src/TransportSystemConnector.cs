
/// <summary>
/// A transport piece that connects like TransportSystem but spawns no tile or end caps.
/// </summary>
[DontSerialize]
public class TransportSystemConnector : TransportSystem
{
    protected override void spawnCorrectTile()
    {
        // don't
    }
}
