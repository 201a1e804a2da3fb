/*
 * Wearable product with no logic of its own that always carries a CustomColors component.
 */
using UnityEngine;

[RequireComponent(typeof(CustomColors))]
public class Backpack : WearableProduct {
}
