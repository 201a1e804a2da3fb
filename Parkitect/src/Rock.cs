/*
 * Spawns a rock with a wiggle-drop animation that carries the ghost's velocity and a plop particle
 * prefab.
 */
using UnityEngine;

public class Rock : Deco
{
    public GameObject plopParticlesGO;

    public override void startAnimateSpawn(Vector3 ghostVelocity)
    {
        WiggleDropAnimator wdIn = gameObject.AddComponent<WiggleDropAnimator>();
        wdIn.ghostVelocity = ghostVelocity;
        wdIn.plopParticlesGO = plopParticlesGO;
    }
}
