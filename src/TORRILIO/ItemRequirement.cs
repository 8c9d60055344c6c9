/*
 * Models a requirement that a character hold a number of an item. Currency items are counted from
 * the character's currency totals, and other items from the configured bag. When a base
 * requirement is passed, its count is subtracted from this one in descriptions, checks and
 * consumption, so only the difference over the base is demanded. noConsume makes Consume do
 * nothing, while the checks still apply.
 */
using System;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
[Serializable]
public class ItemRequirement : RequirementBase
{
	public ItemBagType itemBagType = ItemBagType.ItemInventory;
	public ItemReferer itemRef = new ItemReferer();
	public bool noConsume;

	public ItemRequirement()
	{
	}

	/// <summary>
	/// Used to build generated requirement tables from a template GUID and a count.
	/// </summary>
	public ItemRequirement(Guid templateId, int itemCount)
	{
		itemRef.templateGuid = templateId;
		itemRef.itemCount = itemCount;
	}

	public int GetItemCount(Character character)
	{
		// An unresolved item or a missing character counts as holding zero.
		if (!itemRef.item)
			return 0;

		if (!character)
			return 0;

		ItemCurrency itemCurrency = itemRef.item as ItemCurrency;
		if (itemCurrency)
		{
			// Currency totals are truncated to int for comparison.
			return (int)character.GetCurrencyCount(itemCurrency.currencyType);
		}

		ItemBag itemBag = character.GetItemBag(itemBagType);
		if (itemBag)
		{
			return itemBag.GetItemCount(itemRef.templateGuid);
		}

		return 0;
	}

    public override string GetDescription(Character character, RequirementBase _baseRequirement)
    {
        ItemRequirement baseItem = _baseRequirement as ItemRequirement;
        // For example, this requirement is 10 and the base is 4, so requireCount becomes 6.
        int baseCount = baseItem == null ? 0 : -baseItem.itemRef.itemCount;
        int itemCount = GetItemCount(character);
        int requireCount = itemRef.itemCount + baseCount;
        if (IsSatisfied(character, _baseRequirement))
        {
            return LocalizationManager.instance.FormatLocalized("Requirement/Item/Satisfied",
                    itemRef.item.displayName, itemCount.ToString("N0"), requireCount.ToString("N0"));
        }
        return LocalizationManager.instance.Format("Requirement/Item/Unsatisfied",
                itemRef.item.displayName, itemCount.ToString("N0"), requireCount.ToString("N0"));
    }

	public override bool IsSameAs(RequirementBase _requirement)
	{
		ItemRequirement itemRequirement = _requirement as ItemRequirement;
		// Two requirements are the same when they name the same item template, whatever their
		// counts.
		return itemRequirement != null && itemRequirement.itemRef.templateId == itemRef.templateId;
	}

	public override bool IsSatisfied(Character character, RequirementBase _baseRequirement)
	{
		if (!character)
			return false;
		
		// An unresolved reference imposes nothing and passes.
		if (!itemRef.isValid)
			return true;

		int itemCount = GetItemCount(character);
		ItemRequirement baseItem = _baseRequirement as ItemRequirement;
		int baseCount = baseItem == null ? 0 : -baseItem.itemRef.itemCount;
		// With the example above, holding 6 or more of the item satisfies it.
		return itemCount >= itemRef.itemCount + baseCount;
	}

	public override void Consume(Character character, RequirementBase _baseRequirement)
	{
		if (noConsume)
			return;

		ItemRequirement baseItem = _baseRequirement as ItemRequirement;
		// As in the checks, the base count is negated so both branches consume this count minus
		// the base.
		int baseCount = baseItem == null ? 0 : -baseItem.itemRef.itemCount;

		// Currencies are taken through Currency.DecreaseCurrency, and all other items through the
		// bag's decrease.
		ItemCurrency currency = itemRef.item as ItemCurrency;
		if (currency)
		{
			Currency.DecreaseCurrency(character, currency.currencyType, itemRef.itemCount + baseCount, string.Empty, string.Empty);
		}
		else
		{
			ItemBag itemBag = character.GetItemBag(itemBagType);
			if (itemBag)
			{
				// The callback marks an item Consumed once its count reaches zero or below, and
				// always flags the consumed object's Count as dirty.
				itemBag.DecreaseItemCount(itemRef.templateGuid, itemRef.itemCount + baseCount, (consumed, oldCount, newCount) => {
					Item item = consumed as Item;
					if (item && newCount <= 0)
					{
						item.itemStatus = ItemStatus.Consumed;
					}
					consumed.MakeDirty(0, false, "Count");
				}, "ItemRequirement.Consume", null);
			}
		}
	}
}
}
