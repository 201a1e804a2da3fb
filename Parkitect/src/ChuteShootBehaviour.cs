/*
 * Flings a person out of a trash chute. For the first five seconds the person is pinned to the
 * block centre while spinning faster. After that they fly upward under gravity and drag until
 * vertical speed runs out, then fall through person.fall() and hand over to
 * TerrainTraversalBehaviour. Initialize raises the arms, locks a screaming mouth, rolls a launch
 * velocity and attaches smoke; onChangeAwayFromThisBehaviour reverses those.
 */
using UnityEngine;

public class ChuteShootBehaviour : PersonBehaviour {
	private const float windupDuration = 5f;

	private float windupCount;
	/// <summary>
	/// Smoke is instantiated on the main thread, so it may have no result yet; it is stopped only
	/// once hasResult is true.
	/// </summary>
	private ResultActionComponentInstantiateLocal<ParticleSystem> smokeParticles;
    private TrashChute trashChute;

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);

        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, true);
        person.setAnimationSpeedFromWalkingSpeed(0f);
        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SCREAMING);

        windupCount = 0f;

        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamNausea, 0f);

        // Launch velocity is 12 to 20 upward and up to ±3 on each horizontal axis. tick leaves it
        // unchanged until the windup ends.
        person.velocity.y = Random.Range(12f, 20f);
        person.velocity.x = Random.Range(-3f, 3f);
        person.velocity.z = Random.Range(-3f, 3f);

        smokeParticles = ExecuteOnMainThread.add<ResultActionComponentInstantiateLocal<ParticleSystem>>();
        smokeParticles.set(ScriptableSingleton<AssetManager>.Instance.zappedSmokeGO, person.cachedTransform.linkedTransform);
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized) {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
        person.onMoved();

        // The cast result is the chute that getDescription names.
        trashChute = ((person.currentBlock as UtilityBuildingPlatform).utilityBuilding as TrashChute);
	}

    public override void tick(float deltaTime) {
        base.tick(deltaTime);
        person.interpolateMovement();

        if (person is Guest) {
            // Only guests gain nausea here, at 1 per 12 seconds spent in the chute.
            person.Nausea += deltaTime / 12f;
        }

        windupCount += deltaTime;
        if (windupCount > windupDuration) {
            if (person.velocity.y > 0f) {
                Vector3 position = person.currentPosition;
                // Gravity is 9.81 per second. Horizontal speed loses 95% of its value per second,
                // and position moves at one third of velocity.
                person.velocity.y -= 9.81f * deltaTime;
                person.velocity.x -= person.velocity.x * 0.95f * deltaTime;
                person.velocity.z -= person.velocity.z * 0.95f * deltaTime;
                // For example, vy = 12 with dt = 0.02 becomes 11.8038, a rise of about 0.079. The
                // -0.45 floor only matters on the tick where vy turns negative.
                float verticalStep = Mathf.Max(-0.45f, person.velocity.y * 0.33333334f * deltaTime);
                position.y += verticalStep;
                position.x += person.velocity.x * 0.33333334f * deltaTime;
                position.z += person.velocity.z * 0.33333334f * deltaTime;
                person.currentPosition = position;
            } else if (!person.fall()) {
                person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
            }
        } else {
            person.currentPosition = person.currentBlock.centerPosition;
        }

        // InverseLerp clamps to 0..1, so spin grows to 1080 degrees per second, three turns. At
        // 2.5 s it is 540 degrees per second.
        person.currentRotation = Quaternion.Euler(0f, Mathf.InverseLerp(0f, windupDuration, windupCount) * 360f * 3f * deltaTime, 0f) * person.currentRotation;
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();
        if (smokeParticles != null && smokeParticles.hasResult) {
            ExecuteOnMainThread.add<ActionParticleSystemStop>().set(smokeParticles.componentInstance, true);
            smokeParticles.stop(2f);
            smokeParticles = null;
        }
        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, false);
        person.unlockMouth();
    }

    public override bool canUseBakedAnimations() {
        return false;
    }

    public override string getDescription() {
        return I18N.GetString("On {0}", trashChute.getName());
    }
}
