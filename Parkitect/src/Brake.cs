/*
 * Straight segment that caps train speed at a configurable maxSpeed, except while the ride marks
 * this brake as broken. The value reaches a settings UI cloned from the segmentSettingsUIGO prefab
 * through loadSettingsToUI, and applySettingsFromUI reads the edited value back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Brake : Straight4
{
	public override float getMaxSpeed(Train train, int trackSegmentIndex)
	{
		// The smaller of this brake's limit and the segment's own limit wins; an infinite brake
		// limit leaves the base value unchanged.
		return Mathf.Min(this.getSpeedLimit(), base.getMaxSpeed(train, trackSegmentIndex));
	}

	protected virtual float getSpeedLimit()
	{
		if (this.track.TrackedRide.brokenBrake == this)
		{
			return float.PositiveInfinity;
		}
		return this.maxSpeed;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI)
	{
		base.applySettingsFromUI(settingsUI);
		if (settingsUI is BrakeSettingsUI)
		{
			BrakeSettingsUI brakeSettingsUI = (BrakeSettingsUI)settingsUI;
			this.maxSpeed = brakeSettingsUI.maxSpeed;
		}
	}

	public override IEnumerable<SegmentSettingsUI> loadSettingsToUI()
	{
		foreach (SegmentSettingsUI segmentSettingsUI in base.loadSettingsToUI())
		{
			yield return segmentSettingsUI;
		}
		// The brake UI always comes after every UI the base segment yields.
		yield return this.instantiateBrakeSettingsUI();
		yield break;
	}

	protected virtual BrakeSettingsUI instantiateBrakeSettingsUI()
	{
		BrakeSettingsUI brakeSettingsUI = UnityEngine.Object.Instantiate<BrakeSettingsUI>(this.segmentSettingsUIGO);
		brakeSettingsUI.maxSpeed = this.maxSpeed;
		return brakeSettingsUI;
	}

	public override bool isBrake()
	{
		return true;
	}

	public BrakeSettingsUI segmentSettingsUIGO;

	[Serialized]
	protected float maxSpeed = 2.777778f;
}
