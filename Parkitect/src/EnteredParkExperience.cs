using UnityEngine;

/** an experience that represents when the guest enters the park */
public class EnteredParkExperience : Experience
{
    public EnteredParkExperience() : base()
    {
    }

    public EnteredParkExperience(Vector3 position) : base(position)
    {
    }

    public override string getDescription()
    {
        // Fixed text: this experience refers to nothing but its position.
        return I18N.GetString("Entered the park");
    }
}
