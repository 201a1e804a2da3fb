/*
 * Deco holding a flowerGO reference; its Initialize only runs base setup.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Deco/Flowers")]
public class Flowers : Deco
{
    public GameObject flowerGO;

    public override void Initialize()
    {
        base.Initialize();
    }

}
