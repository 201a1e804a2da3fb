using UnityEngine;

public class Wall : Deco
{
}
