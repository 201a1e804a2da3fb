/*
 * Inspector-editable display data for one achievement, matched by its platform API name.
 */
using UnityEngine;

[System.Serializable]
public class AchievementData {
    public string apiName;
    public string displayName;
    public string description;
    public Sprite achievedIcon;
    public Sprite unachievedIcon;
    public bool isHidden;
}
