// Part of the stand-in for the Unity engine: UnityEngine.Assertions.Assert. No assertion is called; the
// class keeps the namespace that the game's files name in a using.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
