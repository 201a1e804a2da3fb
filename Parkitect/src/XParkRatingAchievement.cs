/// <summary>
/// Listens for park rating changes between initialize and deInitialize, and completes when the park
/// has over 300 guests and an overall rating of at least unlockValue.
/// </summary>
class XParkRatingAchievement : AbstractAchievement {

	private readonly float unlockValue;
	public XParkRatingAchievement(string name, float unlockValue) : base(name) {
		this.unlockValue = unlockValue;
	}

	public override void initialize() {
		EventManager.Instance.OnParkRatingChanged += check;
	}

	private void check() {
		if(GameController.Instance.park.getGuestCount() > 300 && GameController.Instance.park.parkInfo.getOverallRating() >= unlockValue) {
			setCompleted();
		}
	}

	public override void deInitialize() {
		EventManager.Instance.OnParkRatingChanged -= check;
	}
}
