/*
 * Records the station controller at which a guest entered an attraction, and looks up the
 * attraction from it whenever needed, so the description reads "Entered" plus the ride's current
 * name.
 */
using UnityEngine;

/** an experience that stores a station controller at which the guest entered the attraction */
public class EnteredAttractionExperience : Experience
{
    [SerializedReference]
    public StationController stationController { get; private set; }

    public EnteredAttractionExperience() : base()
    {
    }

    public EnteredAttractionExperience(Vector3 position, StationController stationController) : base(position)
    {
        this.stationController = stationController;
    }

    public Attraction getAttraction()
    {
        if (stationController == null)
        {
            return null;
        }

        return stationController.getAttraction();
    }

    public override bool isEqualTo(Experience other)
    {
        // Equal only for the same station controller, so entries at two stations of one attraction
        // count as different.
        return base.isEqualTo(other) && stationController == (other as EnteredAttractionExperience).stationController;
    }

    public override string getDescription()
    {
        // With no station controller or no attraction, the shown name is a question mark.
        string ride = "?";
        Attraction attraction = getAttraction();
        if (attraction != null)
        {
            ride = attraction.getCustomizedColorizedName();
        }

        return I18N.GetString("Entered {0}", ride);
    }
}
