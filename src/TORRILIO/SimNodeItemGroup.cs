/*
 * Groups the potion stacks of one usable type under a SimCharacter and sums their counts. Each
 * step, it checks the character's HP or MP ratio against its type's threshold. It then lets the
 * stacks try in order, and the first one that uses a potion ends the group's step.
 */
using UnityEngine;

using NorneFen;

namespace TORRILIO
{
	public class SimNodeItemGroup : SimNode
	{
		public UsableItemType usableType;

		public SimNodeItemGroup(SimNode parentNode, UsableItemType usableType) : base(parentNode)
		{
			this.usableType = usableType;
		}

		public SimCharacter simCharacter
		{
			get
			{
				return this.parentNode as SimCharacter;
			}
		}

		public int resultCount
		{
			get
			{
				// Totals skip children that are not SimNodeItem nodes.
				int count = 0;
				for (int i = 0; i < this.childNodes.Count; ++i)
				{
					SimNodeItem simNode = this.childNodes[i] as SimNodeItem;
					if (simNode == null)
						continue;

					count += simNode.resultCount;
				}

				return count;
			}
		}

		public int initialCount
		{
			get
			{
				int result = 0;
				for (int i = 0; i < this.childNodes.Count; ++i)
				{
					SimNodeItem simNode = this.childNodes[i] as SimNodeItem;
					if (simNode == null)
						continue;

					result += simNode.initialCount;
				}

				return result;
			}
		}

		public int deltaCount
		{
			get
			{
				return resultCount - initialCount;
			}
		}

		protected override bool _Simulate(float time)
		{
			if (this.usableType == UsableItemType.HPPotion)
			{
				// A ratio above the threshold skips every stack. For example, a threshold of 0.3
				// with an HP ratio of 0.5 returns false at once.
				if (this.simCharacter.hpPotionRate < this.simCharacter.hpRate)
					return false;

				for (int i = 0; i < this.childNodes.Count; ++i)
				{
					// Later stacks run only when earlier ones used nothing, for example because
					// they are empty or still on cooldown.
					if (this.childNodes[i].Simulate(time))
						return true;
				}
			}
			else if (this.usableType == UsableItemType.MPPotion)
			{
				if (this.simCharacter.mpPotionRate < this.simCharacter.mpRate)
					return false;

				for (int i = 0; i < this.childNodes.Count; ++i)
				{
					if (this.childNodes[i].Simulate(time))
						return true;
				}
			}

			return false;
		}
	}
}
