using UnityEngine;

public class ConnectedBlock : Block
{
}
