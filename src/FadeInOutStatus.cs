//============================================================
public enum FadeInOutStatus
{
    /// <summary>
    /// In is 0, so an unset field of this enum reads as In.
    /// </summary>
    In = 0,
    Out = 1,
    InOut = 2,
    In_OutAfterCollision = 3,
    InAfterCollision = 4,
    OutAfterCollision = 5,
    InOutAfterCollision = 6,
}
