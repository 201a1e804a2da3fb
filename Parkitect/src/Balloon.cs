/*
 * Simulates a balloon tied by a string to an anchor transform. On each fixed update while
 * attached, it adds random drift and lift, pulls back toward the anchor like a spring, and damps
 * the velocity. It then squash-stretches the model and writes the velocity to the rigidbody, while
 * the line renderer draws the string. Pokes shove the balloon, and the third poke knocks it loose.
 * detach raises OnDetached, adds an upward ConstantForce and schedules Kill in ten seconds. An
 * attached balloon that goes off screen disables itself, parks its rigidbody and remembers its
 * offset from the anchor so it can be restored when visible again.
 */
using UnityEngine;
using System.Collections;

public class Balloon : OngoingEffectProduct, IFixedUpdateEvent {

	public const float defaultStringLength = 0.15f;
	public const float defaultStringForce = 30;

	/// <summary>
	/// Raised from detach, which then clears all subscribers, so a handler runs at most once per
	/// subscription.
	/// </summary>
	public delegate void OnDetachedHandler(Balloon balloon);
	public event OnDetachedHandler OnDetached;

	public CaldavoEvent pokeSound;
	public CaldavoEvent popSound;

	public ParticleSystem popParticlesGO;

	/// <summary>
	/// Anchor the string hangs from; null means the balloon floats free and the spring logic is
	/// skipped.
	/// </summary>
	[System.NonSerialized]
	public Transform attachedTo;
	/// <summary>
	/// Turns on tension-driven squash-stretch in eventFixedUpdate; BalloonShop sets it when a
	/// balloon is sold.
	/// </summary>
	[System.NonSerialized]
	public bool stretch;
	/// <summary>
	/// Rest length of the string; the spring pulls in proportion to how far the anchor distance
	/// exceeds it and pushes when the distance is shorter.
	/// </summary>
	[System.NonSerialized]
	public float stringLength = defaultStringLength;
	[System.NonSerialized]
	public float stringForce = defaultStringForce;
	/// <summary>
	/// Velocity integrated here and assigned to the rigidbody at the end of each attached fixed
	/// update, replacing whatever velocity the rigidbody had.
	/// </summary>
	private Vector3 velocity;
	/// <summary>
	/// Smoothed vertical scale that eases toward the target stretch each fixed update.
	/// </summary>
	private float currentStretchY = 1f;
	private LineRenderer lineRenderer;
	public Rigidbody rigidbody { get; private set; }

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	protected override void Awake() {
		base.Awake();

		resetStringLength();
		// The string's LineRenderer must sit on the first child of the balloon.
		lineRenderer = transform.GetChild(0).GetComponent<LineRenderer>();
		rigidbody = GetComponent<Rigidbody>();
	}

	protected override void Reset() {
		base.Reset();

		// Depletion drops the balloon from the inventory but keeps the object, because onDepleted
		// detaches it so it can float away.
		removeFromInventoryWhenDepleted = true;
		destroyWhenDepleted = false;
	}

	public void resetStringLength() {
		// Yields a length between 0.15 and 0.2 units.
		stringLength = defaultStringLength + Random.Range(0.0f, 0.05f);
	}

	public override void eventStart() {
		base.eventStart();

		// Places the balloon one string length above the anchor, jittered in x and z by the
		// difference of two values in 0 to 1/8.
		if( attachedTo != null ){
			Vector3 position = attachedTo.position;
			position.x += Random.value/8 - Random.value/8;
			position.z += Random.value/8 - Random.value/8;
			position.y += stringLength;
			transform.position = position;
		}
		// A non-preview attached balloon therefore starts disabled until Unity reports it visible;
		// free balloons stay enabled.
		if( !isPreview ) {
			OnBecameInvisible();
		}
	}

    public override void onDepleted( Person person ) {
        base.onDepleted(person);
        detach();
    }

    int clicks;
    Coroutine animateClickSquashStretchCoroutine;

	Vector3 goneInvisibleVector;
	Vector3 goneInvisibleAngularVelocity;
    /// <summary>
    /// Spawns pop particles at the balloon, tints every child particle system with the first custom
    /// color, plays the pop sound and destroys the effect after five seconds.
    /// </summary>
    protected override void onKill() {
        base.onKill();
        if( popParticlesGO != null ) {
            ParticleSystem obj = Instantiate(popParticlesGO);
            obj.transform.position = transform.position;

            popSound.playFlat(obj.transform);

            CustomColorsAbstract ccolor = GetComponent<CustomColorsAbstract>();
            if( ccolor != null ) {
                foreach( ParticleSystem particleSys in obj.GetComponentsInChildren<ParticleSystem>() ) {
                    ParticleSystem.MainModule mainModule = particleSys.main;
                    mainModule.startColor = ccolor.getColors()[0];
                }
            }

            Destroy(obj.gameObject, 5f);
        }
	}

