// The mouse cursors the game shows; CursorManager looks up the texture of each in its configurations.
public enum CursorType
{
    DEFAULT,
    DEFAULT_FORCE,
    CONSTRUCT,
    COLOR_PICKING,
    COLOR_DRAWING,
    PICKUP,
    ADD_OBJECT,
    RECTANGLE_SELECTION
}
