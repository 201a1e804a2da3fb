using UnityEngine;

namespace Parkitect.UI
{
    public class CurveButton : MonoBehaviour
    {
    }
}