	public void eventFixedUpdate() {
		// A free balloon that has risen above 30 units is removed.
		if( attachedTo == null && transform.position.y > 30f ){
            Kill();
            return;
		}
		
        float lineWidth = 0.005f; //default value for 3rd person cam
        if( Camera.main.orthographic ) {
            //range from 0.02 (lowest zoom distance) to 0.04 (highest zoom distance)
            //well, these are magic numbers, but there is actually no real rhythm or logic behind, it just looks good :)
            lineWidth = Mathf.Max(0.02f, Mathf.Min(0.04f, Camera.main.orthographicSize / 2 / 100));
        }

        this.lineRenderer.startWidth = lineWidth;
        this.lineRenderer.endWidth = lineWidth;
		if( attachedTo != null ){
            lineRenderer.SetPosition(0, attachedTo.position);
		}else{
            // A free balloon draws its string hanging straight down at rest length.
            lineRenderer.SetPosition(0, transform.position + stringLength*Vector3.down);
		}
		lineRenderer.SetPosition(1, transform.position);

		if( attachedTo == null ){
			// A balloon whose anchor was cleared without detach, as BalloonShop.onKill does, has
			// no ConstantForce yet, so detach is run here to add lift and schedule the kill.
			if( GetComponent<ConstantForce>() == null ) {
				detach();
			}
			return;
		}

		// The same random value nudges x and z and, times six, biases the 0.05 lift, so vertical
		// push per step ranges from 0.002 to 0.098.
		float randomVelocity = Random.Range(-0.008f, 0.008f);
		velocity.x += randomVelocity;
		velocity.z += randomVelocity;

		velocity.y += 0.05f + randomVelocity*6;

        Vector3 dist = attachedTo.position - transform.position;

		// Spring pull along the anchor direction, scaled by stringForce; the vertical part is
		// recomputed with a fixed stiffness of 10. For example, distance 0.25, length 0.15, force
		// 30 and step 0.02 give 0.1*30*0.02 = 0.06 horizontally.
		Vector3 velStr = dist.normalized * ((dist.magnitude - stringLength) * stringForce * Time.deltaTime);
        velStr.y = (dist.normalized * ((dist.magnitude - stringLength) * 10 * Time.deltaTime)).y;

		velocity += velStr;

		// Damping removes 4% of the velocity every step.
		velocity *= 0.96f;

		float stretchY = 1f;
		if( stretch && attachedTo != null ){
            float actualStringLength = transform.position.y - attachedTo.position.y;

            //this is to prevent a strange looking effect, if the balloon is hit from the side
            //(not sure why that happens, though)
            if(velocity.magnitude > 0.2f) { 
                if (actualStringLength > stringLength && velocity.y < 0) {
                    //balloon is stuck and is dragged down and has stretched the string
                    stretchY = Mathf.Min(2, 1f + Mathf.Abs(velStr.y) * 2.75f);
                } else if (actualStringLength < stringLength && velocity.y > 0) {
                    //balloon is not stuck and is pushed up - balloon will compress
                    stretchY = Mathf.Max(0.8f, 1f - (stringLength - actualStringLength) * 0.6f);
                }
            }
		}

		// Eases toward the target stretch at a rate of 2 per second instead of snapping.
		currentStretchY = Mathf.Lerp(currentStretchY, stretchY, Time.deltaTime * 2);

		Vector3 scale = transform.localScale;

		// x and z use 1/sqrt(y) so x*y*z stays 1 and volume is preserved; for example, y 1.44
		// gives x = z ≈ 0.833.
		float neededStretch = Mathf.Sqrt(1f / currentStretchY);
		scale.x = neededStretch;
		scale.y = currentStretchY;
		scale.z = neededStretch;
		transform.localScale = scale;
		
		rigidbody.velocity = velocity;
	}

