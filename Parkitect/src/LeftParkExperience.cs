using UnityEngine;

/** an experience that represents when the guest leaves the park */
public class LeftParkExperience : Experience {

	public LeftParkExperience() : base() {}

	public LeftParkExperience(Vector3 position) : base(position) {}

	/// <summary>
	/// Carries no extra state, so equality is left entirely to the base check.
	/// </summary>
	public override string getDescription () {
		return I18N.GetString("Left the park");
	}
}
