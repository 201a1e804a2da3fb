/*
 * A resource a product contains, with its base amount for effects.
 */
using UnityEngine;
using System;

[Serializable]
public class Ingredient {
	public Resource resource;
	public float defaultAmount = 1;
	public bool tweakable;
}
