using UnityEngine;

public static class WaterFlooding
{
}
