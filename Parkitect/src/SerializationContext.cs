using System;

/// <summary>
/// What is being written or read (a savegame, a blueprint, a scenario), and the header of the file being read,
/// which tells the savegame version to objects that convert older data.
/// </summary>
public class SerializationContext
{
    [Flags]
    public enum Context
    {
        /// <summary>
        /// Bit flags, so one context can combine kinds and masks can test several at once.
        /// </summary>
        Savegame = 1 << 0,
        Blueprint = 1 << 1,
        Scenario = 1 << 2
    }

    public Context contextFlag { get; private set; }

    public FileHeader header;

    public SerializationContext(Context contextFlag)
    {
        this.contextFlag = contextFlag;
    }

    public bool isContext(Context context)
    {
        // True if any given flag is set, e.g. isContext(Savegame | Blueprint) for a savegame
        // context.
        return (contextFlag & context) != 0;
    }
}
