/*
 * Spawns a flowerbox by growing its height from zero over one second, with width and depth already
 * full.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Deco/Flowerbox")]
public class Flowerbox : Deco
{
    public override void startAnimateSpawn(Vector3 ghostVelocity)
    {
        GrowAnimator growYIn = gameObject.AddComponent<GrowAnimator>();
        growYIn.startScale = new Vector3(1, 0, 1);
        growYIn.duration = 1f;
    }
}
