public static class MeshCombiner
{
}
