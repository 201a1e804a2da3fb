using UnityEngine;

public class BlockNeighbour
{
}
