/*
 * Currency templates form a tree in which each smaller denomination registers itself on its
 * `baseItem`, keyed by `baseItemScale`, and the parent keeps those scales sorted largest first.
 * `PreSetup` must run on every template before any `Setup` call. Otherwise a second registration
 * pass finds the same scale again and `AddSubItem` throws. `Split` turns one stack into new
 * instances. It uses the registered denominations when there are any, and otherwise breaks the
 * count into powers of ten. Both paths make sure the currency setup has run before they work.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using Math = System.Math;
using uint64_t = System.UInt64;
using Convert = System.Convert;

namespace TORRILIO
{
	public class ItemCurrency : Item 
	{
		[DataObservable]
		public		CurrencyType				currencyType;
		[Template(typeof(Item))]
		public		ItemCurrency				baseItem					= null;
		public		int							baseItemScale				= 1;
		
		private		Dictionary<int, ItemCurrency>	mSubItems					= new Dictionary<int, ItemCurrency>();
		private		List<int>						mSubItemScales				= new List<int>();
		
		public ItemCurrency()
		{
		}


		/// <summary>
		/// Asks the template rather than this instance, and casts it to `ItemCurrency`, so the
		/// instance's template must be a currency template.
		/// </summary>
		public override bool isSplittable{ get { return (template as ItemCurrency).IsSplittable(this); } }
		public override bool isGold{ get { return currencyType == CurrencyType.Gold; } }
		public override bool isCC{ get { return currencyType == CurrencyType.CC; } }

		public void PreSetup()
		{
			mSubItems.Clear();
			mSubItemScales.Clear();
		}
		public void Setup()
		{
			if (baseItem)
				baseItem.AddSubItem(this);
		}
		public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
			base.AddSystemLogValue(systemLog, key);
			// Adds the scale under the caller's key with ".BaseScale" appended, next to the values
			// the base class writes.
			systemLog.values.Add( key + ".BaseScale", baseItemScale.ToString());
		}
		public void AddSubItem(ItemCurrency subItem)
		{
			// Each scale may be registered only once per base item. A repeat throws and names the
			// template already holding that scale.
			if (mSubItems.ContainsKey(subItem.baseItemScale))
				throw new Exception("ItemCurrency.AddSubItem() exception : already added scale " + subItem.baseItemScale.ToString() + " (" + mSubItems[subItem.baseItemScale].templateName + ") !!!");

			mSubItems.Add(subItem.baseItemScale, subItem);
			mSubItemScales.Add(subItem.baseItemScale);
			// Re-sorting after each add keeps `mSubItemScales` in descending order, which `Split`
			// relies on for its greedy pass.
			mSubItemScales.Sort(Compare);
		}
		private int Compare(int a, int b)
		{
			// Reversed subtraction gives a descending sort. For example, 1, 100 and 10 sort to
			// 100, 10, 1.
			return b - a;
		}
		public bool IsSplittable(Item itemInstance)
		{
			if (!CurrencyManager.instance.isSetupCurrency)
				CurrencyManager.instance.SetupCurrency();

			if (itemInstance.template != this)
				throw new Exception("ItemCurrency.Split() exception : itemInstance (" + itemInstance.templateName + ") is not this  (" + templateName + ") !!!");

			// A stack of one cannot be broken further, so only counts above 1 are splittable.
			return (itemInstance.itemCount > 1);
		}
		public void Split(Item itemInstance, List<Item> splitItems)
		{
			if (!CurrencyManager.instance.isSetupCurrency)
				CurrencyManager.instance.SetupCurrency();

			if (itemInstance.template != this)
				throw new Exception("ItemCurrency.Split() exception : itemInstance (" + itemInstance.templateName + ") is not this  (" + templateName + ") !!!");

			int					itemCount	= itemInstance.itemCount;
			// The first split stamps the stack's own id into `splitFrom`. Every piece, including
			// pieces from later splits of those pieces, carries that first origin id.
			if (itemInstance.splitFrom == Guid.Empty)
				itemInstance.splitFrom = itemInstance.instanceId;

			if (mSubItemScales.Count > 0)
			{
				// Greedy pass over the scales, largest first. With scales 100 and 10 and a count
				// of 257, this makes two 100-unit pieces, leaving 57. It then makes five 10-unit
				// pieces, leaving 7 on the original stack. Scales whose quotient is 0 produce no
				// piece.
				for (int i = 0; i < mSubItemScales.Count; ++i)
				{
					int							scale		= mSubItemScales[i];
					int							count		= itemCount / scale;
					if (count == 0)
						continue;

					itemCount -= count * scale;
					ItemCurrency				currency	= mSubItems[scale];
					Item						item		= ItemManager.instance.CreateInstance(currency.templateId, Guid.NewGuid()) as Item;
					item.isUnknown				= itemInstance.isUnknown;
					item.itemCount				= count;
					item.dropperTemplateId		= itemInstance.dropperTemplateId;
					item.dropperInstanceId		= itemInstance.dropperInstanceId;
					item.splitFrom				= itemInstance.splitFrom;
					item.SetupItem(true);
					splitItems.Add(item);
				}
			}
			else
			{
				// The number of decimal digits minus one sets the highest power of ten. For
				// example, 37 gives 1, so the loop visits 10 and then 1.
				int							iMaxPower	= (int)Mathf.Log10(itemCount);
				Item						item		= null;
				for (int i = iMaxPower; i >= 0; --i)
				{
					int						scale		= (int)Mathf.Pow(10f, i);
					int						count		= itemCount / scale;
					itemCount -= count * scale;

					// A digit of 5 or more first yields a single piece worth five units of that
					// scale, followed by single-scale pieces for the rest. For 37, this yields
					// three 10s, then one 5 and two 1s, leaving 0.
					if (count >= 5)
					{
						item					= ItemManager.instance.CreateInstance(templateId, Guid.NewGuid()) as Item;
						item.isUnknown			= itemInstance.isUnknown;
						item.itemCount			= scale * 5;
						item.dropperTemplateId	= itemInstance.dropperTemplateId;
						item.dropperInstanceId	= itemInstance.dropperInstanceId;
						item.splitFrom			= itemInstance.splitFrom;
						item.SetupItem(true);

						count					-= 5;
						splitItems.Add(item);
					}

					for (int j = 0; j < count; ++j)
					{
						item					= ItemManager.instance.CreateInstance(templateId, Guid.NewGuid()) as Item;
						item.isUnknown			= itemInstance.isUnknown;
						item.itemCount			= scale;
						item.dropperTemplateId	= itemInstance.dropperTemplateId;
						item.dropperInstanceId	= itemInstance.dropperInstanceId;
						item.splitFrom			= itemInstance.splitFrom;
						item.SetupItem(true);

						splitItems.Add(item);
					}
				}
			}

			// The original instance keeps whatever the loops did not hand out. It is added to
			// `splitItems` only when that remainder is not zero.
			itemInstance.itemCount		= itemCount;
			if (itemCount != 0)
				splitItems.Add(itemInstance);
		}
	}
}
