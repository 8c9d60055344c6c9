using NorneFen.GDK;

namespace TORRILIO
{
    /// <summary>
    /// The actions an actor's prefab holds in its actionSet, one field per ActionType, matched to
    /// the enum's values by name through reflection. A character or monster fills the unit
    /// actions and an item the item actions (Equipped, Dropping, Dropped); an action left empty
    /// is not executed.
    /// </summary>
    public class ActionSet : ActionSetEnum<ActionType>
    {
        public static EnumDelegates<object, ActionBase, ActionType> _delegates =
            new EnumDelegates<object, ActionBase, ActionType>(typeof(ActionSet));

        public override EnumDelegates<object, ActionBase, ActionType> delegates { get { return _delegates; } }

        public ActionBase Idle;
        public ActionBase Move;
        public ActionBase Attack;
        public ActionBase Dead;
        public ActionBase Paralyzed;
        public ActionBase Teleport;
        public ActionBase Skill;
        public ActionBase Stun;

        public ActionBase Equipped;
        public ActionBase Dropping;
        public ActionBase Dropped;
    }
}
