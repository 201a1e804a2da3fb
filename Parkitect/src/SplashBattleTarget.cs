/*
 * Links a decoration to a splash battle ride's target list. A loaded, non-preview target rejoins
 * its ride in Initialize, setSplashBattle links and adds a new one, and onKill removes it.
 */
using UnityEngine;

public class SplashBattleTarget : Deco
{
	[Serialized]
	private SplashBattle splashBattle;

	public override void Initialize()
	{
		base.Initialize();
		if (isDeserialized && !isPreview && splashBattle != null)
		{
			splashBattle.addTarget(this);
		}
	}

	protected override void onKill()
	{
		base.onKill();
		if (splashBattle != null)
		{
			splashBattle.removeTarget(this);
		}
	}

	public void setSplashBattle(SplashBattle splashBattle)
	{
		this.splashBattle = splashBattle;
		splashBattle.addTarget(this);
	}

	public override bool isAvailable()
	{
		return false;
	}

	/// <summary>
	/// Reports the linked ride's root object, or null when no ride is linked.
	/// </summary>
	public override SerializedMonoBehaviour getRootObject()
	{
		if (splashBattle == null)
		{
			return null;
		}
		return splashBattle.getRootObject();
	}
}
