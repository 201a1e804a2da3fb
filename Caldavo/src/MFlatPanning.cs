using UnityEngine;

namespace Caldavo {
	/// <summary>
	/// Flat panning: a sound on an object plays 2D, panned left or right by where the object lies around the
	/// listener, and quieter with its distance.
	/// </summary>
	public static class MFlatPanning {
		public static void SetFlatPosition(MHandle handle, Transform parent) {
			// A null handle, an unbound handle or a null parent leaves the sound as it is.
			MInstance inst = handle == null ? null : handle._instance;
			if (inst == null || parent == null) {
				return;
			}
			inst.Parent = parent;
			inst.PositioningOverride = FlatPosition;
			// Applied once right away so the first frame is already panned, not only after the
			// next update.
			FlatPosition(inst, parent.position);
		}

		static MInstance.FunctionResult FlatPosition(MInstance inst, Vector3 position) {
			// Without a listener, pan and distance keep their last values.
			if (MManager.Listener == null) {
				return MInstance.FunctionResult.NoActionNeeded;
			}
			MConfig config = MManager.Config;
			Vector3 local = MManager.Listener.transform.InverseTransformPoint(position);
			float horizontal = Mathf.Sqrt(local.x * local.x + local.z * local.z);
			// Sine of the horizontal angle: -1 fully left, 1 fully right; height is ignored, so a
			// point straight above gives 0.
			float side = horizontal > 0f ? local.x / horizontal : 0f;

			// Centre margin pans nothing, the outer margin pans fully
			float amount = Mathf.Clamp01((Mathf.Abs(side) - config.FlatInnerMargin) / Mathf.Max(0.0001f, 1f - config.FlatInnerMargin - config.FlatOuterMargin));
			// The curve is read at -amount and the result flipped to the side the object is on.
			float pan = -config.FlatPanningDebth.Evaluate(-amount) * Mathf.Sign(side);
			inst.Pan = Mathf.Clamp(pan, -1f, 1f);
			inst.Distance = MListener.GetDistance(position);
			return MInstance.FunctionResult.UpdateRequested;
		}
	}
}
