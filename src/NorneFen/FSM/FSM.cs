using UnityEngine;

namespace NorneFen.FSM
{
	/// <summary>
	/// A finite state machine graph: its states are node containers and the transitions between
	/// them connection containers. Instances (InstanceBase) run it, each with its own data.
	/// </summary>
	public class FSM : MonoBehaviour
	{
		/// <summary>
		/// The state an instance enters when it starts playing.
		/// </summary>
		public StateBase startState;
	}
}
