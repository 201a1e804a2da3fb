/*
 * Stops the guest and turns them toward their path block's photo spot when one exists. It then
 * queues the photo animation on the main thread, along with a main-thread action that waits for
 * the animator to leave that state. tick polls this wait; once it has a result, tick returns the
 * action to its pool and sends the guest back to roaming.
 */
using UnityEngine;

public class TakePhotoBehaviour : PersonBehaviour  {
    
    /// <summary>
    /// Pooled main-thread action. It is created in Initialize and returned and cleared in tick once
    /// it has a result.
    /// </summary>
    private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForAnimationEnd;
    
    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);

        // Zero velocity and zero animation speed keep the guest standing still during the photo.
        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        
        // could be a person wants to take a photo in the middle of a queue...
        if (person.currentBlock is Path && (person.currentBlock as Path).hasPhotoSpots()) {
            var photoSpot = (person.currentBlock as Path).getPhotoSpot();
            if (photoSpot != null) {
                person.currentRotation = Quaternion.LookRotation(photoSpot.cachedTransform.position - person.currentPosition, Vector3.up);
            }   
        }
        
        ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Guest.animationTakePhoto);
        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamNausea, 0f);

        waitForAnimationEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();
        waitForAnimationEnd.set(person.animator, Person.animationLayerIndexBase, Guest.animationTakePhoto, 0.5f);
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        // Movement is smoothed only when the guest is visible.
        if (person.isVisible)
            person.interpolateMovement();

        // A null handle also ends the photo, so the guest goes back to roaming.
        if (waitForAnimationEnd == null || waitForAnimationEnd.hasResult) {
            ExecuteOnMainThread.returnActionInstance(waitForAnimationEnd);
            waitForAnimationEnd = null;
            
            person.changeToRoamingBehaviour();
        }
    }
    
    public override bool canPoseArms() {
        return false;
    }

    public override string getDescription()
    {
        return I18N.GetString("Taking a photo");
    }
}
