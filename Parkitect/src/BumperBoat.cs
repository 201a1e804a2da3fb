/*
 * A boat that chases its neighbours and bounces off them. One target pick in four aims at another
 * driving bumper boat, and a trigger contact exchanges speed along the line between the two boats
 * and squashes both bumpers.
 */
using UnityEngine;
using System.Collections;

public class BumperBoat : Boat
{
	public CaldavoEvent bumpSound;
	public Transform bumper;

	private Coroutine bumpAnimationCoroutine;
	private float playingBumpStrength;

	private Renderer meshRenderer;

	protected override void Awake() {
		base.Awake();
		meshRenderer = GetComponent<MeshRenderer>();
	}

	protected override Vector3 pickRandomPosition()
	{
		if(Random.Range(0, 4) == 0)
		{
			// Starts at a random index and takes the first driving boat found. A nearby boat is
			// targeted at the point its velocity reaches in 2 seconds; a distant one is targeted
			// at its current destination.
			int offset = Random.Range(0, boatRide.boats.Count);
			for(int i = 0; i < boatRide.boats.Count; ++i) {
				int index = (i + offset)%boatRide.boats.Count;
				BumperBoat boat = boatRide.boats[index] as BumperBoat;
				if(boat.isDriving()) {
					if(Vector3.Distance(boat.transform.position, transform.position) < 2.0f) {
						// target in front of other boat
						return boat.transform.position + boat.agent.velocity * 2.0f;
					} else {
						// target other boat
						return boat.getDestination();
					}
				}
			}
		}
		
		return base.pickRandomPosition();
	}

	private void OnTriggerEnter(Collider other) {
		BumperBoat otherBoat = other.GetComponent<BumperBoat>();
		// Only the boat with the lower boatNumber handles the contact, so each pair is resolved
		// once.
		if(otherBoat != null && boatNumber < otherBoat.boatNumber) {
			Vector2 vector = new Vector2(otherBoat.transform.position.x, otherBoat.transform.position.z);
			Vector2 otherVector = new Vector2(transform.position.x, transform.position.z);
			Vector2 normal = (vector-otherVector).normalized;
			
			Vector3 relativeVelocity = agent.velocity - otherBoat.agent.velocity;
			float relativeNormalVelocity = relativeVelocity.x*normal.x + relativeVelocity.z*normal.y;
			// The two boats change speed by 1.4 times the relative normal speed, in opposite
			// directions. For example, a boat at 1.0 hitting a still boat ends at -0.4 while the
			// other gets 1.4.
			relativeNormalVelocity *= 1.4f;

			Vector3 v = agent.velocity;
			v.x = agent.velocity.x - relativeNormalVelocity*normal.x;
			v.z = agent.velocity.z - relativeNormalVelocity*normal.y;
			agent.velocity = v;

			v = otherBoat.agent.velocity;
			v.x = otherBoat.agent.velocity.x + relativeNormalVelocity*normal.x;
			v.z = otherBoat.agent.velocity.z + relativeNormalVelocity*normal.y;
			otherBoat.agent.velocity = v;

			float bumpStrength = relativeNormalVelocity/3.0f;
			playBumpAnimation(bumpStrength);
			otherBoat.playBumpAnimation(bumpStrength);
		}
	}

	public void playBumpAnimation(float strength) {
		// Bumps off screen do nothing; a bump weaker than the one playing only plays the sound.
		if(!meshRenderer.isVisible)
			return;

		if(strength > 0.05f) {
			bumpSound.playFlat(transform, true);
		}
		if(strength <= playingBumpStrength) {
			return;
		} else {
			if(bumpAnimationCoroutine != null) {
				StopCoroutine(bumpAnimationCoroutine);
			}
			playingBumpStrength = strength;
			bumpAnimationCoroutine = StartCoroutine(bumpAnimation(strength));
		}
	}

	private IEnumerator bumpAnimation(float strength) {
		Vector3 startScale = new Vector3(1.0f - strength, 1.0f, 1.0f - strength);
		float t = 0.0f;
		while(t < 1.0f) {
			// t rises by 10 per second, so the bumper grows back from its squashed x and z scale
			// of 1 - strength to full size in about 0.1 seconds.
			t = Mathf.Clamp01(t + Time.deltaTime * 10.0f);
			bumper.localScale = Mathfx.Berp(startScale, Vector3.one, t);
			yield return null;
		}
		playingBumpStrength = 0.0f;
	}
}
