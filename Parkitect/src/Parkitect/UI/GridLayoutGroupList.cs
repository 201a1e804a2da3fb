using UnityEngine.UI;

namespace Parkitect.UI
{
    // The grid layout of a list panel's entries: the cells follow the order of the entry UIs, which the list
    // panel keeps in the order of its visible objects; hidden entry UIs take no cell. GridLayoutFixedColumnCount
    // sizes the cells to the width of the list.
    public class GridLayoutGroupList : GridLayoutGroup
    {
    }
}
