/*
 * When a road object starts, it clears ground decorators from the terrain patches half a unit
 * behind it on its left and right sides.
 */
using UnityEngine;

public class Road : MonoBehaviour
{
    void Start()
    {
        Park park = GameController.Instance.park;
        park.getTerrain(transform.position - transform.forward * 0.5f + transform.right * 0.5f).removeGroundDecorators();
        park.getTerrain(transform.position - transform.forward * 0.5f - transform.right * 0.5f).removeGroundDecorators();
    }
}
