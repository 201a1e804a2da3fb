using UnityEngine;

public class Structure : BuildableObject
{
}
