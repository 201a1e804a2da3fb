using UnityEngine;

/// <summary>
/// The locomotive of a miniature railway: puffs smoke (stopped by the train while it runs underground).
/// </summary>
public class MiniatureRailwayLeadCar : Car
{
    /// <summary>
    /// The smoke is optional; the train checks it for null before stopping or starting it.
    /// </summary>
    public ParticleSystem smokeParticles;
}
