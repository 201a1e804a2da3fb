using UnityEngine;

public class BlockData
{
}
