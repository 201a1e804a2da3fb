using UnityEngine;

/** an experience that represents when the guest took a rest */
public class RestedExperience : Experience {

	public RestedExperience() : base() {}

	public RestedExperience(Vector3 position) : base(position) {}

	/// <summary>
	/// No extra state and no equality override, so the base check alone decides.
	/// </summary>
	public override string getDescription () {
		return I18N.GetString("Took a rest");
	}

}
