/// <summary>
/// Completes when a balloon is knocked away by a person who is consuming something at that moment.
/// Events that carry no person are ignored.
/// </summary>
internal class PopBalloonDrinkAchievement : AbstractAchievement
{
    public PopBalloonDrinkAchievement(string name) : base(name)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnBalloonKnockedAway += check;
    }

    private void check(Balloon balloon, Person person)
    {
        if (person != null && person.IsConsuming)
        {
            setCompleted();
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnBalloonKnockedAway -= check;
    }
}
