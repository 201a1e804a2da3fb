/*
 * Records a guest watching an attraction they walked by, storing the attraction itself rather than
 * a station controller.
 */
using UnityEngine;

/** an experience that stores a attraction that the guest walked by */
public class WatchedAttractionExperience : Experience {

	[SerializedReference]
	public Attraction attraction {
		get;
		private set;
	}

	public WatchedAttractionExperience() : base() {}

	public WatchedAttractionExperience(Vector3 position, Attraction attraction) : base(position) {
		this.attraction = attraction;
	}

	public override bool isEqualTo(Experience other) {
		// Matches only entries about the same attraction, in addition to the base comparison.
		return base.isEqualTo(other) && attraction == (other as WatchedAttractionExperience).attraction;
	}

	public override string getDescription () {
		string ride = "?";
		// A null attraction gives "Watched ?" instead of a null dereference.
		if(this.attraction != null) {
			ride = this.attraction.getCustomizedColorizedName();
		}
		return I18N.GetString("Watched {0}", ride);
	}
}
