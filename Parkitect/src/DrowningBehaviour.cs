/*
 * Simulates a person who has fallen into water. They sink, are pushed back up to a surface line
 * that follows the waves, and float there with a thought. After a tiredness-dependent limit they
 * sink and die. The floating flag pins them to the surface, sinking turns off buoyancy, and
 * emerged makes the surfacing sounds play once. Rising 0.25 above the water level returns them to
 * TerrainTraversalBehaviour. onChangeAwayFromThisBehaviour stops the splash particles, the
 * treading sound, the drowning animation flag and the locked mouth.
 */
using UnityEngine;

public class DrowningBehaviour : PersonBehaviour {
    private const float drowningDuration = 60f;

    /// <summary>
    /// Seconds spent drowning. Initialize sets it to 0 even for a deserialized person, so a loaded
    /// drowning restarts its clock.
    /// </summary>
    private float drowningSinceTime;
    private bool floating;
    private bool sinking;
    private bool emerged;
    private ResultActionComponentInstantiate<ParticleSystem> drowningSplashes;
    /// <summary>
    /// The looping tread sound is started on surfacing and stopped when the behaviour ends.
    /// </summary>
    private ResultActionPlaySoundFlat waterTreadingSound;

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);

        ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Person.animationDrowning);
        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsDrowning, true);
        person.setAnimationSpeedFromWalkingSpeed(0f);
        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SCREAMING);

        drowningSinceTime = 0f;
        floating = false;
        sinking = false;
        emerged = false;

        // The splashdown effect and sound at the water height play only on a fresh fall, not when
        // loading.
        if (!isDeserialized) {
            LandPatch landPatch = gameController.park.getTerrain(person.cachedTransform.position);
            Vector3 centerPosition = person.cachedTransform.position;
            centerPosition.y = landPatch.WaterHeight;
            ActionComponentInstantiate spawnSplash = ExecuteOnMainThread.add<ActionComponentInstantiate>();
            spawnSplash.set(ScriptableSingleton<AssetManager>.Instance.drowningSplashdownGO, 2f);
            spawnSplash.setPosition(centerPosition);

            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashEnter, person.cachedTransform.linkedTransform, true);
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        person.interpolateMovement();
        // Happiness drops by 1 every 60 seconds at Patience 0, or every 75 seconds at Patience 1.
        // Tiredness rises and thirst drops by 1 every 120 seconds.
        person.Happiness -= deltaTime / (drowningDuration * Mathf.Lerp(1f, 1.25f, person.Patience));
        person.Tiredness += deltaTime / drowningDuration / 2f;
        person.Thirst -= deltaTime / drowningDuration / 2f;
        drowningSinceTime += deltaTime;

        Vector3 position = person.currentPosition;
        LandPatch landPatch = gameController.park.getTerrain(position);
        Vector3 topOfWater = position;
        // The surface line is water height plus the wave offset, minus 0.36, plus a bob of ±0.0125
        // at 8 rad/s.
        topOfWater.y = landPatch.WaterHeight + Utility.getWaveOffset(position) - 0.36f + Mathf.Sin(ThreadTime.time * 8f) * 0.0125f;

        // This exit compares against the flat water height, not the wave line.
        if (position.y > landPatch.WaterHeight + 0.25f) { // go back to land
            person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
            return;
        }

		if (!floating) {
			// Above the line gravity applies; below it, buoyancy adds 4 per second unless the
			// person is sinking. Position moves at a third of velocity.
			if (position.y > topOfWater.y) {
				person.velocity.y -= 9.81f * deltaTime;
			} else if (!sinking) {
				person.velocity += Vector3.up * 4f * deltaTime;
			}
			position += person.velocity * 0.33333334f * deltaTime;
		}

        // The 0.2 margin fires the emerge sound and starts the tread loop just before the person
        // reaches the line.
        if (!emerged && person.velocity.y >= 0f && position.y >= topOfWater.y - 0.2f) {
            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashEmerge, person.cachedTransform.linkedTransform, true);
            waterTreadingSound = ExecuteOnMainThread.add<ResultActionPlaySoundFlat>();
            waterTreadingSound.set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashTread, person.cachedTransform.linkedTransform, true);
            emerged = true;
        }

        // On reaching the surface while not moving down, the splash particles are created once at
        // the water height and then follow the person while visible. The thought is voiced only on
        // the tick floating turns true. Guests with MaxIntensity above 0.75 get a 1-in-10 happy
        // thought.
        if (person.velocity.y >= 0f && position.y >= topOfWater.y) {
            Vector3 splashPosition = topOfWater;
            splashPosition.y = landPatch.WaterHeight;

            if (drowningSplashes == null) {
                drowningSplashes = ExecuteOnMainThread.add<ResultActionComponentInstantiate<ParticleSystem>>();
                drowningSplashes.set(ScriptableSingleton<AssetManager>.Instance.drowningSplashesGO);
                drowningSplashes.setPosition(splashPosition);
            }

            if (person.isVisible && drowningSplashes.hasResult) {
                ExecuteOnMainThread.add<ActionTransformSetPosition>().set(drowningSplashes.componentInstanceTransform, splashPosition);
            }

            if (!floating) {
                string[] drowningStrings = new string[] {
                    I18N.GetString("Help!"),
                    I18N.GetString("I can't swim!"),
                    I18N.GetString("Glub glubbb...")
                };
                if (person.MaxIntensity > 0.75f && RandomGenerator.Range(0, 10) == 0) {
                    person.think(new Thought(I18N.GetString("Weeee! Splish splash!"), Thought.Emotion.HAPPY, null));
                } else {
                    person.think(new Thought(I18N.GetString(drowningStrings[RandomGenerator.Range(0, drowningStrings.Length)]), Thought.Emotion.SAD, null));
                }
            }
            floating = true;
        }
        // Pinning the person to the line and zeroing vy keeps the condition above true each tick,
        // so floating persists until sinking clears it.
        if (floating) {
            position = topOfWater;
            person.velocity.y = 0f;
        }
        // A descent stops at the terrain height, and all velocity is cleared there.
        if (person.velocity.y < 0f) {
            float terrainHeight = gameController.park.getHeightAt(position);
            if (position.y < terrainHeight) {
                position.y = terrainHeight;
                person.velocity = Vector3.zero;
            }
        }
        person.currentPosition = position;
        // Damping removes 1.98×dt of velocity each tick, for example about 4% at dt = 0.02.
        person.velocity -= person.velocity * 0.99f * deltaTime * 2f;
        // The limit is 90 s at Tiredness 0, 75 s at 0.5 and 60 s at 1.
        float drowningDurationLimit = drowningDuration * Mathf.Lerp(1.5f, 1f, person.Tiredness);
        if (drowningSinceTime > drowningDurationLimit) {
            // The drown sound plays only on the first tick past the limit, while floating is still
            // true. Death is queued once two more seconds have passed.
            if (floating) {
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterDrown, person.cachedTransform.linkedTransform, true);
            }
            floating = false;
            sinking = true;
            person.velocity -= Vector3.up * 3f * deltaTime;
            if (drowningSinceTime > drowningDurationLimit + 2f) {
                ExecuteOnMainThread.add<ActionPersonDie>().set(person, DeathReason.DROWNED, false);
            }
        }
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        if (drowningSplashes != null && drowningSplashes.hasResult) {
            ExecuteOnMainThread.add<ActionParticleSystemStop>().set(drowningSplashes.componentInstance, true);
            drowningSplashes.stop(2f);
            drowningSplashes = null;
        }

        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsDrowning, false);
        person.unlockMouth();
        if (waterTreadingSound != null) {
            waterTreadingSound.stop();
            waterTreadingSound = null;
        }
    }

    public override bool canUseBakedAnimations() {
        return false;
    }

    public override string getDescription() {
        return I18N.GetString("Drowning");
    }
}
