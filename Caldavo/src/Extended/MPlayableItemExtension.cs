/*
 * Plays an MPlayableItem according to its content type. AudioClips go through the AudioClip Play
 * extension. MObjects are triggered and started, then either returned in a new handle or merged
 * into a given parent instance.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Caldavo.Extended {
	public static class MPlayableItemExtension {
		public static MHandle Play(this MPlayableItem item, Vector3 position, float volume = 1f, float pitch = 1f, bool loop = false, float spatialBlend = 1f, AudioMixerGroup mixerGroup = null, MInstance parentInstance = null){
			if (item == null) {return null;}
			switch (item.Type) {
				case MPlayableType.NONE:{ return null; }
				case MPlayableType.AudioClip:{
					AudioClip _a = item.Content as AudioClip;
					return _a.Play(position, volume, pitch, loop, spatialBlend, mixerGroup, parentInstance);
				}
				case MPlayableType.MObject:{
					MObject _o = item.Content as MObject;
					MInstance _i = null;
					MInstanceParameters _p = new MInstanceParameters(-1f,-1d){
						Volume=volume, Pitch=pitch
					};
					// Only a spatialBlend of exactly 0 gives a 2D trigger; any other value places
					// the object at position.
					if (spatialBlend == 0f) {
						_i = _o.Trigger2D(_p);
					} else {
						_i = _o.Trigger(position,_p);
					}
					_i.RequestPlay(-1f,0d);

					if (parentInstance == null) {
						return new MHandle(_i);
					} else {
						// The new instance is already started when its voices are merged into the
						// parent and it is stopped, so the caller receives the parent's handle.
						parentInstance.MergeInstance(_i);
						return parentInstance.Handle;
					}
				}
			}
			return null;
		}
	}
}
