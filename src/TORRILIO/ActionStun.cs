namespace TORRILIO
{
    /*
     * @brief Stun
     */
    /// <summary>
    /// Paralysis under the Stun status: arg is the duration in seconds, and the character is
    /// stunned until that runs out or a stop is asked for.
    /// </summary>
    public class ActionStun : ActionParalyzed
    {
        public override ActionType      actionType
        {
            get
            {
                return ActionType.Stun;
            }
        }

        protected override CharacterStatus status { get { return CharacterStatus.Stun; } }
    }
}
