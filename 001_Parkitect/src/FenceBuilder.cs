using UnityEngine;

public class FenceBuilder : DecoBuilder
{
}
