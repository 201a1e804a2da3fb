using UnityEngine;

public class DecoBuilder : Builder
{
}
