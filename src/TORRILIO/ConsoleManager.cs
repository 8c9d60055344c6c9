/*
 * Game layer over the library console that turns item pickups, drops, kills and system notices
 * into pooled console entries under channels such as "Item", "Combat", "PK" and "System". Pickups
 * from the same split source are merged: SetupConsoleItem_PickupItem looks back through recent
 * entries for matching ones, and AddMessage_PickupItem adds the new count onto whatever it gets.
 * Drop and kill messages appear only when the local character from D is involved.
 */
using System;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Mail;
using UnityEngine;

namespace TORRILIO
{
	public class ConsoleManager : NorneFen.GDK.ConsoleManager
	{
		#region Variables

		ConsoleItem_PickupItem mLastPickupItem_Detail;
		ConsoleItem_Default mLastPickupItem_Default;

		#endregion

		#region Constructor

		public ConsoleManager() : base()
		{
		}

		#endregion

		#region Makrs

		/// <summary>
		/// Casts the base singleton, so this is null if the registered instance is not this
		/// subclass.
		/// </summary>
		public static new ConsoleManager instance
		{
			get
			{
				return NorneFen.GDK.ConsoleManager.instance as ConsoleManager;
			}
		}

		#endregion

		#region Functions

		/// <summary>
		/// Returns entries already in the list with the same splitFrom, so their counts can grow,
		/// or freshly pooled and cleared ones; an empty splitFrom always gets fresh entries.
		/// </summary>
		public void SetupConsoleItem_PickupItem(Item item, Guid splitFrom, out ConsoleItem_PickupItem pickupItem, out ConsoleItem_Default defaultItem)
		{
			pickupItem = null;
			defaultItem = null;

			if (splitFrom == Guid.Empty)
			{
				pickupItem = ObjectPoolManager.New<ConsoleItem_PickupItem>();
				pickupItem.Clear();

				defaultItem = ObjectPoolManager.New<ConsoleItem_Default>();
				defaultItem.Clear();
			}
			else
			{
				int checkCount = 0;
				// Walks from the newest entry back, taking the first pickup entry and the first
				// default entry whose splitFrom matches, and stops as soon as both are found.
				for (int i = itemList.Count - 1; i >= 0; i--)
				{
					IConsoleItem other = itemList[i];
					if (pickupItem == null)
					{
						ConsoleItem_PickupItem otherPickupItem = other as ConsoleItem_PickupItem;
						if (otherPickupItem != null)
						{
							checkCount++;

							if (splitFrom == otherPickupItem.splitFrom)
							{
								pickupItem = otherPickupItem;
								if (defaultItem != null)
								{
									break;
								}
							}
							continue;
						}
					}

					if (defaultItem == null)
					{
						ConsoleItem_Default otherDefaultItem = other as ConsoleItem_Default;
						if (otherDefaultItem != null)
						{
							checkCount++;

							if (splitFrom == otherDefaultItem.splitFrom)
							{
								defaultItem = otherDefaultItem;
								if (pickupItem != null)
								{
									break;
								}
							}
							continue;
						}
					}

					// Check Limit.
					if (checkCount > 5)
					{
						// Reached only by entries neither branch handled, since both branches
						// continue; once more than five candidates have been compared the scan
						// ends and any missing entry is created fresh below.
						break;
					}
				}

				if (pickupItem == null)
				{
					pickupItem = ObjectPoolManager.New<ConsoleItem_PickupItem>();
					pickupItem.Clear();
				}

				if (defaultItem == null)
				{
					defaultItem = ObjectPoolManager.New<ConsoleItem_Default>();
					defaultItem.Clear();
				}
			}
		}

