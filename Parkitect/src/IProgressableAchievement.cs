/// <summary>
/// An achievement that is unlocked when a stat reaches a value, with the progress shown at some ticks on the way.
/// </summary>
public interface IProgressableAchievement
{
    string name { get; }

    string statName { get; }

    /// <summary>
    /// The stat values at which progress is shown, all below the unlock value.
    /// </summary>
    uint[] getProgressTicks();

    uint getAchievementUnlockValue();
}
