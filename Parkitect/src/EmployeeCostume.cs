using UnityEngine;

/// <summary>
/// An outfit an employee can be hired in: the body parts the employee is stitched from, its default custom colors
/// (the player may change them per costume, kept in Park.employeeCostumeNameColorAssoc under the reference name)
/// and, for entertainer suits, what guests think when they are entertained by it.
/// </summary>
public class EmployeeCostume : ReferenceableScriptableObject
{
    public string costumeName;

    public Sprite customeSprite;

    public BodyPartsContainer bodyPartsContainer;

    /// <summary>
    /// Empty rather than null by default. These are only the defaults; the player's choices are
    /// kept per costume in the park.
    /// </summary>
    public Color[] customColors = new Color[0];

    public string guestThoughtAboutCostume;
}
