/*
 * Represents the item a portal scene asks for and decides whether a character may enter.
 * IsSatisfiedItem passes towns, a missing scene or item, and, depending on the flags, characters
 * who have cleared the scene's prevDifficultScene. Otherwise it compares inventory or
 * entrance-ticket charges against GetRequiredItemCount. That count is the same-group count, a
 * scaled auto-play count or the base count, in that order of precedence, and entrance-ticket
 * factors then reduce it. IsUnlockedItem treats every consuming referer as unlocked.
 */
using System;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
	[Serializable]
	public class PortalItemReferer : ItemReferer
	{
		/// <summary>
		/// A shared default instance with no item set, so IsSatisfiedItem returns true for it.
		/// </summary>
		public static PortalItemReferer emptyReferer = new PortalItemReferer();

		public bool consumeItem;
		public bool passOnClearedPrevScene;
		public bool passOnJustClearedPrevScene;
		public bool ignoreClearPrevScene;
		public int requiredInSameGroup;

		public bool IsSatisfiedItem(Character character, Scene scene)
		{
			if (!scene || !item)
				return true;

			if (scene.sceneOptions.isTown)
				return true;

			if (scene.prevDifficultScene && character && character.sceneData.IsCleared(scene.prevDifficultScene))
			{
				if (passOnClearedPrevScene)
				{
					return true;
				}

				if (passOnJustClearedPrevScene)
				{
					// With this flag set, the character must currently stand in the previous
					// scene. Having no current scene fails at once without checking items.
					if (!character.actor.scene)
						return false;
					else if (character.actor.scene.templateId == scene.prevDifficultScene.templateId)
						return true;
				}
			}

			if (!character || !character.itemInventory)
			{
				return false;
			}

			int requiredItemCount = GetRequiredItemCount(character, scene);

			var ticketRef = item as ItemTicket;
			if (ticketRef && ticketRef.ticketType == TicketType.Entrance)
			{
				// While the free-entrance timer signal is playing, no ticket charge is needed.
				if (character.freeEntranceTicketTimerSignal.isPlaying)
				{
					return true;
				}
				// Entrance tickets are counted from the timer's charges rather than from the
				// inventory.
				return character.entranceTicketTimer.chargeCount >= requiredItemCount;
			}

			return character.itemInventory.GetItemCount(templateGuid) >= requiredItemCount;
		}

		public bool IsUnlockedItem(Character character, Scene scene)
		{
			if (consumeItem)
				return true;

			return IsSatisfiedItem(character, scene);
		}

		public int GetRequiredItemCount(Character character, Scene scene)
		{
			if (!character || !scene)
				return 0;

			int count = 0;
			// A same-group move uses requiredInSameGroup, which defaults to 0, before any other
			// rule is tried.
			if (scene && character && character.actor.scene &&
				character.actor.scene.sceneGroup == scene.sceneGroup)
			{
				count = requiredInSameGroup;
			}
			else if (PortalRequirements.isAutoPlay && character.dungeonMasterLevel == scene.difficultyLevel)
			{
				// For example, itemCount 4 with a scale of 0.5 gives 2. The int cast truncates.
				count = (int)(itemCount * SceneManager.instance.masterLevelSceneItemCountScale);
			}
			else
			{
				count = itemCount;
			}

			var ticketRef = item as ItemTicket;
			if (ticketRef && ticketRef.ticketType == TicketType.Entrance &&
				character.factorContainer != null)
			{
				// For example, a count of 5 with EntranceTicket 1 and a discount of 0.5 gives 4,
				// then 2. The result is floored at 0.
				count = count - (int)character.factorContainer.EntranceTicket;
				count = (int)(count * (1 - character.factorContainer.EntranceTicketDiscount));
				count = Mathf.Max(0, count);
			}

			return count;
		}
}
}
