public class TrainSpawnLocation
{
}
