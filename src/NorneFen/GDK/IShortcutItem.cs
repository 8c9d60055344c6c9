/*
 * A manager resolves an IShortcutItem by Guid for one shortcutType. Each item holds ShortcutInfo
 * entries, edits them through its underscore-prefixed methods, and handles a click for each entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public interface IShortcutManager
	{
		string shortcutType { get; }

		IShortcutItem GetItem(Guid shortcutId);
	}
	
	public interface IShortcutItem : IDataContainer
	{
		string shortcutType { get; }
		Guid shortcutId { get; }

		[DataObservable]
		Sprite shortcutIcon { get; }
        
		/// <summary>
		/// This value is typed as a string rather than a number.
		/// </summary>
		[DataObservable]
		string shortcutCount { get; }

        IShortcutItem finalShortcut { get; }

		List<ShortcutInfo> shortcutInfoList { get; }

		void _AddShortcut (ShortcutInfo info);
		void _RemoveShortcut (ShortcutInfo info);
		void _ClearShortcults ();

		void OnClick (ShortcutInfo info);
	}
}
