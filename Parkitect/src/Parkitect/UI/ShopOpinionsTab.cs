/*
 * Opinions tab for shops that adds nothing of its own to the generic ObjectOpinionsTab behaviour.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ShopOpinionsTab : ObjectOpinionsTab<Shop>
    {
    }
}
