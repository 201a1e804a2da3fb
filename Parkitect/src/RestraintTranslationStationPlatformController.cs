/// <summary>
/// Restraint controller which is specifically for the station platforms.
/// </summary>
/// <seealso cref="RestraintTranslationController" />
public class RestraintTranslationStationPlatformController : RestraintTranslationController {

	/// <summary>
	/// The closed pose hides the platforms, so they are turned back on as soon as opening starts
	/// and stay visible while they slide.
	/// </summary>
	protected override void startOpening() {
		base.startOpening();

		foreach (Restraint restraint in restraints) {
			restraint.transform.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Platforms are hidden only once the closed pose is applied, not while they slide toward it.
	/// </summary>
	protected override void setToClosedPosition() {
		base.setToClosedPosition();

		foreach (Restraint restraint in restraints) {
			restraint.transform.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// An instant open also has to undo the hiding done by the closed pose.
	/// </summary>
	protected override void setToOpenedPosition() {
		base.setToOpenedPosition();

		foreach (Restraint restraint in restraints) {
			restraint.transform.gameObject.SetActive(true);
		}
	}

}
