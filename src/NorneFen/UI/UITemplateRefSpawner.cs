using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Makes a UI template of uiTemplateType under itself the first time a template is given, and
	/// passes each template given to it on to that UI template.
	/// </summary>
	public class UITemplateRefSpawner : MonoBehaviour
	{
		public string uiTemplateType = string.Empty;

		private UITemplateRef mUiTemplateRef;
		private ITemplateBase mTemplate;

		public UITemplateRef uiTemplateRef { get { return mUiTemplateRef; } }

		public ITemplateBase template
		{
			get { return mTemplate; }
			set
			{
				mTemplate = value;

				if (!mUiTemplateRef && value != null)
				{
					mUiTemplateRef = UIManager.instance.InstantiateUiTemplate<UITemplateRef>(uiTemplateType, transform);
					if (!mUiTemplateRef)
						LogMon.LogError("UITemplateRefSpawner.set_template error : UIManager.InstantiateUiTemplate() failed (" + uiTemplateType + ") !!!", this);
				}

				if (mUiTemplateRef)
					mUiTemplateRef.template = value;
			}
		}
	}
}
