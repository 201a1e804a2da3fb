using UnityEngine;

public class Collisions
{
}
