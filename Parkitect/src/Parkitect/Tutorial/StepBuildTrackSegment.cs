/*
 * Step that takes over the track builder's segment validation so the player can build only a
 * prescribed kind of segment. The constructor can mark every option unavailable, and the chainable
 * allow and set methods open options and add requirements. onStart installs the step as
 * TrackBuilder's static validator and onFinish clears it. canBuildSegment enforces the
 * requirements, getTrackOptions reports the open options, and the step finishes once onBuilt has
 * been called.
 */
namespace Parkitect.Tutorial
{
	public class StepBuildTrackSegment : TutorialStep, TrackBuilderSegmentValidator
	{
		private readonly string reasonNotAvailable = I18N.GetString("Please follow the tutorial steps.");
		
		/// <summary>
		/// -1 means no size requirement, because canBuildSegment checks size only when this is
		/// above zero.
		/// </summary>
		private int requiredSize = -1;
		/// <summary>
		/// -100 marks no height requirement; any other value must equal the segment's deltaHeight
		/// exactly.
		/// </summary>
		private float requiredDeltaHeight = -100;
		
		private bool requireStraight;
		private bool requireBrake;
		private bool requireLeftCurve;
		
		private bool hasBuilt;
		
		private TrackOptions trackOptions;

		public StepBuildTrackSegment(bool disallowAll)
		{
			// With disallowAll, each listed option gets the tutorial reason text; the allow
			// methods later set isAvailable on the options this step opens.
			if (disallowAll)
			{
				trackOptions.canCurve45.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canCurve90.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canSlope.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildStraight.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildSpecial.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildStation.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildBrakes.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildLifts.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canIncreaseSize.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canDecreaseSize.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canBank.addNotAvailableReason(reasonNotAvailable);
				trackOptions.canRemove.addNotAvailableReason(reasonNotAvailable);
			}
		}

		public override void onStart()
		{
			base.onStart();
			TrackBuilder.segmentValidator = this;
			// The update event is raised after the validator is set, so anything reacting to it
			// already sees this step as the validator.
			InternalEventManager.Instance.RaiseOnUpdateTrackBuilderOptions();
		}

		public override void onFinish()
		{
			base.onFinish();
			TrackBuilder.segmentValidator = null;
		}

		public TrackOptions getTrackOptions()
		{
			return trackOptions;
		}

		public StepBuildTrackSegment allowCurve45()
		{
			trackOptions.canCurve45.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowCurve90()
		{
			trackOptions.canCurve90.isAvailable = true;
			return this;
		}

		public StepBuildTrackSegment allowSlope()
		{
			trackOptions.canSlope.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildStraight()
		{
			trackOptions.canBuildStraight.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildSpecial()
		{
			trackOptions.canBuildSpecial.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildStation()
		{
			trackOptions.canBuildStation.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildBrakes()
		{
			trackOptions.canBuildBrakes.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildHoldingBrakes()
		{
			trackOptions.canBuildHoldingBrakes.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildLifts()
		{
			trackOptions.canBuildLifts.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBuildLSMLaunch()
		{
			trackOptions.canBuildLSMLaunch.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowIncreaseSize()
		{
			trackOptions.canIncreaseSize.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowDecreaseSize()
		{
			trackOptions.canDecreaseSize.isAvailable = true;
			return this;
		}
		
		public StepBuildTrackSegment allowBank()
		{
			trackOptions.canBank.isAvailable = true;
			return this;
		}
		
		/// <summary>
		/// Setting a size also opens both size changes. setRequiredLeftCurve opens curve90 and
		/// setRequireBrake opens brakes, while setRequiredDeltaHeight and setRequireStraight open
		/// nothing.
		/// </summary>
		public StepBuildTrackSegment setRequiredSize(int requiredSize)
		{
			this.requiredSize = requiredSize;
			
			this.allowIncreaseSize();
			this.allowDecreaseSize();
			
			return this;
		}

		public StepBuildTrackSegment setRequiredLeftCurve()
		{
			this.requireLeftCurve = true;
			
			this.allowCurve90();
			
			return this;
		}

		public StepBuildTrackSegment setRequiredDeltaHeight(float requiredDeltaHeight)
		{
			this.requiredDeltaHeight = requiredDeltaHeight;
			return this;
		}

		public StepBuildTrackSegment setRequireStraight()
		{
			requireStraight = true;
			return this;
		}

		public StepBuildTrackSegment setRequireBrake()
		{
			requireBrake = true;
			allowBuildBrakes();
			return this;
		}
		
		public override bool isFinished()
		{
			return base.isFinished() && hasBuilt;
		}

		public void onBuilt()
		{
			hasBuilt = true;
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure returns false with the tutorial
		/// message; a segment that passes them all gets true. For example, with requiredSize 3, a
		/// size 2 segment fails at the first check.
		/// </summary>
		public BuildableObject.CanBuild canBuildSegment(TrackSegment4 segment)
		{
			BuildableObject.CanBuild result = new BuildableObject.CanBuild();
			result.result = true;
			
			if (requiredSize > 0 && segment.size != requiredSize)
			{
				result.result = false;
				result.message = reasonNotAvailable;
				return result;
			}
			
			if (requiredDeltaHeight != -100)
			{
				if (!(segment is ChangeHeight4) || ((ChangeHeight4)segment).deltaHeight != requiredDeltaHeight)
				{
					result.result = false;
					result.message = reasonNotAvailable;
					return result;
				}
			}

			if (requireLeftCurve && !(segment is LeftCurve4))
			{
				result.result = false;
				result.message = reasonNotAvailable;
				return result;
			}

			// The lift option works both ways: when lifts are open every segment must be a lift
			// hill, and when they are closed none may be.
			if (trackOptions.canBuildLifts.isAvailable != segment.isLifthill)
			{
				result.result = false;
				result.message = reasonNotAvailable;
				return result;
			}

			// Opening the station option restricts building to Station segments.
			if (trackOptions.canBuildStation.isAvailable && !(segment is Station))
			{
				result.result = false;
				result.message = reasonNotAvailable;
				return result;
			}

			if (requireStraight && !(segment is Straight4))
			{
				result.result = false;
				result.message = reasonNotAvailable;
				return result;
			}
			
			if (requireBrake && !(segment is Brake))
			{
				result.result = false;
				result.message = reasonNotAvailable;
				return result;
			}

			return result;
		}
	}
	
}