	/// <summary>
	/// Clicking a free balloon pops it. Clicking an attached one pushes it away from the camera
	/// horizontally with 2 units of velocity and plays the poke animation.
	/// </summary>
	void OnMouseDown() {
		if( attachedTo == null ){
			EventManager.Instance.RaiseOnBalloonPopped(this);
			Kill();
			return;
		}

        Vector3 dir = transform.position - Camera.main.transform.position;
        dir.y = 0;
        velocity += dir.normalized * 2;

		clicks++;
        pokeSound.playFlat(transform);

        // Stops any running squash animation, so only one coroutine writes localScale.
        if (this.animateClickSquashStretchCoroutine != null) {
            StopCoroutine(this.animateClickSquashStretchCoroutine);
            this.animateClickSquashStretchCoroutine = null;
        }
        this.animateClickSquashStretchCoroutine = StartCoroutine(animateClickSquashStretch());

		// On the third poke the holder, if the anchor belongs to a Person, voices a sad thought,
		// the knock-away event fires and the balloon detaches; clicks is never reset.
		if( clicks >= 3 && attachedTo != null ){
            //Trigger think if a person is nearby
			Person person = attachedTo.GetComponentInParent<Person>();
            if( person != null ) {
				person.think(
					new Thought(I18N.GetString("Hey! My balloon..."), Thought.Emotion.SAD)
				);
			}

			EventManager.Instance.RaiseOnBalloonKnockedAway(this, person);
			detach();
		}
	}

    /// <summary>
    /// Runs t from 0 to 1 over about a second, feeding Mathfx.Overshoot from a random 0.3–0.6 start
    /// toward 1, with x and z following the same volume-keeping 1/sqrt rule.
    /// </summary>
    System.Collections.IEnumerator animateClickSquashStretch() {

        float startSquash = UnityEngine.Random.Range(0.3f, 0.6f);

        float t = 0f;
        while (t < 1f) {
            t = Mathf.Clamp01(t + Time.deltaTime);

            float stretch = Mathfx.Overshoot(startSquash, 1f, t, 0.7f);
            float otherAxisStretch = Mathf.Sqrt(1f / stretch);
            transform.localScale = new Vector3(otherAxisStretch, stretch, otherAxisStretch);

            yield return null;
        }
    }

	void OnBecameVisible() {
		enabled = true;
	}

	/// <summary>
	/// Only attached balloons go dormant off screen; free ones keep simulating so they still rise
	/// and get killed.
	/// </summary>
	void OnBecameInvisible() {
		if( attachedTo != null ){
			enabled = false;
		}
	}

	/// <summary>
	/// Restores the string and physics and reparents the balloon under the park's unclassified
	/// parent. If OnDisable saved an offset, it puts the balloon back upright at the anchor plus
	/// that offset with the saved spin.
	/// </summary>
	void OnEnable() {
		if( lineRenderer != null ){
			lineRenderer.enabled = true;
		}
		
		if( rigidbody != null ){
			rigidbody.isKinematic = false;
			rigidbody.detectCollisions = true;
		}
		transform.parent = gameController.park.unclassifiedParent.transform;

		if( attachedTo != null && goneInvisibleVector != Vector3.zero ){
			transform.rotation = Quaternion.identity;
            rigidbody.angularVelocity = goneInvisibleAngularVelocity;
			transform.position = attachedTo.position + goneInvisibleVector;
		}
		ObjectEventManager.enable(this);
	}

	/// <summary>
	/// Freezes an attached balloon: hides the string, makes the rigidbody kinematic without
	/// collisions and saves the offset and spin. It then parents the balloon to the anchor so it
	/// follows while unsimulated, but skips the reparenting when the object itself is being
	/// deactivated.
	/// </summary>
	void OnDisable() {
		if( attachedTo != null ){
			lineRenderer.enabled = false;
			rigidbody.isKinematic = true;
			rigidbody.detectCollisions = false;
			goneInvisibleVector = transform.position - attachedTo.position;
            goneInvisibleAngularVelocity = rigidbody.angularVelocity;

            if( this.gameObject.activeInHierarchy ){
			    transform.parent = attachedTo.transform;
            }
		}
		ObjectEventManager.disable(this);
	}

	/// <summary>
	/// Notifies and clears subscribers, frees the balloon from anchor and parent, adds an upward
	/// force of 0.5 and schedules Kill after 10 seconds.
	/// </summary>
	public void detach() {
		if( OnDetached != null ){
			OnDetached(this);
			OnDetached = null;
		}

		attachedTo = null;
		transform.parent = null;
		
		ConstantForce constantForce = gameObject.AddComponent<ConstantForce>();
		constantForce.force = new Vector3(0, 0.5f, 0);

		Invoke("Kill", 10);
	}

}
