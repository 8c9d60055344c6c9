/*
 * Enchant-ingredient data at three levels. `ItemEnchantRate` holds per-grade tables of success
 * rate, spend count and price, indexed by enchant number. `ItemEnchantIngredient` limits which
 * enchant types and grades it accepts. `ItemEnchantIngredients` is loaded from an item's
 * components and finds the first ingredient that accepts a source item, then reads the table
 * values for that item's enchant number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;

namespace TORRILIO
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class ItemEnchantRate
	{
		[JsonProperty]
		public	ItemGrade				itemGrade;
		[JsonProperty]
		public	List<float>				enchantRateList		= new List<float>();
		[JsonProperty]
		public	List<int>				spendCountList		= new List<int>();
		[JsonProperty]
		public	List<int>				priceList			= new List<int>();

		public ItemEnchantRate()
		{}


		/// <summary>
		/// Out-of-range enchant numbers are clamped to the ends of the table. With three entries, 7
		/// reads index 2 and -1 reads index 0, and an empty table gives 0. `GetSpendCount` and
		/// `GetPrice` follow the same rule.
		/// </summary>
		public float GetEnchantRate(int enchantNumber)
		{
			if (enchantRateList.Count == 0)
				return 0f;

			enchantNumber		= Mathf.Clamp(enchantNumber, 0, enchantRateList.Count - 1);
			return enchantRateList[enchantNumber];
		}
		public int GetSpendCount(int enchantNumber)
		{
			if (spendCountList.Count == 0)
				return 0;

			enchantNumber		= Mathf.Clamp(enchantNumber, 0, spendCountList.Count - 1);
			return spendCountList[enchantNumber];
		}
		public int GetPrice(int enchantNumber)
		{
			if (priceList.Count == 0)
				return 0;

			enchantNumber		= Mathf.Clamp(enchantNumber, 0, priceList.Count - 1);
			return priceList[enchantNumber];
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class ItemEnchantIngredient : DataContainer
	{
		[JsonProperty]
		[ItemEnchantType]
		public	List<string>								enchantTypeList				= new List<string>();
		[JsonProperty]
		public	List<ItemEnchantRate>						enchantRates				= new List<ItemEnchantRate>();

		public ItemEnchantIngredient()
		{}

		public bool CanEnchantItem(Item sourceItem)
		{
			return CanEnchantItem(sourceItem.enchantType, sourceItem.itemGrade, sourceItem.isFixedEnchant);
		}
		/// <summary>
		/// An empty type list accepts every enchant type.
		/// </summary>
		public bool CanEnchantItem(string enchantType, bool isFixedEnchant)
		{
			if (enchantTypeList.Count == 0)
				return true;

			return enchantTypeList.Contains(enchantType);
		}
		public bool CanEnchantItem(string enchantType, ItemGrade itemGrade, bool isFixedEnchant)
		{
			if (!CanEnchantItem(enchantType, isFixedEnchant))
				return false;

			// Grade None (all grades) skips the grade check; any other grade needs an exact or None rate entry.
			if (itemGrade != ItemGrade.None)
			{
				ItemEnchantRate		ier		= GetItemEnchantRate(itemGrade);
				if (ier == null)	return false;
			}

			return true;
		}
		/// <summary>
		/// An exact grade match is returned as soon as it is found, even if it comes after a None
		/// entry. Otherwise the first None entry serves as the fallback, and null means neither
		/// exists.
		/// </summary>
		public ItemEnchantRate GetItemEnchantRate(ItemGrade itemGrade)
		{
			ItemEnchantRate			normal	= null;
			for (int i = 0; i < enchantRates.Count; ++i)
			{
				if (enchantRates[i].itemGrade == itemGrade)
					return enchantRates[i];
				if (enchantRates[i].itemGrade == ItemGrade.None && normal == null)
					normal = enchantRates[i];
			}
			return normal;
		}
	}

	[Serializable]
	public class ItemEnchantIngredients : List<ItemEnchantIngredient>
	{
		public	ItemIngredientType					ingredientType;
		public	bool								unfixEnchant			= false;

		private bool								mSetup					= false;

		public ItemEnchantIngredients()
		{ }

		public bool isScroll				{ get { return ingredientType == ItemIngredientType.Scroll || ingredientType == ItemIngredientType.DollScroll || ingredientType == ItemIngredientType.DollPart; } }
		public bool isOptional				{ get { return ingredientType == ItemIngredientType.Optional; } }

		/// <summary>
		/// Runs only once. Later calls are ignored even when they pass a different item, because
		/// the list is loaded from the first item's components.
		/// </summary>
		public void Setup(Item item)
		{
			if (mSetup)	return;
			mSetup				= true;

			this.Clear();
			item.GetComponents<ItemEnchantIngredient>(this);
		}

		public bool CanEnchantItem(Item sourceItem)
		{
			ItemEnchantIngredient	ing;
			return CanEnchantItem(sourceItem, out ing);
		}
		public bool CanEnchantItem(Item sourceItem, out ItemEnchantIngredient ingredient)
		{
			ingredient			= null;
			// The source item's fixed-enchant flag must equal `unfixEnchant`, otherwise no
			// ingredient in the set applies.
			if (sourceItem.isFixedEnchant != unfixEnchant)	return false;

			for (int i = 0; i < this.Count; ++i)
			{
				// The first non-null ingredient that accepts the item wins, so list order decides
				// which ingredient is used.
				if (this[i] && this[i].CanEnchantItem(sourceItem))
				{
					ingredient	= this[i];
					return true;
				}
			}
			return false;
		}

		public ItemEnchantRate GetItemEnchantRate(Item sourceItem)
		{
			ItemEnchantIngredient	ing;
			return GetItemEnchantRate(sourceItem, out ing);
		}
		public ItemEnchantRate GetItemEnchantRate(Item sourceItem, out ItemEnchantIngredient ingredient)
		{
			ingredient				= null;
			if (sourceItem.isFixedEnchant != unfixEnchant)	return null;

			for (int i = 0; i < this.Count; ++i)
			{
				// Ingredients that reject the item, or that have no rate for its grade, are
				// skipped, and the search moves on to later entries.
				if (!this[i] || !this[i].CanEnchantItem(sourceItem))
					continue;

				ItemEnchantRate		ier		= this[i].GetItemEnchantRate(sourceItem.itemGrade);
				if (ier != null)
				{
					ingredient		= this[i];
					return ier;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns 0 when no ingredient supplies a rate. Otherwise it reads the rate table at the
		/// item's clamped enchant number.
		/// </summary>
		public float GetEnchantRate(Item sourceItem)
		{
			ItemEnchantIngredient	ing;
			ItemEnchantRate			enchantRate		= GetItemEnchantRate(sourceItem, out ing);
			if (enchantRate == null)	return 0f;

			return enchantRate.GetEnchantRate(sourceItem.enchantNumber);
		}
		public int GetEnchantSpendCount(Item sourceItem)
		{
			ItemEnchantIngredient	ing;
			ItemEnchantRate			enchantRate		= GetItemEnchantRate(sourceItem, out ing);
			if (enchantRate == null)	return 0;

			return enchantRate.GetSpendCount(sourceItem.enchantNumber);
		}
		public int GetEnchantPrice(Item sourceItem)
		{
			ItemEnchantIngredient	ing;
			ItemEnchantRate			enchantRate		= GetItemEnchantRate(sourceItem, out ing);
			if (enchantRate == null)	return 0;

			return enchantRate.GetPrice(sourceItem.enchantNumber);
		}
	}
}
