/// <summary>
/// A mod: a class in a mod's assembly that the ModManager creates. It is told when the player turns it on or off,
/// and adds or removes its changes to the game then.
/// </summary>
public interface IMod
{
    string Name { get; }

    string Description { get; }

    /// <summary>A name no other mod uses; saved with the objects the mod adds.</summary>
    string Identifier { get; }

    void onEnabled();

    /// <summary>
    /// Must take back what onEnabled added, because the player can turn the mod on again.
    /// </summary>
    void onDisabled();
}
