//============================================================
public enum RandomMoveCoordinates
{
    /// <summary>
    /// None is 0, the value that an uninitialized field of this enum holds.
    /// </summary>
    None = 0,
    XY = 1,
    XZ = 2,
    YZ = 3,
    XYZ = 4,
}
