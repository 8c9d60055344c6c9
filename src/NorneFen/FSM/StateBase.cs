using System;
using NorneFen.Nodes;

namespace NorneFen.FSM
{
	/// <summary>
	/// A state of an FSM. Transitions start and end at it; an instance enters it, updates it every
	/// frame while in it, and leaves it for the next state.
	/// </summary>
	public abstract class StateBase : NodeContainer, IInstanceDataProcessor
	{
		/// <summary>
		/// The data this state keeps for each instance; none by default.
		/// </summary>
		public virtual InstanceDataBase NewInstanceData(InstanceBase instance)
		{
			return null;
		}

		public override bool CanBeStarted(Type connectionType)
		{
			return connectionType == typeof(TransitionBase) || connectionType.IsSubclassOf(typeof(TransitionBase));
		}

		public override bool CanBeEnded(Type connectionType)
		{
			return connectionType == typeof(TransitionBase) || connectionType.IsSubclassOf(typeof(TransitionBase));
		}

		#region state methods

		protected virtual void OnEnter(InstanceBase instance, StateBase oldState, InstanceDataBase oldData, InstanceDataBase newData)
		{
		}

		protected virtual void OnLeave(InstanceBase instance, StateBase newState, InstanceDataBase oldData, InstanceDataBase newData)
		{
		}

		protected virtual void OnUpdate(InstanceBase instance, InstanceDataBase instanceData)
		{
		}

		#endregion

		#region instance calls

		/// <summary>
		/// oldData is the data of the state left, newData this state's data.
		/// </summary>
		public void EnterState(InstanceBase instance, StateBase oldState, InstanceDataBase oldData, InstanceDataBase newData)
		{
			OnEnter(instance, oldState, oldData, newData);
		}

		/// <summary>
		/// oldData is this state's data, newData the data of the state entered.
		/// </summary>
		public void LeaveState(InstanceBase instance, StateBase newState, InstanceDataBase oldData, InstanceDataBase newData)
		{
			OnLeave(instance, newState, oldData, newData);
		}

		public void UpdateState(InstanceBase instance, InstanceDataBase instanceData)
		{
			OnUpdate(instance, instanceData);
		}

		#endregion
	}
}
