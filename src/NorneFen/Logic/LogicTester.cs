/*
 * Starts the assigned logic, or sends it to the status named in status when it is a StatusLogic;
 * for other logic types EnterStatus does nothing.
 */
using UnityEngine;

namespace NorneFen.Logic
{
	//-----------------------------------
	// LogicTester
	//-----------------------------------
	public class LogicTester : MonoBehaviour 
	{
		[HideInInspector]
		public LogicBase            logic;
		
		[HideInInspector] 
		public string status;
		
		public void EnterLogic()
		{
			logic.EnterLogic();
		}
		
		public void EnterStatus()
		{
			var statusLogic = logic as StatusLogic;
			if(!statusLogic)
				return;
			
			statusLogic.EnterStatus(status);
		}
	}
}
