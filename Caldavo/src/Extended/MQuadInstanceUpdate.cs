/*
 * Extension methods for moving a quad instance. The MHandle overload passes its wrapped _instance
 * to the MInstance overload, which only logs a message.
 */
using UnityEngine;

namespace Caldavo.Extended
{
    public static class MQuadInstanceUpdate
    {
        public static void SetQuadPosition(this MHandle target, Vector3 position)
        {
            SetQuadPosition(target._instance, position);
        }

        public static void SetQuadPosition(this MInstance target, Vector3 position)
        {
            Debug.Log("MQuadAmbience position update not implemented!");
        }
    }
}
