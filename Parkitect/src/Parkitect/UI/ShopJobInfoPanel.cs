/*
 * Job info panel for shops that adds nothing of its own to the generic JobInfoPanel behaviour.
 */
using Parkitect.UI.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    class ShopJobInfoPanel : JobInfoPanel<Shop>
    {
    }
}
