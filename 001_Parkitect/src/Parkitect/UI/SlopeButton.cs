using UnityEngine;

namespace Parkitect.UI
{
    public class SlopeButton : MonoBehaviour
    {
    }
}
