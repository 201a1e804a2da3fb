/*
 * Completes once every attraction known to the asset manager has been built at least once. The
 * first initialize fills the list of available reference names. Each built attraction then adds
 * its reference name to the built list. Only the built list is saved and restored.
 */
using System.Linq;
using System.Collections.Generic;

public class BuildEveryRideAchievement : AbstractAchievement
{
    private List<string> availableAttractions = new List<string>();
    private List<string> builtAttractions = new List<string>();

    public BuildEveryRideAchievement(string name) : base(name)
    {

    }

    public override void initialize()
    {
        // The available list is filled only while it is empty, so calling initialize again after
        // deInitialize keeps the names gathered the first time.
        if (availableAttractions.Count == 0)
        {
            availableAttractions.Clear();
            foreach (Attraction attraction in ScriptableSingleton<AssetManager>.Instance.getAttractionObjects())
            {
                availableAttractions.Add(attraction.getReferenceName());
            }
        }

        EventManager.Instance.OnBuildableObjectBuilt += onAttractionAdded;
    }

    private void onAttractionAdded(BuildableObject buildableObject)
    {
        if (buildableObject is Attraction)
        {
            Attraction attraction = buildableObject as Attraction;
            
            // Duplicates are skipped, so building the same attraction type twice records it only
            // once.
            if (!builtAttractions.Contains(attraction.getReferenceName()))
            {
                builtAttractions.Add(attraction.getReferenceName());
            }
            
            bool foundEveryAttraction = true;
            // Stops at the first available name not yet built; completion needs every available
            // name to be present in the built list.
            foreach (var id in availableAttractions)
            {
                if (!builtAttractions.Contains(id))
                {
                    foundEveryAttraction = false;
                    break;
                }
            }
            
            if (foundEveryAttraction)
            {
                setCompleted();
            }
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnBuildableObjectBuilt -= onAttractionAdded;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["attractions"] = builtAttractions;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        object builtAttractionsObj;
        values.TryGetValue("attractions", out builtAttractionsObj);
        if (builtAttractionsObj != null)
        {
            // Saved lists come back as a list of objects, so each entry is cast to string to
            // rebuild the typed list; a missing or null value leaves the current list as it is.
            this.builtAttractions = ((List<object>) builtAttractionsObj).Select(a => (string) a).ToList();
        }
    }
}
