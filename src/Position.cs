//============================================================
public enum Position
{
    /// <summary>
    /// Explicit values 0 to 2 keep casts stable if the members are reordered.
    /// </summary>
    Middle = 0,
    Bottom = 1,
    Bottom02 = 2,
}
