using UnityEngine;

public class FlySwarm : MonoBehaviour {
	public Fly flyGO;

	private Fly[] flies;
	private bool killed = false;

	private void Awake() {
		// Random.Range with ints leaves out the upper bound, so a swarm has 3 to 6 flies.
		flies = new Fly[Random.Range(3, 7)];

		for (int i = 0; i < flies.Length; i++) {
			Fly fly = Instantiate(flyGO);
			fly.transform.parent = transform;
			flies[i] = fly;
		}

		transform.parent = GameController.Instance.park.unclassifiedParent.transform;
		//swarm must stay in the middle of the view!
		transform.position = new Vector3(5, 3, 5);
	}

	public void Kill() {
		if (killed) return;
		killed = true;
		foreach (Fly fly in flies) {
			fly.Kill();
		}

		// The swarm object is destroyed 20 seconds after the flies are killed.
		Destroy(this.gameObject, 20);
	}
}
