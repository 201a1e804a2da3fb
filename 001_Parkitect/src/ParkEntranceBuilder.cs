using UnityEngine;

public class ParkEntranceBuilder : Builder
{
}
