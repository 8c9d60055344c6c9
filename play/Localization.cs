// The texts that the jobs show, in English, as the localization manager's table holds them.
using NorneFen;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Localization
	{
		/// <summary>
		/// Each row holds a key in column 0 and its English text in column 1, and braces mark
		/// format slots. The time rows use only arguments 0, 2 and 4, so Time/Minutes with 5 as
		/// argument 0 and 7 as argument 2 gives 05:07.
		/// </summary>
		static readonly string[,] sEnglish =
		{
			{ "Button/OK", "OK" },
			{ "Button/Cancel", "Cancel" },
			{ "Dialog/CharacterName/Title", "Name" },
			{ "Dialog/CharacterName/Content", "Enter your character's name" },
			{ "Button/Yes", "Yes" },
			{ "Button/No", "No" },
			{ "Button/Buy", "Buy" },
			{ "Dialog/NotEnoughCurrency/Title", "Not enough {0}" },
			{ "Dialog/NotEnoughCurrency/Content", "You need more {0}." },
			{ "Dialog/NotEnoughItem/Title", "Not enough {0}" },
			{ "Dialog/NotEnoughItem/Content", "You have no {0} left. Buy one?" },
			{ "Dialog/SellItems/Title", "Sold" },
			{ "Dialog/SellItems/Result", "The items sold for {0} gold." },
			{ "Dialog/EnchantItem/Message/ConfirmDestroy", "A failure destroys the item. Enchant?" },
			{ "Dialog/CraftItem/Message/ConfirmFinish", "Finish the craft now?" },
			{ "Popup/Message/CraftItem/CompleteCraft", "Crafted" },
			{ "Popup/Message/Inventory/ErrorNoSlot", "The bag is full" },
			{ "Time/Days", "{0}d {2:00}:{4:00}" },
			{ "Time/Hours", "{0:00}:{2:00}:{4:00}" },
			{ "Time/Minutes", "{0:00}:{2:00}" },
			{ "Time/Seconds", "00:{0:00}" },
		};

		public static LocalizationManager Add(GameObject root)
		{
			LocalizationManager manager = Add<LocalizationManager>(root);
			// AddTexts writes into languages[0], so this entry gets the texts only if it is first
			// in the list.
			manager.languages.Add(new LocalizationManager.Language { language = SystemLanguage.English.ToString() });
			AddTexts(root, sEnglish);
			return manager;
		}

		/// <summary>English texts of an area, added to the localization manager's table.</summary>
		public static void AddTexts(GameObject root, string[,] english)
		{
			// GetComponentInChildren searches root and its descendants, inactive ones too because
			// of true. This must therefore run after a manager with a language exists under root,
			// and texts always go to its first language, whatever that language's name.
			LocalizationManager.Language language = root.GetComponentInChildren<LocalizationManager>(true).languages[0];
			for (int i = 0; i < english.GetLength(0); i++)
				language.texts.Add(new LocalizationManager.LocalizedString { key = english[i, 0], text = english[i, 1] });
		}
	}
}
