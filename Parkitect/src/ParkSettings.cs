/*
 * Holds per-park rule switches and tuning values as [Serialized] fields of a SerializedRawObject,
 * and the initializers are the values a new settings object starts with. Booleans toggle money,
 * research, loans, sandbox mode, goals, resources, terraforming and fee rules. Floats tune guest
 * count and needs, mostly starting at 0.5, and an int caps build height at 100.
 */
using UnityEngine;

public class ParkSettings : SerializedRawObject {
    [Serialized] public bool moneyEnabled = true;
    [Serialized] public bool researchEnabled = true;
    [Serialized] public bool loansEnabled = true;
        
    [Serialized] public bool isSandboxMode = false;

    [Serialized] public float maxGuestMultiplicator = 0.5f;
    [Serialized] public float moneyRangeMin = 0f;
    [Serialized] public float moneyRangeMax = 1f;
    [Serialized] public float intensityMean = 0.5f;

    [Serialized] public float happinessMultiplicator = 0.5f;
    [Serialized] public float hungerMultiplicator = 0.5f;
    [Serialized] public float thirstMultiplicator = 0.5f;
    [Serialized] public float tirednessMultiplicator = 0.5f;
    [Serialized] public float nauseaMultiplicator = 0.5f;


    [Serialized] public bool disallowTerraforming = false;
    [Serialized] public bool goalsEnabled = true;
    [Serialized] public bool resourcesEnabled = true;

    [Serialized] public int globalHeightRestriction = 100;

    [Serialized] public bool cantChangeParkEntranceFee = false;
    
    [Serialized] public bool freeRideEntranceFees = false;

    [Serialized] public bool freeShopProducts = false;
}
