/*
 * Playable asset with four channel items for a quad ambience. Play triggers the asset through
 * MCoreLogic. Only when the result is an MQuadInstance does it wrap the result in an MHandle,
 * start it and return the handle; otherwise it returns null.
 */
using UnityEngine;

namespace Caldavo
{
	[CreateAssetMenu(fileName = "MQuadAmbience", menuName = "Caldavo/MQuadAmbience", order = 10)]
    public class MQuadAmbience : MPlayable
    {
        public float Volume;

		public MPlayableItem FL;
		public MPlayableItem FR;
		public MPlayableItem RL;
		public MPlayableItem RR;

		/// <summary>
		/// Replaces the blocks made by the base constructor with new audio and spatial blocks.
		/// </summary>
		public MQuadAmbience()
        {
            AudioProp = new MAudioProp();
            SpatialProp = new MSpatialProp();
        }

        public MHandle Play(Transform parent, float volume = 1)
        {
            MInstanceParameters ip = new MInstanceParameters(-1, -1);
            ip.Volume = volume;

            MInstance qi = MCoreLogic.Trigger(this, parent, ip);

            if (qi != null && qi is MQuadInstance)
            {
                MHandle hndl = new MHandle(qi);
                hndl.Play(-1f, 0d);
                return hndl;
            }

            return null;
        }

        private static void UpdateQuadPosition(MInstance target, Vector3 position)
        {
            Caldavo.Extended.MQuadInstanceUpdate.SetQuadPosition(target, position);
        }
    }
}
