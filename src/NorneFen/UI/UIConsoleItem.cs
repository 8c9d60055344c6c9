/*
 * Shows one console item as a UI row, copying its text and sprite into the Text and Image
 * components. The owning view assigns the item through SetConsoleItem, and Update polls the item's
 * updatedTime, copying again whenever it differs from the value last seen. In edit mode the row
 * only looks up its components.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using NorneFen.GDK;

using System.Collections.Generic;

namespace NorneFen.UI
{
	[ExecuteInEditMode]
	public class UIConsoleItem : DataContainer
	{
		//--------------------------------------------------------------------------------
		// Members

		[NonSerialized]
		public UIConsole				uiConsole;
		public Text						text;
		public Image					image;
		public HashSet<string>			consoles = new HashSet<string>();

		private IConsoleItem			mConsoleItem;
		/// <summary>
		/// The updatedTime captured at the last copy; it is reset to 0 when the row goes back to
		/// the cache.
		/// </summary>
		private float					mUpdatedTime;

		private string					mLastText = string.Empty;


		//--------------------------------------------------------------------------------
		// Properties

		public IConsoleItem consoleItem { get { return this.mConsoleItem; } }


		//--------------------------------------------------------------------------------
		// Callbacks

		protected virtual void Awake()
		{
			if (!text) text = GetComponent<Text>();
			if (!image) image = GetComponent<Image>();
		}
		protected virtual void OnDestroy()
		{

		}

		protected virtual void InstantiateFromCache()
		{

		}
		protected virtual void OnReturnToCache()
		{
			mConsoleItem = null;
			mUpdatedTime = 0;
		}

		//--------------------------------------------------------------------------------
		// Member functions

		public virtual void SetConsoleItem(IConsoleItem item)
		{
			// A null item is warned about but still applied, blanking the text and sprite while
			// mUpdatedTime keeps its old value.
			if (item == null)
				LogMon.LogWarning("UIConsoleItem.SetConsoleItem() warning : console item is null !!!", this);

			this.mConsoleItem = item;

			// The text is kept only in debug mode, for the null-item warning in Update.
			if (AppManager.debugMode)
				this.mLastText = (item == null || item.text == null) ? string.Empty : item.text;

			if (text)
				text.text = (item == null || item.text == null) ? string.Empty : item.text;
			if (image)
				image.sprite = (item == null) ? null : item.sprite;
			if (item != null)
				mUpdatedTime = item.updatedTime;
		}

		protected virtual void Update()
		{
			if (!Application.isPlaying)
			{
				Awake();
				return;
			}

			if (AppManager.debugMode && consoleItem == null)
				LogMon.LogWarning("UIConsoleItem.Update() warning : console item is null (" + mLastText + ") !!!", this);

			if (consoleItem != null && consoleItem.updatedTime != mUpdatedTime)
				SetConsoleItem(consoleItem);
		}
	}
}
