/// <summary>
/// The path tiles of a park entrance building on the park's side. Guests arriving on one pay the entrance fee and
/// enter the park (Guest), guests in the park don't wander out over them, items aren't dropped on them, and the land
/// under them gets no park fence and isn't changed by land ownership tools (Park, LandPatch).
/// </summary>
public class GuestEntrance : Path
{
}
