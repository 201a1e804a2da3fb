using UnityEngine;

public class Fence : Deco
{
}
