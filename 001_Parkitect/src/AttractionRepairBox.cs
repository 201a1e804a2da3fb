using UnityEngine;

public class AttractionRepairBox : MonoBehaviour
{
}
