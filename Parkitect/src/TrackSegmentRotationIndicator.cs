/*
 * Turns an indicator around its local Y axis to the segment's car rotation angle, keeping its
 * other local Euler angles.
 */
using UnityEngine;

public class TrackSegmentRotationIndicator : MonoBehaviour
{

    public Transform rotationIndicationObject;

	public void setTrackSegment(TrackSegment4 trackSegment) {

        //rotate the arrow in the corresponding direction
        Vector3 rotation = rotationIndicationObject.localEulerAngles;
        rotation.y = trackSegment.specialValueCarRotationAngle;
        rotationIndicationObject.localEulerAngles = rotation;
    }

}
