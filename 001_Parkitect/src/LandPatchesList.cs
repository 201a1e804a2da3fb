using UnityEngine;

public class LandPatchesList
{
}
