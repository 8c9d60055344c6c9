using System;
using System.Collections.Generic;

using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Key to text table of the current language. A key that has no text comes back as it is, so
	/// text that is not a key (a user name, a number, a server message) passes through Get
	/// unchanged and an empty key stays empty.
	/// </summary>
	public class LocalizationManager : ManagerBase<LocalizationManager>
	{
		[Serializable]
		public class LocalizedString
		{
			public string key;
			public string text;
		}

		/// <summary>
		/// The texts of one language, named as SystemLanguage names it ("English", "Korean").
		/// </summary>
		[Serializable]
		public class Language
		{
			public string language;
			public List<LocalizedString> texts = new List<LocalizedString>();
		}

		public List<Language> languages = new List<Language>();

		/// <summary>
		/// Raised after the current language changed, so shown texts can be fetched again.
		/// </summary>
		public EventDelegates0 onChangeLanguage = new EventDelegates0();

		[SerializeField]
		private string mCurrentLanguage = string.Empty;

		// Built on first use from the entry of the current language, dropped when it changes.
		private Dictionary<string, string> mTexts;

		/// <summary>
		/// The chosen language's name as the options keep it; empty means the device language.
		/// </summary>
		public string _currentLanguage
		{
			get { return mCurrentLanguage; }
			set
			{
				if (mCurrentLanguage == value)
					return;

				mCurrentLanguage = value;
				mTexts = null;

				onChangeLanguage.Invoke();
			}
		}

		/// <summary>
		/// The chosen language, or the device language when none or an unknown name is chosen.
		/// </summary>
		public SystemLanguage currentLanguage
		{
			get
			{
				SystemLanguage language;
				if (!string.IsNullOrEmpty(mCurrentLanguage) && Enum.TryParse(mCurrentLanguage, out language))
					return language;

				return Application.systemLanguage;
			}
		}

		private Dictionary<string, string> texts
		{
			get
			{
				if (mTexts == null)
				{
					mTexts = new Dictionary<string, string>();

					string languageName = currentLanguage.ToString();
					for (int i = 0; i < languages.Count; ++i)
					{
						if (languages[i] == null || languages[i].language != languageName)
							continue;

						// A later entry of the same key replaces an earlier one.
						for (int j = 0; j < languages[i].texts.Count; ++j)
						{
							LocalizedString text = languages[i].texts[j];
							if (text != null && !string.IsNullOrEmpty(text.key))
								mTexts[text.key] = text.text;
						}
					}
				}

				return mTexts;
			}
		}

		public bool HasKey(string key)
		{
			return !string.IsNullOrEmpty(key) && texts.ContainsKey(key);
		}

		public string Get(string key)
		{
			string text;
			if (string.IsNullOrEmpty(key) || !texts.TryGetValue(key, out text))
				return key;

			return text;
		}

		/// <summary>
		/// Fills the text of the key with the arguments as they are.
		/// </summary>
		public string Format(string key, params object[] args)
		{
			return string.Format(Get(key), args);
		}

		/// <summary>
		/// Like Format, but string and enum arguments are localized first, so a template name
		/// shows as its text. Other arguments keep their own formatting.
		/// </summary>
		public string FormatLocalized(string key, params object[] args)
		{
			object[] localizedArgs = new object[args.Length];
			for (int i = 0; i < args.Length; ++i)
			{
				object arg = args[i];
				if (arg is string || arg is Enum)
					localizedArgs[i] = Get(arg.ToString());
				else
					localizedArgs[i] = arg;
			}

			return Format(key, localizedArgs);
		}

		/// <summary>
		/// Builds the key from a key format and the arguments, then gives its text: ("Scene/Floor/{0}",
		/// 3) looks up "Scene/Floor/3".
		/// </summary>
		public string GetFormatted(string keyFormat, params object[] args)
		{
			return Get(string.Format(keyFormat, args));
		}
	}
}
