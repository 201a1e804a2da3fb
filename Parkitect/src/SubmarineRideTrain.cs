/*
 * Switches a submarine train between submerged and surfaced looks by comparing the water height at
 * the first car's back axis with that axis's height. On a state change it plays the matching
 * sound, and updateSubmergedState toggles the child lights, trails and particle emission together.
 * A separate fade value eases toward the current state each tick and drives the running loop
 * sound.
 */
using UnityEngine;

public class SubmarineRideTrain : Train
{
    public CaldavoEvent surfaceSound;
    public CaldavoEvent submergeSound;

    private bool submerged;

    private float submergedFade;

    private LightController lightController;

    private TrailRenderer[] trailRenderers;

    private ParticleSystem[] particleSystems;

    public SubmarineRideTrain()
    {
    }

    public override void Initialize()
    {
        base.Initialize();
        lightController = GetComponentInChildren<LightController>();
        trailRenderers = GetComponentsInChildren<TrailRenderer>();
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        // Caches must be filled first, since this touches all of them; submerged starts false, so
        // children begin surfaced.
        updateSubmergedState();
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);
        if(isVisible)
        {
            bool shouldBeSubmerged = false;
            Transform carTransform = cars[0].backAxisMarker;
            Vector3 position = carTransform.transform.position;
            LandPatch landPatch = gameController.park.getTerrain(position);
            if ( landPatch != null )
            {
                // For example, an axis at y 2.0 with water at 2.5 is submerged, because 2.5 > 2.4.
                shouldBeSubmerged = landPatch.WaterHeight > position.y + 0.4f;
            }
            
            // Sounds and component toggles run only on a change, not every tick.
            if(submerged != shouldBeSubmerged)
            {
                submerged = shouldBeSubmerged;
                if(submerged)
                {
                    submergeSound.playFlat(carTransform, false);
                }
                else
                {
                    surfaceSound.playFlat(carTransform, false);
                }
                updateSubmergedState();
            }
        }

        float targetSubmergedFade = submerged ? 1f : 0f;
        // Moves a deltaTime fraction of the remaining gap, so at 0.02 it goes from 0 to 0.02 on
        // the first submerged tick. It runs even when the train is not visible.
        submergedFade = Mathf.Lerp( submergedFade, targetSubmergedFade, deltaTime );
    }

    private void updateSubmergedState()
    {
        lightController.setForceEnabled(submerged);
        
        foreach ( TrailRenderer trailRenderer in trailRenderers )
        {
            trailRenderer.enabled = submerged;
        }

        foreach ( ParticleSystem particleSystem in particleSystems )
        {
            ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
            emissionModule.enabled = submerged;
        }
    }

    protected override void updateRunloopSounds()
    {
        if(runloopSound != null)
        {
            runloopSound.SetInputParameter( submergedFade );
        }
    }
}
