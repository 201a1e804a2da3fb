/// <summary>
/// The kinds of colour wish a unique person can have for a colour slot (UniquePerson.PersonColor): RANDOM leaves the
/// colour to the palette (e.g. the hairstyle's hair colours), otherwise the person's own colour is used.
/// </summary>
public static class ColorPaletteWithDesired
{
    public static class ColorDesire
    {
        public static class ColorDesireType
        {
            /// <summary>
            /// The same value as UniquePerson.PersonColor.Type.RANDOM, so the two compare equal; as
            /// a const it also works in switch cases.
            /// </summary>
            public const UniquePerson.PersonColor.Type RANDOM = UniquePerson.PersonColor.Type.RANDOM;
        }
    }
}
