/*
 * Dialog that lists Scene templates in a UITemplateList, optionally hiding scenes already loaded,
 * and exposes the list's selection as the observable selectedScene. OpenScene loads the selection
 * asynchronously and closes; SelectScene and CancelSelect only set the selectedDone flag for a
 * caller to read.
 */
using System;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.GDK
{
	public class UIDlgSelectScene : DlgCommon
	{
		#region Properties
		
		[DataObservable]
		public Scene selectedScene
		{
			get { return uiTemplateList ? uiTemplateList.selectedTemplate as Scene : null; }
			set
			{
				if (uiTemplateList)
					uiTemplateList.selectedTemplate = value;
			}
		}

		#endregion

		#region Attributes

		public Comparison<ITemplateBase> compareScene;
		public UITemplateList uiTemplateList;
		public bool excludeCurrentScene;

		[NonSerialized] public bool selectedDone;

		#endregion

		#region Overrides

		protected override void Start()
		{
			base.Start();

			if (uiTemplateList)
			{
				uiTemplateList.templateType = typeof(Scene);
				// IsInList decides which scenes appear and compareScene orders them.
				uiTemplateList.SetupList<Scene>(IsInList, compareScene);
				uiTemplateList.onClickItem.Add(OnClickedItem);
				uiTemplateList.onSelectedTemplate.Add(OnSelectedTemplate);
			}
		}

		#endregion

		#region Scene List

		protected virtual bool IsInList(Scene scene)
		{
			if (!scene)
				return false;

			if (excludeCurrentScene)
			{
				// Compares template ids, so any loaded scene of the same template hides the entry.
				for (var i = 0; i < SceneManager.instance.loadedScenes.Count; ++i)
				{
					if (SceneManager.instance.loadedScenes[i].templateId == scene.templateId)
						return false;
				}
			}

			return true;
		}

		protected virtual void OnClickedItem(UITemplateListItem item)
		{
			uiTemplateList.selectedTemplate = item.template;
		}

		protected virtual void OnSelectedTemplate(UITemplateList list)
		{
			// Republishes the selection so bound views refresh after a click.
			this.UpdateData("selectedScene", selectedScene);
		}

		#endregion

		#region Buttons

		public virtual void OpenScene()
		{
			if (!selectedScene)
				return;

			// Nothing happens without a selection; otherwise loading starts and the dialog closes
			// without waiting.
			SceneManager.instance.LoadSceneAsync(selectedScene.templateId, true);

			CloseDialog();
		}

		public virtual void SelectScene()
		{
			selectedDone = true;
		}

		public virtual void CancelSelect()
		{
			uiTemplateList.selectedTemplate = null;
			selectedDone = false;
		}

		#endregion
	}
}
