/*
 * Unity MonoBehaviour singleton that shows GConsoleView in a screen window and acts as its
 * IConsoleEnvironment. Awake creates the view and loads its saved settings. Each OnGUI pass sizes
 * the window from fractions of the screen, and GUI.Window calls DoWindow, which hands drawing to
 * the view. The view's style requests get GUIStyles that are copied from GUI.skin on first use and
 * cached in static fields. Its Save and Load calls go to GPlayerPrefs.
 */
using System;
using Pelnevel.Utilities;
using Pelnevel.Utilities.Layout;
using UnityEngine;

namespace Pelnevel.Console
{
	public class GMonoConsoleWindow : SingletonMono<GMonoConsoleWindow>, IConsoleEnvironment
	{
		//window display properties
		public Vector2								relativePosition = Vector2.zero;
		/// <summary>
		/// Fractions of the screen size. The default is full width and 30% of the height; for
		/// example, on 1920x1080 the window is 1920x324.
		/// </summary>
		public Vector2								relativeSize = new Vector2(1,0.3f);
		
		//viewer reference
		private GConsoleView						consoleView;

		//cache style
		private static GUIStyle						style_rightAlignMiniLabel;
		private static GUIStyle						style_leftAlignBox;
		private static GUIStyle						style_toolbarButton;
		private static GUIStyle						style_label;
		
		//values
		private Rect								windowRect;
		
		//resources
		private static Texture2D					lineTex;
		
		#region Behavior
		//--------------------------------------------------------------------------------------
		void Awake()
		{
			consoleView = new GConsoleView(this);
			consoleView.LoadStates();
			
			if(lineTex == null)
			{
				// A 1x1 gray texture that LayoutHorizonLine stretches to draw separators. It is
				// static, so it is created once for all instances.
				lineTex = new Texture2D(1,1);
				lineTex.SetPixel(0,0,Color.gray);
				lineTex.Apply();	
			}
		}
		
		void OnGUI()
		{
			//resolve display size
			windowRect = new Rect(relativePosition.x * Screen.width,
			                      relativePosition.y * Screen.height, 
			                      relativeSize.x * Screen.width, 
			                      relativeSize.y * Screen.height);
			
			// The rect is rebuilt from the relative fields at the start of every pass, so the
			// value GUI.Window returns lasts only until the next pass.
			windowRect = GUI.Window(0, windowRect, DoWindow, "GConsole");
		}
		
		void DoWindow(int id)
		{
			consoleView.DrawWindow();
		}
		#endregion

		#region GLogView methods
		public void Show()
		{
			
		}
		public GUIStyle GetStyle(GConsoleStyle style)
		{
			switch(style)
			{
			case(GConsoleStyle.Box):
				return GUI.skin.box;

			case(GConsoleStyle.Toogle):
				return GUI.skin.toggle;
				
			// Both label kinds share one copy of the skin label with word wrap off, which keeps
			// every log row one line high.
			case(GConsoleStyle.Label):
			case(GConsoleStyle.MiniLabel):
				if(style_label == null)
				{
					style_label = new GUIStyle(GUI.skin.label);
					style_label.wordWrap = false;
				}
				return style_label;

			case(GConsoleStyle.RighAlignLabel):
				if(style_rightAlignMiniLabel == null)
				{
					style_rightAlignMiniLabel = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
					style_rightAlignMiniLabel.alignment = UnityEngine.TextAnchor.MiddleRight;
				}
				return style_rightAlignMiniLabel;

			case(GConsoleStyle.Toolbar):
				return GUI.skin.box;
			case(GConsoleStyle.MiniButton):
			case(GConsoleStyle.ToolbarPopup):
			case(GConsoleStyle.ToolbarButton):
				// Mini buttons, popups and toolbar buttons share one button style fixed at 20
				// pixels high. Its text may overflow the button instead of being clipped.
				if(style_toolbarButton == null)
				{
					style_toolbarButton = new GUIStyle(GUI.skin.button);
					style_toolbarButton.clipping = TextClipping.Overflow;
					style_toolbarButton.fixedHeight = 20;
				}
				return style_toolbarButton;

			case(GConsoleStyle.ToolbarTextField):
				return GUI.skin.textField;
			default:
				return GUI.skin.label;
			}
		}

		public void LayoutSelectableLabel(GUIContent content, params GUILayoutOption[] options)
		{
			GUILayout.Label(content.text, GetStyle(GConsoleStyle.Label), options);
		}

		public bool LayoutFoldout(bool foldout, string content)
		{
			if(style_leftAlignBox == null)
			{
				style_leftAlignBox = new GUIStyle(GUI.skin.box);
				style_leftAlignBox.alignment = TextAnchor.MiddleLeft;
			}
			using(new Horizontal())
			{
				foldout = GUILayout.Toggle(foldout, content, style_leftAlignBox);
			}
			return foldout;
		}

		/// <summary>
		/// A single button that shows the current option and, when clicked, moves to the next one,
		/// wrapping round. With two options, index 1 goes to 0.
		/// </summary>
		public int LayoutPopup(ref bool showList, int selectedIndex, string[] displayedOptions, GUIStyle style, params GUILayoutOption[] options)
		{
			if(GUILayout.Button(displayedOptions[selectedIndex], style, options))
			{
				selectedIndex++;
				if(selectedIndex >= displayedOptions.Length)
				{
					selectedIndex = 0;
				}
			}
			return selectedIndex;
		}

		public string LayoutTextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			// A null style means the skin's default text field.
			if(style == null) return GUILayout.TextField(text, options);
			else return GUILayout.TextField(text,style, options);
		}

		public void LayoutHorizonLine()
		{
			// Reserves a 1x1 layout rect, which the layout widens to the available width, and
			// fills it with the line texture.
			GUI.DrawTexture(GUILayoutUtility.GetRect(1, 1), lineTex);
		}

		public void OnCallstackItemClick(string callstackItem)
		{

		}

		public void OnSenderContextClick(object sender)
		{

		}
		#endregion
		
		#region Miscellaneous
		//--------------------------------------------------------------------------------------
		public Rect WindowRect()
		{
			return windowRect;
		}
		#endregion

		public void Save(string key, object value) 
		{
			// Bools are stored as ints 1 or 0. Values of other types are not stored.
			if(value is int || value is short || value is byte) 
			{
				GPlayerPrefs.SetInt(key, (int)value);
			} 
			else if(value is float) 
			{
				GPlayerPrefs.SetFloat(key, (float)value);
			} 
			else if(value is string) 
			{
				GPlayerPrefs.SetString(key, (string)value);
			} 
			else if(value is bool) 
			{
				GPlayerPrefs.SetInt(key, (((bool)value) ? 1 : 0));
			} 
		} 
		public object Load(string key, object defValue) 
		{
			// The stored type is chosen from defValue's type. Other types return null.
			if(defValue is int || defValue is short || defValue is byte) 
			{
				return GPlayerPrefs.GetInt(key, (int)defValue);
			} 
			else if(defValue is float) 
			{
				return GPlayerPrefs.GetFloat(key, (float)defValue);
			} 
			else if(defValue is string) 
			{
				return GPlayerPrefs.GetString(key, (string)defValue);
			} 
			else if(defValue is bool) 
			{
				// A missing key loads as defValue.
				return (GPlayerPrefs.GetInt(key, (((bool)defValue) ? 1 : 0)) == 1)? true: false;
			} 
			return null;
		}
	}
}
