namespace NorneFen.FSM
{
	/// <summary>
	/// Per-instance data of a state or an action, made by its NewInstanceData and kept by the
	/// instance that runs it.
	/// </summary>
	public class InstanceDataBase
	{
		/// <summary>
		/// The instance that keeps this data; set when the instance makes it.
		/// </summary>
		public InstanceBase instance { get; internal set; }
	}
}
