/*
 * Stores only a configurable seat count on a game object.
 */
using UnityEngine;

public class RabbitHole : MonoBehaviour {
    public int seatCount;
}
