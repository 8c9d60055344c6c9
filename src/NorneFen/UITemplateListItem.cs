using UnityEngine;
using UnityEngine.EventSystems;

namespace NorneFen
{
	/// <summary>
	/// Item of a UITemplateList showing the template at its paged index, through a UI template
	/// made from uiTemplateType when one is given.
	/// </summary>
	public class UITemplateListItem : NorneFen.Grid.GridItem
	{
		public string uiTemplateType = string.Empty;
		public UITemplateList templateList { get { return mGrid as UITemplateList; } }
		ITemplateBase mTemplate;
		[DataObservable]
		public ITemplateBase template { get { return mTemplate; } }
		NorneFen.UI.UITemplateRef mUiTemplate;
		public NorneFen.UI.UITemplateRef uiTemplate { get { return mUiTemplate; } }
		[DataObservable]
		public bool isSelected
		{
			get
			{
				return templateList != null && template != null && templateList.selectedTemplate == template;
			}
		}

		protected override void InitItem()
		{
			base.InitItem();
			if (!string.IsNullOrEmpty(uiTemplateType))
			{
				mUiTemplate = UI.UIManager.instance.InstantiateUiTemplate<NorneFen.UI.UITemplateRef>(uiTemplateType, transform);
				if (!mUiTemplate)
					LogMon.LogError("UITemplateListItem.InitItem() error : UIManager.InstantiateUiTemplate() failed (" + uiTemplateType + ") !!!");
				else
					mUiTemplate.onClickTemplate.Add(OnClickTemplate);
			}
			RefreshItem();
		}
		protected override void ReleaseItem()
		{
			base.ReleaseItem();
			if (mUiTemplate)
			{
				mUiTemplate.onClickTemplate.Remove(OnClickTemplate);
				UI.UIManager.Destroy(mUiTemplate.gameObject);
			}
			mUiTemplate = null;
			mTemplate = null;
		}
		/// <summary>
		/// Reads the template again from the list; a slot past the end gets null.
		/// </summary>
		public void RefreshItem()
		{
			mTemplate = templateList ? templateList.GetTemplate(pagedIndex) : null;
			this.UpdateData();
			if (mUiTemplate)
				mUiTemplate.template = template;
		}
		protected virtual void OnClickTemplate(UI.UITemplateRef uiTemplateRef)
		{
			templateList.OnClickItem(this);
		}
		protected override void OnClickItem(PointerEventData eventData)
		{
			templateList.OnClickItem(this);
		}
	}
}
