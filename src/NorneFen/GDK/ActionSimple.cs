namespace NorneFen.GDK
{
    /// <summary>
    /// Actions of an ActorSimple; Idle, the default, stands for no current action.
    /// </summary>
    public enum ActionSimple
    {
        Idle,
        Move,
    }
}
