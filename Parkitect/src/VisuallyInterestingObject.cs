/*
 * Registers itself with the shared manager on Awake and unregisters on destroy, but skips
 * unregistering while the game is quitting.
 */
using UnityEngine;

public class VisuallyInterestingObject : MonoBehaviour
{
    public float value = 0;

    private void Awake()
    {
        VisuallyInterestingObjectsManager.Instance.addObject( this );
    }

    private void OnDestroy()
    {
        if ( GameController.Instance.isQuittingGame )
        {
            return;
        }

        VisuallyInterestingObjectsManager.Instance.removeObject( this );
    }
}
