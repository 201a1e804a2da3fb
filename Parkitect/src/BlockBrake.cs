/*
 * Brake variant that marks its segment as a block, block-section and spawn segment. It pushes slow
 * trains toward the ride's lift speed and limits speed only when set to act as a trim brake; that
 * flag and maxSpeed pass through a BlockBrakeSettingsUI.
 */
using UnityEngine;

public class BlockBrake : Brake
{
	protected override float getSpeedLimit()
	{
		// Without trim mode the limit is infinite, so getMaxSpeed falls back to the segment's base
		// limit.
		if (!this.hasSpeedLimit)
		{
			return float.PositiveInfinity;
		}
		return base.getSpeedLimit();
	}

	public override float getAcceleration(Train train)
	{
		if (train.isVelocityBelow(this.track.TrackedRide.liftSpeed))
		{
			return this.track.TrackedRide.liftSpeed;
		}
		return 0f;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI)
	{
		base.applySettingsFromUI(settingsUI);
		if (settingsUI is BlockBrakeSettingsUI)
		{
			BlockBrakeSettingsUI blockBrakeSettingsUI = (BlockBrakeSettingsUI)settingsUI;
			this.maxSpeed = blockBrakeSettingsUI.maxSpeed;
			this.hasSpeedLimit = blockBrakeSettingsUI.actAsTrimBrake;
		}
	}

	protected override BrakeSettingsUI instantiateBrakeSettingsUI()
	{
		// The cast throws unless segmentSettingsUIGO holds a BlockBrakeSettingsUI, and the trim
		// flag is copied onto the new UI.
		BlockBrakeSettingsUI blockBrakeSettingsUI = (BlockBrakeSettingsUI)base.instantiateBrakeSettingsUI();
		blockBrakeSettingsUI.actAsTrimBrake = this.hasSpeedLimit;
		return blockBrakeSettingsUI;
	}

	public override bool isBlockSegment()
	{
		return true;
	}

	public override bool enforcesBlockSectionedMode()
	{
		return true;
	}

	public override bool isSpawnSegment()
	{
		return true;
	}

	[Serialized]
	protected bool hasSpeedLimit;
}
