using UnityEngine;

public class AttractionGate : MonoBehaviour
{
}
