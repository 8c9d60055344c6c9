/*
 * Holds item options that apply only in certain scene groups, with one option container per
 * enchant level. Setting `enchantNumber` copies the matching container into `itemOptions` and
 * marks it dirty. The text properties join a colored header of localized scene names with the
 * factor description of those options. `GetOptionDiff` works out how the options change between
 * two enchant levels.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;

namespace TORRILIO
{
	[Serializable]
	public class ItemSceneOption
	{
		private static readonly ItemOptionContainer	mTempDiffOptions			= new ItemOptionContainer();

		public	List<SceneGroup>							sceneGroups					= new List<SceneGroup>();
		public	ItemOptionContainer							itemOptions					= new ItemOptionContainer();
		public	List<ItemOptionContainer>					itemOptionsList				= new List<ItemOptionContainer>();
		private int											mEnchantNumber				= -1;

		public ItemSceneOption()
		{}

		/// <summary>
		/// Setting the same value does nothing. Because the start value is -1, the first real level
		/// always applies. A level with no container resets the options instead of copying.
		/// </summary>
		public int enchantNumber					{ get { return mEnchantNumber; } set {
			if (mEnchantNumber == value)	return;
			mEnchantNumber			= value;

			ItemOptionContainer		optionContainer		= GetOption(value);
			if (optionContainer == null)	itemOptions.Reset();
			else							itemOptions.ApplyValues(optionContainer);
			itemOptions.dirty		= true;
		}}
		public string optionStringHeader			{ get {
			if (!LocalizationManager.instance || !ManagerBase<FactorManager>.instance)
				return string.Empty;

			// Uses a pooled builder that is emptied before use and again before it goes back to
			// the pool.
			StringBuilder					sb						= ObjectPoolManager.New<StringBuilder>(int.MaxValue);
			sb.Length													= 0;

			sb.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(ManagerBase<FactorManager>.instance.itemSceneOptionHeaderColor)).Append(">");
			for (int i = 0; i < sceneGroups.Count; ++i)
			{
				sb.Append(LocalizationManager.instance.Get("Scene/" + sceneGroups[i].ToString()));
				// Puts a newline between scene names but not after the last one.
				if (i != sceneGroups.Count - 1)	sb.Append("\n");
			}
			sb.Append("</color>");

			string							text					= sb.ToString();
			sb.Length													= 0;
			ObjectPoolManager.Return(sb);

			return text;
		}}
		public string optionStringFactor			{ get { return FactorManager.GetDescription(itemOptions); } }
		public string optionString					{ get { return optionStringHeader + "\n" + optionStringFactor; } }

		public ItemOptionContainer GetOption(int enchantNumber)
		{
			if (itemOptionsList.Count == 0)
				return null;

			// Clamps to the list ends, so with three containers a level of 5 uses the last one.
			return itemOptionsList[Mathf.Clamp(enchantNumber, 0, itemOptionsList.Count - 1)];
		}
		public ItemOptionContainer GetOptionDiff(int current, int next)
		{
			ItemOptionContainer				currentOption			= GetOption(current);
			ItemOptionContainer				nextOption				= GetOption(next);

			if (nextOption == null || currentOption == null)
				return null;

			// Every call writes into the same static container, across all instances, so the
			// result holds only until the next call. It is null when either level has no
			// container, and it is all zeros when both levels clamp to the same entry.
			mTempDiffOptions.Reset();
			mTempDiffOptions.ApplyValues(nextOption);
			mTempDiffOptions.SubtractValues(currentOption);

			return mTempDiffOptions;
		}
	}
}
