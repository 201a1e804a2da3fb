using System.Collections.Generic;
using System.Linq;

public class BlueprintCreationUtility
{
    /*
     * Determines whether an object is a valid blueprint object for adjacent selection.  Fences are not blueprinted, 
     * and we do not blueprint an object unless it can be blueprinted.
     */
    public static bool isValidBlueprintObject(SerializedMonoBehaviour selectedObject)
    {
		// Only buildable objects that are serialized and allow blueprinting qualify.
		return selectedObject != null && 
			!selectedObject.dontSerialize && selectedObject is BuildableObject && (selectedObject as BuildableObject).canBeBlueprinted;
    }

    public static List<SerializedMonoBehaviour> collectBlueprintedObjects(IList<SerializedMonoBehaviour> selectedObjects, bool sort = true)
    {
        var allObjecs = new List<SerializedMonoBehaviour>();
        var alreadyAdded = new HashSet<SerializedMonoBehaviour>();
        var objectsBelongingTo = new List<SerializedMonoBehaviour>();

        for (var i = 0; i < selectedObjects.Count; i++)
        {
            if (!isValidBlueprintObject(selectedObjects[i]))
            {
                continue;
            }

            // Each valid selection contributes the objects belonging to it. The set drops objects
            // reached from several selections and keeps first-seen order.
            objectsBelongingTo.Clear();
            selectedObjects[i].retrieveObjectsBelongingToThis(objectsBelongingTo);

            for (var j = 0; j < objectsBelongingTo.Count; j++)
            {
                if (alreadyAdded.Add(objectsBelongingTo[j]))
                {
                    allObjecs.Add(objectsBelongingTo[j]);
                }
            }
        }

        // The unsorted result keeps the order of the selection.
        if (!sort)
        {
            return allObjecs;
        }

        // The sort key is each object's position in GameController's serialized list. Add throws
        // if that list holds the same object twice.
        var serialized = GameController.Instance.getSerializedObjects();
        var indexLookup = new Dictionary<SerializedMonoBehaviour, int>();
        for (int i = 0; i < serialized.Count; i++)
        {
            indexLookup.Add(serialized[i], i);
        }

        //sort by original index so the objects in the blueprint match the original file order
        return allObjecs.OrderBy(o =>
        {
            int index = -1;
            // OrderBy is stable, so objects with equal keys keep the order they were collected in.
            indexLookup.TryGetValue(o, out index);
            return index;
        }).ToList();
    }
}
