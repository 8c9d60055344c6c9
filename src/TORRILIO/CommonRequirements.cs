/*
 * Splits a Requirements' item and factor lists into views that are easier to display, the first
 * time any getter runs. Currency items become Currency prices, other valid items become priceless
 * item requirements, and the first factor requirement whose type is not None is kept. Every getter
 * that reads these caches calls Setup first, so they are filled once per instance, and later edits
 * to itemList or factorList do not show up here. The numbered price and item getters expose up to
 * three entries each and return null past the end.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
[System.Serializable]
public class CommonRequirements : Requirements
{
	/// <summary>
	/// Because this flag is not serialized, a deserialized instance starts with it false and builds
	/// its own caches.
	/// </summary>
	[System.NonSerialized]
	private bool mInit;

	[System.NonSerialized]
	private readonly List<Currency> mPrices = new List<Currency>();

	public List<Currency> prices
	{
		get
		{
			Setup();
			return mPrices;
		}
	}

	[DataObservable]
	public Currency price1
	{
		get
		{
			Setup();
			return mPrices.Count > 0 ? mPrices[0] : null;
		}
	}

	[DataObservable]
	public Currency price2
	{
		get
		{
			Setup();
			return mPrices.Count > 1 ? mPrices[1] : null;
		}
	}

	[DataObservable]
	public Currency price3
	{
		get
		{
			Setup();
			return mPrices.Count > 2 ? mPrices[2] : null;
		}
	}

	[DataObservable]
	public int minLevel
	{
		// This does not call Setup itself, but factorType and minFactorValue both do. For example,
		// a Level factor with valueRange.x of 5 gives 5, and any other factor gives 0.
		get { return factorType == Factor.Level ? (int)minFactorValue : 0; }
	}

	private FactorRequirement mFactorRequirement;

	[DataObservable]
	public Factor factorType
	{
		get { Setup(); return mFactorRequirement == null ? Factor.None : mFactorRequirement.factorType; }
	}

	[DataObservable]
	public float minFactorValue
	{
		get { Setup(); return mFactorRequirement == null ? 0 : mFactorRequirement.valueRange.x; }
	}

	[DataObservable]
	public float maxFactorValue
	{
		get { Setup(); return mFactorRequirement == null ? 0 : mFactorRequirement.valueRange.y; }
	}

	[System.NonSerialized]
	private readonly List<ItemRequirement> mPricelessItems = new List<ItemRequirement>();

	public List<ItemRequirement> pricelessItems
	{
		get
		{
			Setup();
			return mPricelessItems;
		}
	}

	[DataObservable]
	public ItemReferer item1
	{
		get { Setup(); return mPricelessItems.Count > 0 ? mPricelessItems[0].itemRef : null; }
	}

	[DataObservable]
	public ItemReferer item2
	{
		get { Setup(); return mPricelessItems.Count > 1 ? mPricelessItems[1].itemRef : null; }
	}

	[DataObservable]
	public ItemReferer item3
	{
		get { Setup(); return mPricelessItems.Count > 2 ? mPricelessItems[2].itemRef : null; }
	}

	public void Setup()
	{
		if (mInit)
			return;
		mInit = true;

		for (int ii = 0; ii < itemList.Count; ++ii)
		{
			ItemRequirement itemRequirement = itemList[ii];

			// Invalid references are dropped from both lists, so they never show up as a price or
			// as an item.
			if (!itemRequirement.itemRef.isValid)
				continue;
			
			// An item that is not an ItemCurrency fails the Unity bool check and goes to the
			// priceless list instead of becoming a price.
			ItemCurrency itemCurrency = itemRequirement.itemRef.item as ItemCurrency;
			if (!itemCurrency)
			{
				mPricelessItems.Add(itemRequirement);
				continue;
			}

			// The price amount is the referenced itemCount. For example, a currency item with
			// count 300 becomes a Currency of 300.
			mPrices.Add(new Currency(itemCurrency, itemRequirement.itemRef.itemCount));
		}

		for (int ii = 0; ii < factorList.Count; ++ii)
		{
			FactorRequirement factorRequirement = factorList[ii];
			// Only the first factor that is not None is kept, and any later ones are ignored.
			if (factorRequirement.factorType == Factor.None)
				continue;

			mFactorRequirement = factorRequirement;
			break;
		}
	}
}
}
