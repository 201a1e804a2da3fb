/*
 * Component that carries a set of GameFeature flags chosen per object.
 */
using UnityEngine;

public class NonBlockingUIElement : MonoBehaviour
{
    [EnumFlags]
    public GameController.GameFeature usedGameFeatures;
}
