/*
 * Host services the console code calls into: GUIStyle lookup by GConsoleStyle key, Unity
 * GUILayout-style widgets, click callbacks for callstack lines and senders, the window rectangle,
 * and saving and loading values by string key.
 */
using System;
using UnityEngine;

namespace Pelnevel.Console
{
	public interface IConsoleEnvironment
	{
		GUIStyle GetStyle(GConsoleStyle style);
		void LayoutSelectableLabel(GUIContent content, params GUILayoutOption[] options);
		bool LayoutFoldout(bool foldout, string content);
		/// <summary>
		/// showList is passed by ref, so the implementation may change the caller's flag as well as
		/// return an index.
		/// </summary>
		int LayoutPopup(ref bool showList, int selectedIndex, string[] displayedOptions, GUIStyle style, params GUILayoutOption[] options);
		string LayoutTextField(string text, GUIStyle style, params GUILayoutOption[] options);
		void LayoutHorizonLine();
		void OnCallstackItemClick(string callstackItem);
		void OnSenderContextClick(object sender);
		Rect WindowRect();
		void Save(string key, object value);
		object Load(string key, object defValue);
	}
}
