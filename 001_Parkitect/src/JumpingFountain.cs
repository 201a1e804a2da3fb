using UnityEngine;

public class JumpingFountain : Deco
{
}
