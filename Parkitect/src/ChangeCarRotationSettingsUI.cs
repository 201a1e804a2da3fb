/*
 * Shows a world-space angle slider for a track segment's car rotation. Start sets up the slider to
 * cover ±180, places it at the segment's endpoint facing down, and shows the current
 * rotationAngle. Every slider change writes rotationAngle back.
 */
using System;
using UnityEngine;
using Parkitect.UI;

public class ChangeCarRotationSettingsUI : SegmentSettingsUI
{
    [SerializeField]
    private UIBankingAngleSlider angleSlider;

    [NonSerialized]
    public int rotationAngle = 0;

    public virtual void Start()
    {
        angleSlider.angleLimit = 180;
        angleSlider.limitDeltaAngle = false;
        transform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);
        UIWorldSpaceController.Instance.onAddWorldSpaceUI();
        transform.position = trackSegment.getEndpoint();
        transform.rotation = Quaternion.LookRotation(Vector3.down, -trackSegment.getHorizontalDirection());

        angleSlider.OnDeltaAngleChanged += onDeltaAngleChanged;
        // The slider and rotationAngle use opposite signs. onDeltaAngleChanged negates again, so a
        // round trip keeps the value.
        angleSlider.angle = -rotationAngle;
    }

    private void onDeltaAngleChanged(int deltaAngle)
    {
        rotationAngle = -deltaAngle;
    }


}
