// This behaviour just takes the person to a location
public class GoToLocationBehaviour : TreeBehaviour  {
    
    /// <summary>
    /// Copied by value into the data context in Initialize, where FindBlockPathAction reads it.
    /// Changing the field later only affects the camera pan and ToString.
    /// </summary>
    [System.NonSerialized]
    [Serialized]
    public UnityEngine.Vector3 targetPosition;

    /// <summary>
    /// Reset to false in each Initialize and set once the path search succeeds.
    /// canUseBakedAnimations returns it.
    /// </summary>
    private bool foundPath;

    [System.NonSerialized]
    public string activityDescription = I18N.GetString("Heading somewhere...");
    
    
    protected override BehaviourTree.Node setupTree()
    {
        // The Sequence walks only after the search has stored a path under "path". If the search
        // fails, the follow step does not run.
        return new BehaviourTree.Sequence(

            // find and walk to the given block
            new FindBlockPathAction("targetPosition", "path")
                .withSuccessHandler(onFoundPath),

            new FollowBlockPathAction("path")
        );
    }

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);
        
        foundPath = false;
        
        dataContext.set("targetPosition", targetPosition);
    }

    // Used to decide what animation to play
    private void onFoundPath()
    {
        foundPath = true;
    }
    
    protected override void onFinished() {
        base.onFinished();
        
        // Fires the reached-new-block listeners at the end of the walk, so listeners can react to
        // the block where the person stopped.
        person.triggerOnReachedNewBlockListeners();
    }

    public override PersonStatus getStatus() {
        PersonStatus ownStatus = base.getStatus();
        
        PersonStatusButton pan = new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToTarget);
        
        // The base status's buttons are replaced by a single button that pans the camera to
        // targetPosition.
        ownStatus.buttons = new PersonStatusButton[]{pan};
        
        return ownStatus;
    }
    
    private void panToTarget() {
        gameController.cameraController.panTo(targetPosition, false);
    }

    public override string ToString() {
        return base.ToString() + ", going to " + targetPosition;
    }


    public override bool canUseBakedAnimations()
    {
        return foundPath;
    }

    public override string getDescription()
    {
        // When a long-term plan exists, its description takes the place of the generic text.
        if (person.longTermPlan == null)
        {
            return activityDescription;
        }
        else
        {
            return person.longTermPlan.getDescription();
        }
    }
}
