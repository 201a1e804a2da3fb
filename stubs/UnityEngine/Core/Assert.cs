// Part of the stand-in for the Unity engine: UnityEngine.Assertions.Assert (a failed assertion is logged, as by default in Unity).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            IsTrue(condition, null);
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Debug.Assert(false, "Assertion failure. Value was False" + (message != null ? "\n" + message : ""));
            }
        }
    }
}
