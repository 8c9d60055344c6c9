/*
 * Draws an in-game log console with immediate-mode GUI. The host, passed in as
 * IConsoleEnvironment, supplies styles, layout helpers, click callbacks and key/value persistence.
 * Each GUI pass, DrawWindow draws a toolbar, an optional command input, and then either a tree of
 * channels, groups and logs (read from GConsole.classes) or a flat list of GConsole.entries.
 * Expand state lives on each entry as viewDetail, so it survives between passes. Toolbar settings
 * and command history are saved through the host whenever they change, and LoadStates reads them
 * back, so the host calls it once before drawing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Pelnevel.Logging;
using Pelnevel.Utilities;
using Pelnevel.Utilities.Layout;
using UnityEngine;

namespace Pelnevel.Console
{
	public class GConsoleView
	{
		/// <summary>
		/// Cap on the command history. Entries past this count are dropped from the end.
		/// </summary>
		public const int MaxCommandHistories = 10;

		/// <summary>
		/// Persistence keys for the settings that DrawToolbar and DrawInputCommand save and
		/// LoadStates reads.
		/// </summary>
		private class SaveKeys
		{
			public const string ViewMode 		= "GConsoleWindow.ViewMode";
			public const string TimeStamp 		= "GConsoleWindow.TimeStamp";
			public const string LogID 			= "GConsoleWindow.LogID";
			public const string ShowCommand		= "GConsoleWindow.ShowCommand";
			public const string CommandHistory	= "GConsoleWindow.CommandHistory";
		}

		enum ViewMode
		{
			GroupView,
			ListView
		}

		/// <summary>
		/// Popup labels, in the same order as the ViewMode values, because LayoutPopup works with
		/// the enum's int value as the index.
		/// </summary>
		private string[]				viewModeOptions = {"Group view","List view"};
		private string					command = string.Empty;
		private List<string>			historyCommands = new List<string>(); 
		private Vector2					scrollPos;
		/// <summary>
		/// Left indent for separator lines. DrawGroupEntry sets it and DrawHorizonLine reads it, so
		/// it applies only while a group's child logs are being drawn.
		/// </summary>
		private float					horzLineIndent;
		private ViewMode				viewMode;
		private bool					viewModeOptionsShowed;
		private bool					timeStamp;
		private bool					logID;

		private IConsoleEnvironment		env;

		private bool					showCommand;
		private bool					showHistory;

		private Vector2					commandHistoryScrollPos = Vector2.zero;

		public GConsoleView(IConsoleEnvironment uiProvider)
		{
			env = uiProvider;
			// Seeds the history with one entry. LoadStates replaces the whole list with the saved
			// history, so this seed only stays if LoadStates is never called.
			historyCommands.Add("help");
		}

		/// <summary>
		/// Formats the time of day with milliseconds after a colon. For example, 14:05:09.042 gives
		/// "14:05:09:042".
		/// </summary>
		string GetTimeStamp(System.DateTime lastTime)
		{
			System.TimeSpan time = lastTime.TimeOfDay;
			return string.Format("{0:00}:{1:00}:{2:00}:{3:000}", time.Hours, time.Minutes, time.Seconds, lastTime.Millisecond);
		}

		public void DrawWindow()
		{			
			// With no entries list there is nothing to draw, so it logs the problem and skips the
			// whole window.
			if(GConsole.entries == null)
			{
				UnityEngine.Debug.LogError("GConsole: log entries is null");
				return;
			}
			DrawToolbar();
			
			if(showCommand)
			{
				DrawInputCommand();
			}

			if(viewMode == ViewMode.GroupView)
			{
				DrawGroupView();
			}
			else if(viewMode == ViewMode.ListView)
			{
				DrawListView();
			}
		}

		/// <summary>
		/// Draws the left-hand columns of a row in a fixed order: the context button (group view
		/// only), then the id, then the time stamp. IndentLogDetail mirrors these widths.
		/// </summary>
		private void DrawMetaInfo(GConsole.BaseEntry entry)
		{
			if(viewMode == ViewMode.GroupView)
			{
				DrawContextButton(entry);
			}
			if(logID)
			{
				GUI.color = Color.gray;
				GUILayout.Label(string.Format("[{0:000}]", entry.id), env.GetStyle(GConsoleStyle.Label), GUILayout.Width(38));
				GUI.color = Color.white;
			}
			if(timeStamp)
			{
				DrawTimeStamp(entry);
			}
		}

		/// <summary>
		/// Computes a left margin so an expanded detail box lines up with the message column. Each
		/// term is one column width from DrawMetaInfo plus a few pixels. For example, group view
		/// with id and time stamp shown gives 24 + 42 + 88 = 154.
		/// </summary>
		private void IndentLogDetail()
		{
			float indent = 0;
			if(viewMode == ViewMode.GroupView)
			{
				indent += 24;
			}
			else
			{
				indent += 6;
			}
			if(logID)
			{
				indent += 42;
			}
			if(timeStamp)
			{
				indent += 88;
			}
			if(indent > 0)
				GUILayout.Space(indent);
		}

		private void DrawTimeStamp(GConsole.BaseEntry entry)
		{
			GUILayout.Label(GetTimeStamp(entry.timeStamp), env.GetStyle(GConsoleStyle.RighAlignLabel), GUILayout.Width(84)); 
		}

		private void DrawContextButton(GConsole.BaseEntry entry)
		{
			// Plain log entries and keyless groups get a 20-pixel gap instead of a button, so
			// their columns stay aligned with the rows that have one.
			GConsole.GroupEntry groupEntry = entry as GConsole.GroupEntry;
			if(groupEntry == null || groupEntry.key == null || groupEntry.key is GNullClass)
			{
				GUILayout.Space(20);
				return;
			}

			// Green marks senders that are Unity scene objects, and gray marks any other sender. A
			// click passes the sender to the host.
			if(groupEntry.key is MonoBehaviour || groupEntry.key is GameObject)
			{
				GUI.color = Color.green;
			}
			else
			{
				GUI.color = Color.gray;
			}
			if(GUILayout.Button(string.Empty, env.GetStyle(GConsoleStyle.Toogle), GUILayout.Width(12), GUILayout.Height(12)))
			{
				env.OnSenderContextClick(groupEntry.key);
			}
			GUI.color = Color.white;
		}
		
		private void DrawGroupView()
		{
			scrollPos = GUILayout.BeginScrollView(scrollPos);
			{
				//iterate throught channels
				foreach(GConsole.GroupEntry channel in GConsole.classes.childGroups.Values)
				{
					GUILayout.BeginHorizontal();
					
					//background color
					GUI.color = channel.color;
					//channel dashboard
					channel.viewDetail = env.LayoutFoldout(channel.viewDetail, string.Format("{0} (Groups: {1}, Messages: {2})", channel.key, channel.childGroups.Count, channel.childMessageCount));
					GUI.color = Color.white;
					GUILayout.EndHorizontal();

					if(channel.viewDetail)
					{
						//render channel groups
						foreach(GConsole.GroupEntry group in channel.childGroups.Values)
						{
							DrawGroupEntry(group);
						}

						//render channel child logs
						for(int iLog=0;iLog<channel.childLogs.Count;iLog++)
						{
							GConsole.LogEntry log = channel.childLogs[iLog];
							DrawLogEntry(log);
							DrawHorizonLine();
						}
					}
				}
			}
			GUILayout.EndScrollView();
		}

		private void DrawListView()
		{
			scrollPos = GUILayout.BeginScrollView(scrollPos);
			for(int iLog=0;iLog<GConsole.entries.Count;iLog++)
			{
				GConsole.LogEntry log = GConsole.entries[iLog];
				DrawLogEntry(log);
				DrawHorizonLine();
			}
			GUILayout.EndScrollView();
		}

		private void DrawGroupEntry(GConsole.GroupEntry groupEntry)
		{
			GUILayout.BeginHorizontal();
			DrawMetaInfo(groupEntry);

			string message = groupEntry.message.ToString().Trim();
			if(groupEntry.key != null)
			{
				// Keyed groups show a second line with the key and the number of direct child
				// logs.
				message = string.Format("{0}\n{1} (Messages: {2})", message, groupEntry.key, groupEntry.childLogs.Count);
			}

			GUI.color = groupEntry.color;
			if(GUILayout.Button(message, env.GetStyle(GConsoleStyle.Label), GUILayout.ExpandWidth(true)))
			{
				groupEntry.viewDetail = !groupEntry.viewDetail;
			}
			GUI.color = Color.white;
			GUILayout.EndHorizontal();

			if(groupEntry.viewDetail)
			{
				// Indents the separators between this group's children. It is reset to 0 before
				// the green closing line, so that line and any later separator span the full
				// width.
				horzLineIndent = 20;
				//render group child logs
				for(int iLog=0;iLog<groupEntry.childLogs.Count;iLog++)
				{
					GConsole.LogEntry log = groupEntry.childLogs[iLog];
					DrawHorizonLine();
					DrawLogEntry(log);
				}
				horzLineIndent = 0;
				GUI.color = Color.green;
				DrawHorizonLine();
				GUI.color = Color.white;
			} 
			else
			{
				horzLineIndent = 0;
				DrawHorizonLine();
			}
		}

		private void DrawLogEntry(GConsole.LogEntry entry)
		{
			GUILayout.BeginHorizontal();
			{	
				DrawMetaInfo(entry);
				
				GUI.color = entry.color;
				// The row shows the trimmed message, which is one line because labels do not wrap.
				// Clicking it toggles the untrimmed detail view below.
				string message = entry.message.ToString().Trim();
				if(GUILayout.Button(message, env.GetStyle(GConsoleStyle.Label), GUILayout.ExpandWidth(true)))
				{
					entry.viewDetail = !entry.viewDetail;
				}
				GUI.color = Color.white;
			}
			GUILayout.EndHorizontal();

			if(entry.viewDetail)
			{
				DrawLogItemDetail(entry);
			}
		}

		void DrawLogItemDetail(GConsole.LogEntry entry)
		{
			GUILayout.BeginHorizontal();
			{
				IndentLogDetail();
				GUIStyle labelStyle = env.GetStyle(GConsoleStyle.Label);
				// The detail box holds the full message, then one row per call-stack frame.
				using(new Vertical(env.GetStyle(GConsoleStyle.Box)))
				{
					GUI.color = entry.color;
					GUIContent content = new GUIContent(entry.message.ToString());
					// The height comes from the label style's size for this text, so a multi-line
					// message gets a tall enough row.
					env.LayoutSelectableLabel(content, GUILayout.ExpandWidth(true), GUILayout.Height(labelStyle.CalcSize(content).y));
					GUI.color = Color.white;
					
					if(entry.callStack != null)
					{
						// Frames are separated by '$'. Blank frames are skipped after trimming.
						string[] calls = entry.callStack.Split('$');
						for(int i=0;i<calls.Length;i++)
						{
							string call = calls[i].Trim();
							if(call == string.Empty) continue;
							
							using(new Horizontal())
							{
								// A leading '@' marks a frame the host can open. It gets a
								// go-to-source button, and the '@' is dropped from the shown text.
								if(call.StartsWith("@"))
								{
									if(GUILayout.Button(new GUIContent(">", "Go to source"), env.GetStyle(GConsoleStyle.MiniButton), GUILayout.Width(20)))
									{
										env.OnCallstackItemClick(call);
									}
									
									content = new GUIContent(call.Substring(1));
								}
								else
								{
									// A blank button of the same width keeps frames without a
									// source in the same column as the ones that have one.
									GUILayout.Button(new GUIContent(" ", "Source is not available"), env.GetStyle(GConsoleStyle.Label), GUILayout.Width(20));
									content = new GUIContent(call);
								}
								env.LayoutSelectableLabel(content, GUILayout.ExpandWidth(true), GUILayout.Height(labelStyle.CalcSize(content).y));
							}
						}
					}
				}
			}
			GUILayout.EndHorizontal();
		}

		void DrawHorizonLine()
		{
			if(horzLineIndent == 0)
			{
				env.LayoutHorizonLine();
			}
			else
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space(horzLineIndent);
				env.LayoutHorizonLine();
				GUILayout.EndHorizontal();
			}
		}


		private void DrawToolbar()
		{
			GUILayout.BeginHorizontal(env.GetStyle(GConsoleStyle.Toolbar));
			{
				if(GUILayout.Button(new GUIContent("Clear","Clear all items"), env.GetStyle(GConsoleStyle.ToolbarButton), GUILayout.Width(60)))
				{
					GConsole.ClearAll();
				}
				GUILayout.Space(5);
				// LayoutPopup returns the next option's index when clicked. The mode is saved only
				// when it changes, so preferences are not written on every GUI pass.
				ViewMode newmode = (ViewMode)env.LayoutPopup(ref viewModeOptionsShowed, (int)viewMode, viewModeOptions, env.GetStyle(GConsoleStyle.ToolbarPopup), GUILayout.Width(80));
				if(viewMode != newmode)
				{
					viewMode = newmode;
					env.Save(SaveKeys.ViewMode, (int)viewMode);
				}
				GUILayout.Space(5);
				
				var newTimeStamp = GUILayout.Toggle(timeStamp, new GUIContent("T","Toogle time stamp"), env.GetStyle(GConsoleStyle.ToolbarButton), GUILayout.ExpandWidth(false));
				if(timeStamp != newTimeStamp)
				{
					timeStamp = newTimeStamp;
					env.Save(SaveKeys.TimeStamp, timeStamp);
				}
				
				var newLogID = GUILayout.Toggle(logID, new GUIContent("N","Toogle log ID"), env.GetStyle(GConsoleStyle.ToolbarButton),  GUILayout.ExpandWidth(false));
				if(logID != newLogID)
				{
					logID = newLogID;
					env.Save(SaveKeys.LogID, logID);
				}

				var newShowCmd = GUILayout.Toggle(showCommand, new GUIContent("C","Toogle command"), env.GetStyle(GConsoleStyle.ToolbarButton), GUILayout.ExpandWidth(false));
				if(showCommand != newShowCmd)
				{
					showCommand = newShowCmd;
					env.Save(SaveKeys.ShowCommand, showCommand);
				}
				
				GUILayout.FlexibleSpace();
				// Expand and collapse act only on GConsole.entries, not on channel or group
				// foldouts.
				if(GUILayout.Button(new GUIContent("+","Expand all log items"), env.GetStyle(GConsoleStyle.ToolbarButton), GUILayout.Width(20)))
				{
					for(int i=0;i<GConsole.entries.Count;i++)
					{
						GConsole.entries[i].viewDetail = true;
					}
				}
				if(GUILayout.Button(new GUIContent("-","Collapse all foldouts"), env.GetStyle(GConsoleStyle.ToolbarButton), GUILayout.Width(20)))
				{
					for(int i=0;i<GConsole.entries.Count;i++)
					{
						GConsole.entries[i].viewDetail = false;
					}
				}
				if(GUILayout.Button(new GUIContent("File","Open persistent folder"), env.GetStyle(GConsoleStyle.ToolbarButton), GUILayout.Width(42)))
				{
					Process.Start(Application.persistentDataPath);
				}
				
				GUILayout.Space(5);
				// Shows the value from FpsCounter.instance with one decimal, for example "59.8
				// fps".
				GUILayout.Label(string.Format("{0:00.0} fps", FpsCounter.instance.fps), env.GetStyle(GConsoleStyle.MiniLabel), GUILayout.ExpandWidth(false));
			}
			GUILayout.EndHorizontal();
		}

		private void DrawInputCommand()
		{
			GUI.color = Color.white;
			GUILayout.BeginVertical(GUI.skin.box);
			{
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("History", env.GetStyle(GConsoleStyle.MiniButton),GUILayout.ExpandWidth(false)))
				{
					showHistory = !showHistory;
				}
				
				// Return is caught before the text field is drawn in this pass. The focus test
				// uses the control name set below in earlier passes, so Return is acted on only
				// while the command field has focus.
				if(Event.current.type == EventType.KeyDown && Event.current.isKey && Event.current.keyCode == KeyCode.Return && 
				   GUI.GetNameOfFocusedControl () == "console_cmd_input" && Event.current.keyCode == KeyCode.Return)
				{
					// Whitespace-only input is not run or recorded, but the field is still
					// cleared.
					if(command.Trim() != string.Empty)
					{
						// Moves the command to the front without duplicates. For example, with
						// history [a, b, c], entering b gives [b, a, c]. Anything past
						// MaxCommandHistories is then cut from the end.
						int existedIndex = historyCommands.IndexOf(command);
						if(existedIndex >= 0)
						{
							historyCommands.RemoveAt(existedIndex);
						}
						historyCommands.Insert(0,command);
						if(historyCommands.Count > MaxCommandHistories)
						{
							historyCommands.RemoveRange(MaxCommandHistories, historyCommands.Count-MaxCommandHistories);
						}
						// Saved as one ';'-joined string, which LoadStates splits on the same
						// character.
						env.Save(SaveKeys.CommandHistory, string.Join(";",historyCommands.ToArray()));
						
						// A non-empty command result is written to the log, which is how it
						// appears in the console.
						string ret = GConsoleCommands.ExecuteCommand(command);
						if(ret != string.Empty)
						{
							GLogger.share.Info(this, ret);
						}
					}
					command = string.Empty;
				}
				GUI.SetNextControlName("console_cmd_input");
				command = env.LayoutTextField(command, null, GUILayout.ExpandWidth(true));
				GUILayout.EndHorizontal();
				
				if(showHistory)
				{
					commandHistoryScrollPos = GUILayout.BeginScrollView(commandHistoryScrollPos, GUILayout.Height(90), GUILayout.ExpandWidth(true));
					foreach(string c in historyCommands)
					{
						GUILayout.BeginHorizontal();
						
						// Runs the stored command again without changing the history order.
						if(GUILayout.Button("Run", env.GetStyle(GConsoleStyle.MiniButton)))
						{
							string ret = GConsoleCommands.ExecuteCommand(c);
							if(ret != string.Empty)
							{
								GLogger.share.Info(this, ret);
							}
						}
						GUILayout.Label(c);
						GUILayout.FlexibleSpace();
						
						GUILayout.EndHorizontal();
					}
					GUILayout.EndScrollView();
				}
			}
			GUILayout.EndVertical();
		}

		/// <summary>
		/// Reads each saved setting with a default for missing keys: group view, time stamp, id and
		/// command input all off, and empty history. Empty pieces are removed when the history
		/// string is split.
		/// </summary>
		public void LoadStates()
		{
			viewMode 		= (ViewMode)env.Load(SaveKeys.ViewMode, (int)ViewMode.GroupView);
			timeStamp 		= (bool)env.Load(SaveKeys.TimeStamp,false);
			logID 			= (bool)env.Load(SaveKeys.LogID,false);
			showCommand 	= (bool)env.Load(SaveKeys.ShowCommand, false);
			historyCommands	= ((string)env.Load(SaveKeys.CommandHistory, string.Empty)).Split(new char[]{';'},System.StringSplitOptions.RemoveEmptyEntries).ToList();
		}
	}
}
