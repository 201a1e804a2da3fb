/// <summary>
/// Achievement with a name that only the class can set and lifecycle methods that do nothing.
/// </summary>
class TestAchievement : SerializedRawObject, IUnlockableAchievement, ISerialized {

	public AchievementController achievementController { get; set; }
	public TestAchievement() : base() { }
	public string name {
		
		get;
		private set;
	}
	public void initialize () { }

	public void deInitialize() { }
}
