using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.FSM
{
	/// <summary>
	/// Runs an FSM for one owner. While playing, each frame it follows the first triggered
	/// transition of its current state and then updates the state it is in. The data of every
	/// state and action it runs is kept here, one object for each.
	/// </summary>
	public class InstanceBase : MonoBehaviour
	{
		public FSM fsm;
		public bool debug;

		Dictionary<IInstanceDataProcessor, InstanceDataBase> mInstanceDatas = new Dictionary<IInstanceDataProcessor, InstanceDataBase>();

		public bool isPlaying { get; private set; }

		public StateBase currentState { get; private set; }

		/// <summary>
		/// The processor's data for this instance. With add, a missing one is made by the processor
		/// on first request; a processor without data gives null.
		/// </summary>
		public InstanceDataBase GetInstanceData(IInstanceDataProcessor processor, bool add)
		{
			if (processor == null)
				return null;

			InstanceDataBase data;
			if (mInstanceDatas.TryGetValue(processor, out data))
				return data;

			if (!add)
				return null;

			// A null result is kept as well, so the processor is asked only once.
			data = processor.NewInstanceData(this);
			if (data != null)
				data.instance = this;
			mInstanceDatas.Add(processor, data);
			return data;
		}

		protected virtual void ClearData()
		{
			mInstanceDatas.Clear();
		}

		/// <summary>
		/// Enters the start state of the FSM.
		/// </summary>
		public void Play()
		{
			if (isPlaying)
				return;

			if (!fsm || !fsm.startState)
			{
				LogMon.LogError("InstanceBase.Play() error : no FSM or start state (" + name + ") !!!", this);
				return;
			}

			isPlaying = true;
			ChangeState(fsm.startState);
		}

		/// <summary>
		/// Leaves the current state and drops the data, so the next Play starts afresh.
		/// </summary>
		public void Stop()
		{
			if (!isPlaying)
				return;

			ChangeState(null);
			isPlaying = false;
			ClearData();
		}

		public void ChangeState(StateBase newState)
		{
			var oldState = currentState;
			var oldData = oldState ? GetInstanceData(oldState, true) : null;
			var newData = newState ? GetInstanceData(newState, true) : null;

			if (debug)
				LogMon.Log("InstanceBase.ChangeState() : " + name + " (" + (oldState ? oldState.name : "None") + " -> " + (newState ? newState.name : "None") + ")", this);

			if (oldState)
				oldState.LeaveState(this, newState, oldData, newData);

			currentState = newState;

			if (newState)
				newState.EnterState(this, oldState, oldData, newData);
		}

		protected virtual void Update()
		{
			if (!isPlaying || !currentState)
				return;

			var state = currentState;
			var stateData = GetInstanceData(state, true);
			var connections = state.node.startConnections;
			for (int i = 0; i < connections.Count; ++i)
			{
				var transition = connections[i] as TransitionBase;
				if (!transition)
					continue;

				var nextState = transition.connection.endContainer as StateBase;
				if (!nextState)
					continue;

				if (transition.IsTriggered(this, stateData))
				{
					ChangeState(nextState);
					break;
				}
			}

			// A transition may have stopped the instance or left it without a state.
			if (isPlaying && currentState)
				currentState.UpdateState(this, GetInstanceData(currentState, true));
		}
	}
}
