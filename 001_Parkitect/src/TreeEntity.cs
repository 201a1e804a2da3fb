using UnityEngine;

public class TreeEntity : Deco
{
}
