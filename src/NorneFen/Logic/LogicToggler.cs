/*
 * Shows or hides its object through Toggler according to the entries in logics. An entry with no
 * status names, or whose logic is not a StatusLogic, follows that logic's enter and leave events.
 * An entry with names follows status changes and is on while the current status is in its list.
 * OnInitialize subscribes and sets the starting state, OnDestroy unsubscribes in play mode, and
 * mLogicMap maps each logic back to its entry so change events can find its names.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.Logic
{
	[System.Serializable]
	//---------------------------------------------
	// LogicStatus
	//---------------------------------------------
	public class LogicStatus
	{
		public LogicBase			logic;
		public List<string>		statusNameList = new List<string>();
	}
	//---------------------------------------------
	// LogicToggler
	// 지정한 상태 로직의 상태에 따라서 Gameobject Toggling
	//---------------------------------------------
	[AddComponentMenu("NorneFen/NorneFen.Logic Toggler")]
	[ExecuteInEditMode]
	public class LogicToggler : Toggler 
	{
		Dictionary<LogicBase, LogicStatus> mLogicMap = new Dictionary<LogicBase, LogicStatus>();
		
		[HideInInspector]
		public List<LogicStatus> logics = new List<LogicStatus>();
		
		protected override void OnInitialize()
		{
			mLogicMap.Clear();
			// Starts from defaultShow and only ever switches it on, so any entry that is already
			// active, or already in a listed status, makes the object visible.
			bool show = defaultShow;
			if(_debug)
				LogMon.Log("LogicToggler.OnIntialize() : " + transform.GetHierarchyPath(), null);
			
			for(int i = 0; i < logics.Count; i++)
			{
				var status = logics[i];
				
				if(status.logic == null)
					continue;
				
				// The entry itself is redirected to the replacement, so later calls, including
				// OnDestroy, work on the replacement.
				if(status.logic.replacement)
					status.logic = status.logic.replacement;
				
				// Dictionary.Add throws if two entries reference the same logic.
				mLogicMap.Add(status.logic, status);
				
				var statusLogic = status.logic as StatusLogic;
				if((status.statusNameList.Count == 0) || statusLogic == null)
				{
					status.logic.onEnterLogic.Add(OnEnterLogic);
					status.logic.onLeaveLogic.Add(OnLeaveLogic);
					
					if(status.logic.isActive)
						show = true;
				}
				else
				{
					statusLogic.onChangeStatusBase.Add(OnChangeStatus);
					
					if(statusLogic.isActive && status.statusNameList.Contains(statusLogic.statusName))
						show = true;
				}
			}
			Toggle(show);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if(_debug)
                LogMon.Log("LogicToggler.OnDestroy()", this);
            if (!Application.isPlaying)
                return;
			
			for(int i = 0; i < logics.Count; i++)
			{
				var status = logics[i];
				
				if(status.logic == null)
					continue;
				
				status.logic.onEnterLogic.Remove(OnEnterLogic);
				status.logic.onLeaveLogic.Remove(OnLeaveLogic);
				
				var statusLogic = status.logic as StatusLogic;
				if(statusLogic)
				{
					statusLogic.onChangeStatusBase.Remove(OnChangeStatus);
				}
			}
		}
		
		//--------------------------------------------------------
		void OnEnterLogic(LogicBase logic)
		{
			Toggle(true);
		}
		//--------------------------------------------------------
		void OnLeaveLogic(LogicBase logic)
		{
			Toggle(false);
		}
		//--------------------------------------------------------
		void OnChangeStatus(StatusLogic logic, int prevStatus, int nextStatus)
		{
			if(_debug)
				LogMon.Log("LogicToggler (" + name + ") OnChangeStatus()", null);

			// A change may come from a logic that replaced a mapped one; the lookup then falls
			// back to the mapped logic whose replacement it is, or ignores the event.
			if(!mLogicMap.ContainsKey(logic))
			{
				bool hasReplacement = false;
				foreach(var pair in mLogicMap)
				{
					if(pair.Key.replacement == logic)
					{
						hasReplacement = true;
						logic = pair.Key as StatusLogic;
						break;
					}
				}
				
				if(!hasReplacement)
					return;
			}
			var status = mLogicMap[logic];
			
			// nextStatus indexes the logic's statusNames, so listed names must match enum names.
			// With None, Load, Play and a list holding Play, nextStatus 2 turns the object on.
			// Toggle is called only when the state changes.
			if(status.statusNameList.Contains(logic.statusNames[nextStatus]))
			{
				if(!isOn)
					Toggle(true);
			}
			else
			{
				if(isOn)
					Toggle(false);
			}
		}
		
		/// <summary>
		/// Rebuilds only the map; it neither subscribes nor unsubscribes, and it does not apply the
		/// replacement redirection done in OnInitialize.
		/// </summary>
		public void UpdateLogics()
		{
			mLogicMap.Clear();
			
			for(int i = 0; i < logics.Count; i++)
			{
				var status = logics[i];
				if(status.logic != null)
					mLogicMap.Add(status.logic, status);
			}
		}
	}
}
