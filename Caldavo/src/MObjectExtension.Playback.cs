using System;
using UnityEngine;
using Caldavo;
using Caldavo.Extended;

public static class MObjectExtension
{
	//2D Surround
	public static MHandle Play2D(this MObject obj, float panning = 0f, float inputParameter = -1f, float volume = 1f, float delayTime = 0f)
	{
		// A null object plays nothing and yields a null handle.
		if (obj == null)
		{
			return null;
		}

		//Generic info with car as target of RTPC etc.
		MInstanceParameters parameters = new MInstanceParameters(-1f, -1)
		{
			InputParameter = inputParameter,
			Volume = volume,
			Pan = panning,
			Delay = delayTime
		};

		return Play2D(obj, parameters);
	}

	public static MHandle Play2D(this MObject obj, MInstanceParameters parameters)
	{
		if (obj == null)
		{
			return null;
		}

		var instance = obj.Trigger2D(parameters);

		return obj.PlayInstance(instance, parameters);
	}

	//Surround in the area of an object or at a point. Sticking to an object is complicated - use MObjectEmitterExtension!
	//Note: the surround object becomes the parent. If you parent the object to something else, you will lose surround.
	public static MHandle PlayFlat(this MObject obj, Transform parent, float volume = 1f, float inputParameter = -1f)
	{
		if (obj == null)
		{
			return null;
		}

		var parameters = new MInstanceParameters(-1f, -1)
		{
			InputParameter = inputParameter,
			Volume = volume
		};

		return PlayFlat(obj, parent, parameters);
	}

	public static MHandle PlayFlat(this MObject obj, Transform parent, MInstanceParameters parameters)
	{
		if (obj == null)
		{
			return null;
		}

		var instance = obj.Trigger(parent, parameters, true);

		// A failed trigger returns null before a handle is built, so SetFlatPosition only ever
		// receives a live instance.
		if (instance == null)
		{
			return null;
		}

		var newHandle = new MHandle(instance);

		MFlatPanning.SetFlatPosition(newHandle, parent);

		return obj.PlayInstance(instance, parameters);
	}

	//Plays in 3d space. Give an emitter or a point.
	//Note: the MEmitter also queries the object and asks if continuous is needed.
	public static MHandle Play(this MObject obj, Transform parent, float inputParameter, float volume = 1f, float delayTime = 0f)
	{
		if (obj == null)
		{
			return null;
		}

		//Generic info with car as target of RTPC etc.
		MInstanceParameters parameters = new MInstanceParameters(-1f, -1)
		{
			InputParameter = inputParameter,
			Volume = volume,
			Delay = delayTime
		};

		return Play(obj, parent, parameters);
	}

	/// <summary>
	/// Parameters may be null and are passed unchanged to Trigger and PlayInstance.
	/// </summary>
	public static MHandle Play(this MObject obj, Transform parent, MInstanceParameters parameters = null)
	{
		if (obj == null)
		{
			return null;
		}

		var instance = obj.Trigger(parent, parameters);

		return obj.PlayInstance(instance, parameters);
	}

	internal static MHandle Play(this MObject obj, Vector3 position, float inputParameter = -1f, float volume = 1f, float delayTime = 0f)
	{
		if (obj == null)
		{
			return null;
		}

		//Generic info with car as target of RTPC etc.
		MInstanceParameters parameters = new MInstanceParameters(-1f, -1)
		{
			InputParameter = inputParameter,
			Volume = volume,
			Delay = delayTime
		};

		return Play(obj, position, parameters);
	}

	public static MHandle Play(this MObject obj, Vector3 position, MInstanceParameters parameters)
	{
		if (obj == null)
		{
			return null;
		}

		var instance = obj.Trigger(position, parameters);

		return obj.PlayInstance(instance, parameters);
	}

	//Note, stop all wont work on loops!
	public static bool Stop(this MObject input, MUtil.StopMode stopMode = Caldavo.MUtil.StopMode.all, float fadeTime = -1f, MUtil.EasingCurve fadeOutCurve = Caldavo.MUtil.EasingCurve.linear)
	{
		if (input == null)
		{
			return false;
		}

		//Eplictit privilage
		var instances = input.activeInstances;
		// Nothing playing counts as success; only a null object returns false.
		if (instances == null || instances.Count <= 0)
		{
			return true;
		}

		switch(stopMode)
		{
			case Caldavo.MUtil.StopMode.all:
			{
				//Stop all cannot stop endless loops and only managed via Stop Node with "all intance of asset"
				for (int i=instances.Count-1; i>=0; --i)
				{
					// Null entries are skipped; every other instance gets the same fade time.
					if (instances[i] != null)
					{
						instances[i].RequestStop(fadeTime);
					}
				}
				return true;
				///End case stopAll
			}
			case Caldavo.MUtil.StopMode.oldest:
			{
				//Privilage
				MInstance oldest = null;
				for (int i=0; i<instances.Count; ++i)
				{
					if (oldest == null)
					{
						if (instances[i] != null)
						{
							oldest = instances[i];
						}
						continue;
					}

					// The largest Age wins; on a tie the earlier entry stays.
					if (instances[i] != null && oldest.Age < instances[i].Age)
					{
						oldest = instances[i];
					}
				}
				if (oldest != null)
				{
					oldest.RequestStop(fadeTime);
					return true;
				}
				// A list holding only nulls falls through to return false.
				break;
				//End oldest
			}
			case Caldavo.MUtil.StopMode.youngest:
			{
				//Privilage
				MInstance youngest = null;
				for (int i=0; i<instances.Count; ++i)
				{
					if (youngest == null)
					{
						if (instances[i] != null)
						{
							youngest = instances[i];
						}
						continue;
					}

					// The smallest Age wins; on a tie the earlier entry stays.
					if (instances[i] != null && youngest.Age > instances[i].Age)
					{
						youngest = instances[i];
					}
				}
				if (youngest != null)
				{
					youngest.RequestStop(fadeTime);
					return true;
				}
				break;
				//End youngest
			}
		}

		// Also reached for any stop mode not handled above.
		return false;
		//End switch
	}

	///Utility
	public static bool ContainsQuadAmbience(this MObject obj)
	{
		// Recurses through nested MPlayables, so a quad ambience anywhere in the tree counts.
		if (obj is MQuadAmbience)
		{
			return true;
		}

		if (obj is MPlayable)
		{
			foreach(var item in (obj as MPlayable).PItems)
			{
				if (item.Type != MPlayableType.MObject)
				{
					continue;
				}

				// Content that is not an MObject becomes null here. The call still returns false,
				// because extension methods run on null and neither type test matches null.
				if ((item.Content as MObject).ContainsQuadAmbience())
				{
					return true;
				}
			}
		}

		return false;
	}
}
