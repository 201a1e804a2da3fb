/*
 * Starts MObject instances with an optional delay. Also provides Trigger overloads that fill in
 * default parameters when none are given, then hand off to MCoreLogic to build an instance
 * attached to a transform, placed at a position, or 2D.
 */
using UnityEngine;
using Caldavo.Extended.Reflection;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Checksum;

using System.Security.Cryptography;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;

namespace Caldavo {
	public static class MObjectExtension {

		internal static MHandle PlayInstance(this MObject obj, MInstance inst, MInstanceParameters parameters)
        {

            //Sanity Checks 
			if (obj == null) {return null;}
			if (inst == null) {return null;}

			// Reuses the instance's existing handle when it has one instead of wrapping it again.
			MHandle r = inst.Handle;
			if (r == null) {r = new MHandle(inst);}

			//Get DelayTime if set
			float delay = obj._delayTime;
			// The delay is the object's own delay plus the per-call one; for example, 0.5 and 0.25
			// give 0.75.
			if (parameters != null) { delay += parameters.Delay; }
			if (delay > 0f) {
				// A positive delay hands the instance to a coroutine on the MDelay singleton and
				// returns the handle at once, without playing it here.
				MDelay.Instance.StartCoroutine(obj.Delay(delay, inst));
				return r;
			} 
			
            return global::HandleExtension.Play(r, -1f, 0d);
        }

        public static MInstance Trigger(this MObject obj, Transform parent, MInstanceParameters parameters, bool flat = false)
        {
			if (obj == null) {return null;}
			if (parameters == null) {parameters = new MInstanceParameters(-1f,-1d);}
			return MCoreLogic.Trigger(obj,parent,parameters,flat);
		}

		public static MInstance Trigger(this MObject obj, Vector3 position, MInstanceParameters parameters)
        {
			if (obj == null) {return null;}
			if (parameters == null) {parameters = new MInstanceParameters(-1f,-1d);}
			return MCoreLogic.Trigger(obj,position,parameters);
		}

		public static MInstance Trigger2D(this MObject obj, MInstanceParameters parameters)
        {
			if (obj == null) {return null;}
			if (parameters == null) {parameters = new MInstanceParameters(-1f,-1d);}
			return MCoreLogic.Trigger2D(obj,parameters);
		}

	}

}
