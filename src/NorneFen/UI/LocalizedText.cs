using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Shows the localized text of a key on a UI Text, followed by the localized texts of the
	/// postfix keys, and shows it again when the language changes.
	/// </summary>
	public class LocalizedText : MonoBehaviour
	{
		public UnityEngine.UI.Text uiText;

		/// <summary>
		/// Left empty, the text the label starts with is taken as the key.
		/// </summary>
		[Localization]
		public string key = string.Empty;
		[Localization]
		public List<string> postfixList = new List<string>();

		private StringBuilder mText = new StringBuilder();

		protected virtual void Awake()
		{
			if (!uiText)
				uiText = GetComponent<UnityEngine.UI.Text>();

			if (string.IsNullOrEmpty(key) && uiText)
				key = uiText.text;

			if (LocalizationManager.instance)
				LocalizationManager.instance.onChangeLanguage.Add(Refresh);

			Refresh();
		}

		protected virtual void OnDestroy()
		{
			if (LocalizationManager.instance)
				LocalizationManager.instance.onChangeLanguage.Remove(Refresh);
		}

		public void Refresh()
		{
			if (!uiText || !LocalizationManager.instance)
				return;

			mText.Length = 0;
			mText.Append(LocalizationManager.instance.Get(key));
			for (int i = 0; i < postfixList.Count; ++i)
				mText.Append(LocalizationManager.instance.Get(postfixList[i]));

			uiText.text = mText.ToString();
		}
	}
}
