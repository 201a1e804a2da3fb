/*
 * Attribute with no members, placed on ScenarioMarker.scenarioGUID.
 */
using UnityEngine;

public class ScenarioGUIDProperty : PropertyAttribute {

}
