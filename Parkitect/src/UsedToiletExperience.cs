/*
 * Records a guest using a toilet and keeps a reference to it for the localized "Used {0}"
 * description.
 */
using UnityEngine;

/** an experience that represents when a guest used a toilet */
public class UsedToiletExperience : Experience {

	[SerializedReference]
	public Toilet toilet {
		get;
		private set;
	}

	public UsedToiletExperience() : base() {}

	public UsedToiletExperience(Vector3 position, Toilet toilet) : base(position) {
		this.toilet = toilet;
	}

	public override string getDescription () {
		string toiletString = "?";
		// Without this check a null toilet reference would throw, so "?" is used instead.
		if(toilet != null) {
			toiletString = toilet.getCustomizedColorizedName();
		}
		return I18N.GetString("Used {0}", toiletString);
	}

}
