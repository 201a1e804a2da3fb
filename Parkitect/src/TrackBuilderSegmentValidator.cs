/*
 * Contract that supplies track options, checks each segment before it is built, and is called once
 * building is done.
 */
using UnityEngine;

public interface TrackBuilderSegmentValidator
{
	TrackOptions getTrackOptions();

	BuildableObject.CanBuild canBuildSegment(TrackSegment4 segment);

	void onBuilt();
}
