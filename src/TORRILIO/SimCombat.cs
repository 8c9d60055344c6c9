/*
 * Simulates a fight between two SimCharacter nodes, which it owns as its children. Setup binds
 * each side to a live character and its opponent and clears the shared logs. Each step, both sides
 * compute damage against each other at the same time, which is then zeroed or scaled as needed.
 * After that, each side runs its own step, where potions are used and stop conditions are checked.
 * A side whose HP has reached zero then rewards its opponent. The step reports false as soon as
 * either side asks to stop.
 */
using UnityEngine;

namespace TORRILIO
{
	public class SimCombat : SimNode
	{
		public SimCharacter character1;
		public SimCharacter character2;

		public SimCombat(SimNode parentNode) : base(parentNode)
		{
			this.character1 = new SimCharacter(this);
			this.character2 = new SimCharacter(this);
		}

		public void Setup(Character character1, Character character2)
		{
			// Reattaches both nodes here, since a Clear on this node drops them from its child
			// list without resetting their parent.
			this.character1.parentNode = this;
			this.character2.parentNode = this;

			this.character1.Setup(character1, character2);
			this.character2.Setup(character2, character1);

			this.ClearLogs();
		}

		protected override bool _Simulate(float time)
		{
			if (this.character1.character && this.character2.character)
			{
				float damage1 = 0.0f;
				float damage2 = 0.0f;

				// Both damages come from the state before any HP changes this step, so neither
				// side gets to strike first.
				damage1 = CombatHelper.CalcResultDamage(this.character1.factorContainer, this.character2.factorContainer, this.character1.character.isPlayer, this.character2.character.isPlayer, time, false, false);
				damage2 = CombatHelper.CalcResultDamage(this.character2.factorContainer, this.character1.factorContainer, this.character2.character.isPlayer, this.character1.character.isPlayer, time, false, false);

				// Damage dealt to an unbeatable character is zeroed.
				if (this.character2.character.unbeatable)
				{
					damage1 = 0.0f;
				}
				if (this.character1.character.unbeatable)
				{
					damage2 = 0.0f;
				}

				damage1 *= this.character1.damageScale;
				damage2 *= this.character2.damageScale;

				// A character casting a portal deals no damage but still takes it: character1 is
				// hit only when character2 is not casting, and the other way round.
				if (!this.character2.castingPortal)
				{
					this.character1.pointContainer.HP -= damage2;
				}
				if (!this.character1.castingPortal)
				{
					this.character2.pointContainer.HP -= damage1;
				}

				if (debug)
				{
					if (!this.character1.castingPortal)
					{
						AddLog("Combat (Damage) : " + character1.characterName + " --" + damage1 + "(" + character1.damageScale + ") -> " + character2.characterName);
					}
					if (!this.character2.castingPortal)
					{
						AddLog("Combat (Damage) : " + character1.characterName + " <-" + damage2 + "(" + character2.damageScale + ") -- " + character2.characterName);
					}
				}
			}

			// Both sides are always simulated, even if the first one reports a stop.
			bool result1 = this.character1.Simulate(time);
			bool result2 = this.character2.Simulate(time);

			if (this.character1.character && this.character2.character)
			{
				// Rewards are checked after each side's step, so a potion that raises HP above
				// zero prevents the drop.
				if (this.character2.pointContainer.HP <= 0.0f)
				{
					character1.RewardItem(this.character2.character);
				}

				if (this.character1.pointContainer.HP <= 0.0f)
				{
					this.character2.RewardItem(this.character1.character);
				}
			}

			if (!result1 || !result2)
				return false;

			return true;
		}
	}
}
