/*
 * Simulates one stack of a usable potion under an item group. It counts uses in resultCount, and
 * only Commit writes that count to the real item. On each step it keeps drinking while the
 * character's HP ratio is at or under the potion threshold, stock remains, and the shared cooldown
 * group allows it. Each drink heals the simulated HP and MP, capped at the live character's
 * maxima, and restarts the cooldown. Rollback puts the original count back, and Complete writes a
 * system log.
 */
using UnityEngine;

using NorneFen;
using NorneFen.Network;

namespace TORRILIO
{
	public class SimNodeItem : SimNode
	{
		public Item itemInstance;
		public ItemUsable itemTemplate;
		public int resultCount;
		public int initialCount;

		public SimNodeItem(SimNode parentNode, Item itemInstance) : base(parentNode)
		{
			this.itemInstance = itemInstance;
			this.itemTemplate = itemInstance.template as ItemUsable;
			this.initialCount = itemInstance.itemCount;
			this.resultCount = itemInstance.itemCount;
		}

		public SimCharacter simCharacter
		{
			get
			{
				for (SimNode node = this.parentNode; node != null; node = node.parentNode)
				{
					if (node is SimCharacter)
					{
						return node as SimCharacter;
					}
				}
				return null;
			}
		}

		public ItemUsable itemUsable
		{
			get
			{
				return this.itemInstance as ItemUsable;
			}
		}

		public int deltaItem
		{
			get
			{
				return resultCount - initialCount;
			}
		}

		protected override bool _Simulate(float time)
		{
			if (!itemUsable)
				return false;

			bool result = false;

			// Several potions may be used in one step. For example, with a threshold of 0.3, HP at
			// 20 of 100 and a 50-point potion, one drink lifts HP to 70. The cooldown then blocks
			// further drinks, and the method returns true; with a cooldown of 0, it would keep
			// drinking until the ratio rose above the threshold or the stack ran out.
			while (true)
			{
				if (this.simCharacter.hpPotionRate < this.simCharacter.hpRate)
					return result;

				if (this.resultCount <= 0 || !this.itemInstance)
					return result;

				if (!this.simCharacter.PassedCoolTime(this.itemInstance.coolTimer.timerGroup))
					return result;

				// Caps use the live character's MaxHP and MaxMP, not the copies in the simulated
				// container.
				this.simCharacter.pointContainer.HP = Mathf.Min(this.simCharacter.character.pointContainer.MaxHP, this.simCharacter.pointContainer.HP + this.itemInstance.itemFactorContainer.HP);
				this.simCharacter.pointContainer.MP = Mathf.Min(this.simCharacter.character.pointContainer.MaxMP, this.simCharacter.pointContainer.MP + this.itemInstance.itemFactorContainer.MP);

				if (debug)
				{
					AddLog("Item : " + this.simCharacter.characterName + " - HP (" + this.simCharacter.pointContainer.HP + ") / MP (" + this.simCharacter.pointContainer.MP + ")");
				}

				// The cooldown is keyed by the item's timer group, so every item in that group
				// waits on the same timer.
				this.simCharacter.AddCoolTime(this.itemInstance.coolTimer.timerGroup, itemInstance.coolTime);

                result = true;
				--resultCount;
            }
		}

		protected override void _Clear()
		{
			this.itemInstance = null;
			this.itemTemplate = null;
			this.initialCount = 0;
			this.resultCount = 0;
		}

		protected override void _Commit()
		{
			// Demo and time-only runs leave the real item unchanged; the simulated count is
			// discarded.
			if (!AppManager.instance.isDemo && !simulateTimeOnly)
			{
				if (debug)
				{
					AddLog("Item.Commit : " + itemInstance.templateName + " ItemCount (" + itemInstance.itemCount + " -> " + resultCount + ")");
				}

				if (resultCount == 0)
				{
					this.itemInstance.itemStatus = ItemStatus.Consumed;
				}

				this.itemInstance.itemCount = resultCount;
				this.itemInstance.MakeDirty();
			}

			// An emptied stack drops its reference even when nothing was written, so _Complete
			// logs nothing for it.
			if (resultCount == 0)
			{
				itemInstance = null;
			}
		}

		protected override void _Rollback()
		{
			base._Rollback();

			// Restores and marks the item dirty only when its count differs from the snapshot.
			if (itemInstance.itemCount == this.initialCount)
				return;

			itemInstance.itemCount = this.initialCount;
			itemInstance.MakeDirty();
		}

		protected override void _Complete()
		{
			if (itemInstance)
			{
				if (itemInstance.owner && itemInstance.useSystemLog)
				{
					itemInstance.owner.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.Item.Complete", string.Empty, "iInitCount", initialCount.ToString()).AddLogValues(itemInstance, "Item");
				}
				else if (itemInstance.useSystemLog)
				{
					// Without an owner, the log records how many were used since the snapshot.
					itemInstance.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.Item.Complete", string.Empty, "DeltaCount", (initialCount - itemInstance.itemCount).ToString());
				}
			}

			base._Complete();
		}
	}
}
