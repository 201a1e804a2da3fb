// Stand-in for Graph Maker's WMG_Node: the drawn node of one point of a series (plain: nothing is drawn).
using UnityEngine;

public class WMG_Node : MonoBehaviour
{
    // Index of the point in its series' pointValues that this node shows.
    public int pointIndex;
}
