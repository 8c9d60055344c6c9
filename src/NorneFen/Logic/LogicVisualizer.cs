/*
 * Draws a debug tree of a logic hierarchy with immediate-mode GUI. OnGUILogic writes one label per
 * logic, indented by depth; for a StatusLogic it adds one line per status after the first and
 * draws that status's child logics recursively beneath it. AddLine and AddButton advance the
 * layout state in mLabelRect, mDepth and mLineCount, which the recursion shares. Status change
 * events fill chaingingStatus, which SetStatusColor uses to fade a status's text toward or away
 * from yellow after a change. Awake switches the component off, and Start, when enabled, turns on
 * LogicBase.debugTrace and subscribes to status changes.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace NorneFen.Logic
{
	//-----------------------------------
	// LogicVisualizer
	//-----------------------------------
	public class LogicVisualizer : MonoBehaviour 
	{
		public LogicBase	rootLogic;
		
		public Color		activeContentColor 	= Color.red;
		public Color		normalContentColor 	= Color.white;
		public Color		inactiveContentColor = Color.gray;
		
		//
		// visualize options
		//
		public float		depthIndentation = 50;
		/// <summary>
		/// Seconds over which a status color fades after a change.
		/// </summary>
		public float		eventFadeTime = 1.0f;
		
		float				mLabelHeight = 20.0f;
		int					mLineCount;
		Rect				mLabelRect;
		int					mOrgFontSize;
		int					mDepth;
		
		/// <summary>
		/// Logics whose call stacks are currently expanded; the Trace Info button adds or removes
		/// them.
		/// </summary>
		HashSet<LogicBase>	tracingLogics = new HashSet<LogicBase>();
        
        /// <summary>
        /// entered is true for the status that was just entered and false for the one just left;
        /// eventTime is the Time.time of that change.
        /// </summary>
        struct Status
        {
            public bool entered;
            public bool active;
            public float eventTime;
            
            /// <summary>
            /// The parameter order is active, entered, time, which differs from the field order.
            /// </summary>
            public Status(bool a, bool e, float t)
            {
                active      = a;
                entered     = e;
                eventTime   = t;
            }
        }
        
        Dictionary<LogicBase, Dictionary<string, Status>>  chaingingStatus = new Dictionary<LogicBase, Dictionary<string, Status>>();
        
		public GUISkin guiSkin;
		
		void Awake()
		{
			enabled = false;
		}
		
		void Start() 
		{
			if(enabled)
            {
				LogicBase.debugTrace = true;
                // The same static event is unsubscribed again in OnDestroy.
                LogicBase.onChangeAllStatus.Add(OnChangeStatus);
            }
			else
            {
				LogicBase.debugTrace = false;
                LogicBase.onChangeAllStatus.Remove(OnChangeStatus);
            }
		}
		
		void OnDestroy()
		{
			LogicBase.onChangeAllStatus.Remove(OnChangeStatus);
		}
        
        void OnChangeStatus(LogicBase logic, string prevStatus, string nextStatus)
        {
            // Both sides of each change get a record with the current time, so the left status
            // fades back from yellow and the entered one fades toward it.
            if(!chaingingStatus.ContainsKey(logic))
                chaingingStatus.Add(logic, new Dictionary<string, Status>());
                
            var statusMap = chaingingStatus[logic];
            if(!statusMap.ContainsKey(prevStatus))
                statusMap.Add(prevStatus, new Status(logic.isActive, false, Time.time));
            else
                statusMap[prevStatus] = new Status(logic.isActive, false, Time.time);
                
            if(!statusMap.ContainsKey(nextStatus))
                statusMap.Add(nextStatus, new Status(logic.isActive, true, Time.time));
            else
                statusMap[nextStatus] = new Status(logic.isActive, true, Time.time);
        }
        
        void SetStatusColor(LogicBase logic, string statusName)
        {
            if(chaingingStatus.ContainsKey(logic) && chaingingStatus[logic].ContainsKey(statusName))
            {
                var status      = chaingingStatus[logic][statusName];
                // colorTime runs from 0 to 1 over eventFadeTime and then stays at 1. With a fade
                // time of 1, 0.25 s after entering, the color is a quarter of the way from normal
                // to yellow, and an entered status ends fully yellow.
                var colorTime   = Mathf.Min(Time.time - status.eventTime, eventFadeTime) / eventFadeTime;
                if(status.entered)
                    GUI.contentColor = Color.Lerp(status.active ? normalContentColor : inactiveContentColor,
                                                    Color.yellow,
                                                    colorTime);
                else
                    GUI.contentColor = Color.Lerp(Color.yellow,
                                                    status.active ? normalContentColor : inactiveContentColor,
                                                    colorTime);
            }
            else
            {
                // A status with no recorded change uses the plain active or inactive color.
                GUI.contentColor = logic.isActive ? normalContentColor : inactiveContentColor;
            }
            
        }
		
		void AddDepth(int depth)
		{
			mDepth += depth;
		}
		
		void AddLine(string text)
		{
			// Starts a new row at the indentation for mDepth; with depthIndentation 50, depth 2
			// begins at x 100. Afterwards x moves past the drawn text plus one pixel, so a
			// following AddButton with nextLine false sits beside the label.
			mLabelRect.x 		= depthIndentation * mDepth;
			mLabelRect.width 	= Screen.width - mLabelRect.x;
			mLabelRect.y 		+= mLabelHeight;
			mLineCount++;
			
			GUI.Label(mLabelRect, text);
			
			mLabelRect.x		+= (int)GUI.skin.label.CalcSize(new GUIContent(text)).x + 1;
			mLabelRect.width 	= Screen.width - mLabelRect.x;
		}
		
		bool AddButton(string caption, float horizontalRation, bool nextLine)
		{
			if(nextLine)
			{
				mLabelRect.x 		= depthIndentation * mDepth;
				mLabelRect.width 	= Screen.width - mLabelRect.x;
				mLabelRect.y 		+= mLabelHeight;
				mLineCount++;
			}
			// horizontalRation is a fraction of the remaining row width, so 0.5 takes half;
			// drawing the button does not advance x.
			return GUI.Button(new Rect(mLabelRect.x, mLabelRect.y, mLabelRect.width * horizontalRation, mLabelRect.height), caption);
		}
		
		//
		// LogicBase visualize
		//
		public void OnGUILogic(LogicBase logic)
		{
			GUI.skin.label.normal.background = null;

			if(logic.isActive)
				GUI.contentColor = activeContentColor;
			else
				GUI.contentColor = inactiveContentColor;
			
			// Depth goes up here and back down at the end, so child logics drawn recursively below
			// sit one indentation further right.
			AddDepth(1);
			if(logic.isProcessing)
				AddLine(logic.GetType().ToString() + "[P]");
			else
				AddLine(logic.GetType().ToString());

			////////////////////////
			//
			// Trace Infos
			//
			////////////////////////
			if(logic.enteredFrom != null || logic.leavedFrom != null)
			{
				// Clicking the button toggles whether this logic's entered and left call stacks
				// are listed below it, one line per frame with method, file name, line and column.
				if(tracingLogics.Contains(logic))
				{
					if(AddButton("Trace Info", 0.5f, false))
					{
						tracingLogics.Remove(logic);
					}
					AddDepth(1);
					AddLine("Entered Call Stack");
					AddDepth(1);
					if(logic.enteredFrom != null)
					{
						foreach(var frame in logic.enteredFrom)
						{
							string fileName = Path.GetFileName(frame.GetFileName()); 
							AddLine(frame.GetMethod().Name + " at " + fileName + ":" + frame.GetFileLineNumber() + "," + frame.GetFileColumnNumber());
						}
					}
					AddDepth(-1);
					AddLine("Leaved Call Stack");
					AddDepth(1);
					if(logic.leavedFrom != null)
					{
						foreach(var frame in logic.leavedFrom)
						{
							string fileName = Path.GetFileName(frame.GetFileName()); 
							AddLine(frame.GetMethod().Name + " at " + fileName + ":" + frame.GetFileLineNumber() + "," + frame.GetFileColumnNumber());
						}
					}
					AddDepth(-1);
					
				}
				else
				{
					if(AddButton("Trace Info", 0.5f, false))
					{
						tracingLogics.Add(logic);
					}
				}
			}
			
			////////////////////////
			//
			// When StatusLogic
			//
			////////////////////////
			var statusLogic = logic as StatusLogic;
			if (statusLogic)
			{
				var currentStatus = statusLogic.GetCurrentStatus();
				
				GUI.skin.label.normal.background = null;
				
				var statusCount = statusLogic.StatusCount();
				// Index 0 is skipped; for LogicStatusBase that is always None.
				for (int i = 1; i < statusCount; i++)
				{
					string statusName;
					List<LogicBase> childLogics;
					
					statusLogic.GetSubLogics(i, out statusName, out childLogics);
					
					// The current status of an active logic borrows the box skin's background and
					// border as a highlight; SetStatusColor then sets the text color.
					if (statusLogic.isActive && currentStatus == statusName)
					{
						GUI.skin.label.normal.background 	= GUI.skin.box.normal.background;
						GUI.skin.label.border 				= GUI.skin.box.border;
					}
					else
					{
						GUI.skin.label.normal.background 	= null;
                    }
                    
                    SetStatusColor(logic, statusName);
					AddLine("<" + statusName + ">");
					
					if (childLogics == null)
						continue;
					
					foreach (var childLogic in childLogics)
					{
						OnGUILogic(childLogic);
					}
				}
			}
			AddDepth(-1);
		}
	}
}
