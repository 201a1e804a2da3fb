/*
 * Product shop whose sign turns at 15 degrees per second every frame.
 */
using UnityEngine;

public class InfoKiosk : ProductShop {
    
    public Transform sign;

	void Update () {
		sign.Rotate(Vector3.up, 15*Time.deltaTime);
	}
}
