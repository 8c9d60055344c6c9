/*
 * Tells whether an action instance attacks: a basic Attack counts, and a Skill counts only if its
 * arg is a Skill marked as an attack skill.
 */
namespace TORRILIO
{
    public static class ActionInstanceExtension
    {
        // ################################################
        // # Common Methods
        // ################################################
        public static bool              IsAttackAction(this NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            // Instances whose action is not this project's Action count as non-attacks.
            var action                      = actionInstance.action as Action;
            if (!action)
            {
                return false;
            }
            if (action.actionType == ActionType.Attack)
            {
                return true;
            }
            if (action.actionType == ActionType.Skill)
            {
                // A Skill action with no Skill in its arg is not an attack.
                var skill                   = actionInstance.arg as Skill;
                if (!skill)
                {
                    return false;
                }
                if (skill.isAttackSkill)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
