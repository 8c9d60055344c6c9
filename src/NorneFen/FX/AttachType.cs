namespace NorneFen.FX
{
    /// <summary>
    /// How an effect copy is placed relative to its parent transform.
    /// </summary>
    public enum AttachType
    {
        /// <summary>
        /// Under the parent, so it follows it.
        /// </summary>
        Attach = 0,
        /// <summary>
        /// At the parent's position and rotation, but not under it, so it stays behind.
        /// </summary>
        Position = 1,
    }
}
