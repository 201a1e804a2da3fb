/*
 * Runs a staff room that keeps persistent counts of staff served and staff currently inside, and
 * raises an event after each change so listeners such as its info window can refresh. Each update
 * spins a fan faster while the entrance is connected and slows it otherwise. Unity's visibility
 * callbacks switch the component on and off, and it starts switched off.
 */
using Parkitect.UI;
using UnityEngine;

public class StaffRoom : UtilityBuilding, IUpdateEvent, IEventedObject
{
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int staffServedCount { get; private set; }
	
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int staffInsideCount { get; private set; }
	
	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
	
	public Transform fan;
	/// <summary>
	/// Rotation rate in degrees per second, kept between 0 and 500.
	/// </summary>
	private float fanSpeed = 0.0f;

	public MainThreadEvent OnStaffServedCountChanged = new MainThreadEvent();
	public MainThreadEvent OnStaffInsideCountChanged = new MainThreadEvent();

	public override void eventStart()
	{
		base.eventStart();
		// Switches the component off at start; OnBecameVisible switches it back on once a renderer
		// is seen.
		OnBecameInvisible();
	}

	public void eventUpdate()
	{
		//rotate fan 
		if (entrance != null && entrance.getConnected().Length > 0)
		{
			// Spins up by 2 per update and down by 4, so from rest the fan reaches 500 after 250
			// connected updates, and from 500 it stops after 125 updates without a connection.
			fanSpeed += 2;
		}
		else
		{
			fanSpeed -= 4;
		}
		
		if (fanSpeed > 500)
		{
			fanSpeed = 500;
		}

		if (fanSpeed < 0)
		{
			fanSpeed = 0;
		}
		
		// Multiplying by deltaTime turns the rate into degrees per second, whatever the frame
		// rate.
		fan.Rotate(Vector3.up, fanSpeed * Time.deltaTime);
	}

	private void OnBecameVisible()
	{
		enabled = true;
	}
    
	private void OnBecameInvisible()
	{
		enabled = false;
	}
	
	public override void onOpenInfoWindow()
	{
		UtilityBuildingInfoWindow staffRoomInfoWindow =
			UIWindowsController.Instance.spawnWindowFromPrefab<UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.staffRoomInfoWindowGO, this);

		staffRoomInfoWindow.setObject(this);
	}
	
	public void increaseStaffServedCount()
	{
		this.staffServedCount++;
		OnStaffServedCountChanged.raise();
	}
	
	public void increaseStaffInsideCount()
	{
		this.staffInsideCount++;
		OnStaffInsideCountChanged.raise();
	}
	
	public void decreaseStaffInsideCount()
	{
		this.staffInsideCount--;
		OnStaffInsideCountChanged.raise();
	}
	
	public override string getAdditionalStatsString()
	{
		string txt = I18N.GetString("<b>Staff served:</b> {0}", new object[]
		{
			TextUtility.formatNumber(this.staffServedCount)
		});

		return txt;
	}
}