		public void AddMessage_PickupItem(Character character, Item item, Guid splitFrom, int itemCount)
		{
			bool isCurrency = (item as ItemCurrency);
			bool isGold = isCurrency && ((item as ItemCurrency).currencyType == CurrencyType.Gold);
			string itemName = item.displayName;

			ConsoleItem_PickupItem pickupItem = null;
			ConsoleItem_Default defaultItem = null;
			SetupConsoleItem_PickupItem(item, splitFrom, out pickupItem, out defaultItem);

			// PickupItem Console.
			pickupItem.splitFrom = splitFrom;
			pickupItem.itemTemplateId = item.templateId;
			pickupItem.itemName = itemName;
			// Added rather than assigned: picking up 2 and then 3 from the same split shows 5,
			// while a fresh entry starts from the zero Clear left.
			pickupItem.itemCount += itemCount;
			pickupItem.sprite = item.iconSprite;

			// Currency always uses its own wording; otherwise a running total of exactly one picks
			// the singular key.
			string formatKey = "Console/Message/Item/Pickup/Multiple";
			if (isCurrency)
			{
				formatKey = "Console/Message/Item/Pickup/Currency";
			}
			else if (pickupItem.itemCount == 1)
			{
				formatKey = "Console/Message/Item/Pickup/Single";
			}

			pickupItem.text = LocalizationManager.instance.Format(formatKey, pickupItem.itemCount.ToString("N0"), itemName);
			// Only an entry whose sequence is still zero, as Clear leaves it, is handed to
			// AddConsoleItem; otherwise the existing entry is only updated.
			if (pickupItem.sequence == 0)
			{
				AddConsoleItem(pickupItem, "Item");
			}

			// Default Console.
			defaultItem.splitFrom = splitFrom;
			defaultItem.itemTemplateId = item.templateId;
			defaultItem.itemCount += itemCount;
			defaultItem.sprite = item.iconSprite;

			// A total of 3 shows as "3 Name"; a total of one shows only the name.
			if (defaultItem.itemCount > 1)
			{
				defaultItem.text = defaultItem.itemCount.ToString("N0") + " " + itemName;
			}
			else
			{
				defaultItem.text = itemName;
			}

			if (defaultItem.sequence == 0)
			{
				AddConsoleItem(defaultItem, "Default");
			}
		}

		public void AddMessage_DropItem(Character character, Item item)
		{
			if (character != D.selfCharacter)
			{
				return;
			}

			string strKey = "Console/Message/Item/Drop";
			string message = LocalizationManager.instance.Format(strKey, item.displayName);

			ConsoleItemText lozItem = ObjectPoolManager.New<ConsoleItemText>();
			lozItem.text = message;

			AddConsoleItem(lozItem, "Item");
		}

		public void AddMessage_KillMonster(Character killer, Character killed)
		{
			if (killer != D.selfCharacter)
			{
				return;
			}

			ConsoleItemText lozItem = ObjectPoolManager.New<ConsoleItemText>();
			string strKey = "Console/Message/Monster/Kill";
			string message = LocalizationManager.instance.Format(strKey, LocalizationManager.instance.Get(killed.characterName));
			lozItem.text = message;

			AddConsoleItem(lozItem, "Combat");
		}

		public void AddMessage_KillPlayer(Character killer, Character killed)
		{
			if (!killer || !killed)
			{
				return;
			}

			// Nothing is logged unless the local character is the killer or the victim; the killer
			// case names the victim, otherwise the message names the killer.
			if (killer != D.selfCharacter && killed != D.selfCharacter)
			{
				return;
			}

			ConsoleItemText lozItem = ObjectPoolManager.New<ConsoleItemText>();
			if (killer == D.selfCharacter)
			{
				lozItem.text = LocalizationManager.instance.FormatLocalized("Console/Message/Player/Kill", killed.characterName);
			}
			else
			{
				lozItem.text = LocalizationManager.instance.FormatLocalized("Console/Message/Player/Die", killer.characterName);
			}

			AddConsoleItem(lozItem, "PK");
		}

		public void AddMessage_System(string message )
		{
			ConsoleItemText lozItem = ObjectPoolManager.New<ConsoleItemText>();
			// The argument is treated as a localization key, not literal text.
			lozItem.text = LocalizationManager.instance.Get(message);

			AddConsoleItem(lozItem, "System");
		}
		#endregion
	}
}
