using NorneFen.Nodes;

namespace NorneFen.FSM
{
	/// <summary>
	/// A connection from one state to another. An instance in the start state moves to the end
	/// state once the transition is triggered; a plain transition never is.
	/// </summary>
	public abstract class TransitionBase : ConnectionContainer
	{
		/// <summary>
		/// Checked every frame while the instance is in the state this transition starts from;
		/// instanceData is that state's data for the instance.
		/// </summary>
		public virtual bool IsTriggered(InstanceBase instance, InstanceDataBase instanceData)
		{
			return false;
		}
	}
}
