/// <summary>
/// Treats Prefabs values as equal when == holds and hashes each as its int value; Instance is a
/// shared comparer.
/// </summary>
public class PrefabsComparer : System.Collections.Generic.IEqualityComparer<Prefabs> {
    public bool Equals(Prefabs x, Prefabs y)
    {
        return x == y;
    }

    public int GetHashCode(Prefabs obj)
    {
        return (int) obj;
    }

	public static readonly PrefabsComparer Instance = new PrefabsComparer();
}
