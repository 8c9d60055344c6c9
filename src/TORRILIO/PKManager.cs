/*
 * Decides whether one player may attack another by computing a PK rate and comparing it with a
 * threshold. The rate is the attacker's base rate plus the target's exposure from CalcPkTargetRate
 * (monsters and bosses targeting it, its own PK count, gold and item slots in its hunting bag),
 * scaled by an HP-potion table built in OnPostAwake and by the target's potion scale.
 * Attacker–target pairs in the ignore list are refused until Update expires them, and a player's
 * name colour fades with remaining PK time. OnDrawAdmin shows the same breakdowns for the local
 * player.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class PKManager : ManagerBase<PKManager>
	{
		#region Internal Classes

		[Serializable]
		public class PotionCount
		{
			#region Variables

			[Localization]
			public string displayString;
			public PotionRate potionRateType;
			public Vector2 potionRate;

			#endregion
		}

		/// <summary>
		/// One inspector row of the attacker/target potion multiplier table.
		/// </summary>
		[Serializable]
		public class HpPotionRates
		{
			#region Variables

			public PotionRate attackerRate;
			public PotionRate targetRate;
			public float pkRate;

			#endregion
		}

		/// <summary>
		/// A band of bag item counts and the rate each item within it adds.
		/// </summary>
		[Serializable]
		public class ItemCount
		{
			#region Valriables

			public Vector2 itemCount;
			public float pkRate;

			#endregion
		}

		public class IgnoreTarget
		{
			#region Variables

			public Guid attackerId;
			public Guid targetId;
			public float checkedTime;

			#endregion

			#region Constructor

			/// <summary>
			/// Stores instance ids rather than controllers, stamped with the current time.
			/// </summary>
			public IgnoreTarget(PlayerController attacker, PlayerController target)
			{
				attackerId = attacker.character.instanceId;
				targetId = target.character.instanceId;
				checkedTime = Time.time;
			}

			#endregion
		}

		#endregion

		#region Variables

		public Sprite pkSignalSprite;
		public Sprite oracleEyeSprite;

		public Vector2 initialPkRate = new Vector2(0.2f, 0.8f);

		public float pkRatePerPVE = 0.03f;
		public float pkRatePerPVB = 0.25f;
		public float pkRatePerPk = 0.25f;
		public float pkTimeOnDead = 14400;
		public float maxPKDropItemScale = 0.5f;
		public float ignoreTargetTime = 60f; // 무시하는 타겟의 유지 시간
		public float maxHpPotionRateOnPK = 0.2f;
		public float maxPKTime = 2 * 3600;

		public Color normalIdColor = Color.blue;
		public Color minPKIdColor = Color.grey;
		public Color maxPKIdColor = Color.red;
		public AnimationCurve colorChangeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		public List<PotionCount> potionCounts = new List<PotionCount>();
		public List<HpPotionRates> hpPotionRates = new List<HpPotionRates>();
		public List<ItemCount> itemCounts = new List<ItemCount>();
		public List<IgnoreTarget> ignoreTargets = new List<IgnoreTarget>();

		public List<ItemReferer> testKillItems = new List<ItemReferer>();

		List<Item> mTestCombatItems = new List<Item>();

		Dictionary<PotionRate, Dictionary<PotionRate, float /* Rate */>> mHpPotionPkRateDict = new Dictionary<PotionRate, Dictionary<PotionRate, float>>();

		CombatEvent mTestCombatEvent;

		#endregion

		#region Properties

		public override bool hasAdminContent
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region MonoBehaviour Functions

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			// Folds the rows into attacker category, then target category; a repeated pair makes
			// Dictionary.Add throw.
			for (int i = 0; i < hpPotionRates.Count; i++)
			{
				Dictionary<PotionRate, float> dict;
				if (!mHpPotionPkRateDict.TryGetValue(hpPotionRates[i].attackerRate, out dict))
				{
					dict = new Dictionary<PotionRate, float>();
					mHpPotionPkRateDict.Add(hpPotionRates[i].attackerRate, dict);
				}

				dict.Add(hpPotionRates[i].targetRate, hpPotionRates[i].pkRate);
			}
		}

		protected virtual void Update()
		{
			for (int i = 0; i < ignoreTargets.Count; i++)
			{
				if (ignoreTargets[i].checkedTime + ignoreTargetTime <= Time.time)
				{
					// Post-decrement keeps i on the element shifted into the removed slot; with
					// ignoreTargetTime 60 an entry checked at 10 s goes at 70 s.
					ignoreTargets.RemoveAt(i--);
				}
			}
		}

		#endregion

		#region Functions

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			UnityGUI.Label("Self Player (Target) PK Rate");

			UnityGUI.Label("-------------------");

			if (!!D.selfController)
			{
				CalcPkTargetRate(D.selfController, true);
			}

			UnityGUI.Label(string.Empty);

			List<ITemplateInstanceBase> characters = CharacterManager.instance.allInstances;
			for (int i = 0; i < characters.Count; i++)
			{
				Character character = characters[i] as Character;
				if (!character || !character.isPlayer)
				{
					continue;
				}

				if (character == D.selfCharacter)
				{
					continue;
				}

				UnityGUI.BeginHorizontal();
				{
					UnityGUI.Label(character.characterName + " : " + character.hpPotionRateValue);

					if (!!D.selfCharacter && D.selfCharacter.adminLevel > 0 && UnityGUI.Button("Make PK"))
					{
						// A base rate of 2 alone is above the default threshold of 1 checked in
						// IsAttackable, before potion scaling.
						character.playerController.basePkRate = 2f;
					}
				}
				UnityGUI.EndHorizontal();

				UnityGUI.Label("-------------------");

				// Shows this player as attacker against the local player, without refreshing base
				// rates.
				CalcPkRate(character.playerController, D.selfController, true);
			}
		}

		public Color GetIdColor(Character character)
		{
			if (!character || !character.isPlayer || character.pkTimer == null)
			{
				return Color.white;
			}

			// Remaining PK seconds over maxPKTime, shaped by the curve: with the defaults, 3600 s
			// left gives 0.5 and a colour halfway from grey to red.
			float rate = colorChangeCurve.Evaluate((float)character.pkTimer.remainTime.TotalSeconds / maxPKTime);
			// With the default curve this means no PK time remains, so the plain colour is used.
			if (rate == 0)
			{
				return normalIdColor;
			}

			return Color.Lerp(minPKIdColor, maxPKIdColor, rate);
		}

		public string GetPotionCount(float rate)
		{
			// The first band containing the rate wins, so a value on a shared boundary goes to the
			// earlier entry; no match gives an empty string.
			for (int i = 0; i < potionCounts.Count; i++)
			{
				PotionCount item = potionCounts[i];
				if (item.potionRate.x <= rate && rate <= item.potionRate.y)
				{
					return LocalizationManager.instance.Get(item.displayString);
				}
			}

			return string.Empty;
		}

		public PotionRate GetPotionRate(float rate)
		{
			for (int i = 0; i < potionCounts.Count; i++)
			{
				PotionCount item = potionCounts[i];
				if (item.potionRate.x <= rate && rate <= item.potionRate.y)
				{
					return item.potionRateType;
				}
			}

			return PotionRate.Low;
		}

		public float GetPkHpPotionRate(PotionRate attackerRate, PotionRate targetRate)
		{
			Dictionary<PotionRate, float> dict;
			if (!mHpPotionPkRateDict.TryGetValue(attackerRate, out dict))
			{
				// 1 leaves the PK rate unchanged for pairs missing from the table.
				return 1;
			}

			float hpPotionRate;
			if (!dict.TryGetValue(targetRate, out hpPotionRate))
			{
				return 1;
			}

			return hpPotionRate;
		}

		public float GetItemCountRate(int itemCount)
		{
			float rate = 0.0f;
			// Each band the count reaches adds (min(count, y) - x) * pkRate, with bounds truncated
			// to int; with bands 0–10 at 0.01 and 10–20 at 0.02, 15 items give 10*0.01 + 5*0.02 =
			// 0.2.
			for (int i = 0; i < itemCounts.Count; i++)
			{
				if (itemCount >= itemCounts[i].itemCount.x)
				{
					int count;
					if (itemCount <= itemCounts[i].itemCount.y)
					{
						count = itemCount - (int)itemCounts[i].itemCount.x;
					}
					else
					{
						count = (int)itemCounts[i].itemCount.y - (int)itemCounts[i].itemCount.x;
					}

					rate += (count * itemCounts[i].pkRate);
				}
			}

			return rate;
		}

		public float GetInitPkRate(Scene scene)
		{
			if (!!scene && scene.sceneOptions.fullAgro)
			{
				return 1;
			}

			// Random.Range with floats can return either bound, so the defaults give 0.2 to 0.8;
			// full-aggro scenes always return 1.
			return UnityEngine.Random.Range(initialPkRate.x, initialPkRate.y);
		}

		public float CalcPkTargetRate(PlayerController playerController, bool drawAdmin = false)
		{
			float rate = 0;

			List<CharController> targeters = playerController.actor.targeters;
			// Only monster targeters count; with the defaults, two monsters and a boss add 0.03 +
			// 0.03 + 0.25 = 0.31.
			for (int i = 0; i < targeters.Count; i++)
			{
				MonsterController monsterController = targeters[i] as MonsterController;
				if (!monsterController)
				{
					continue;
				}

				if (monsterController.isBoss)
				{
					if (drawAdmin)
					{
						UnityGUI.Label("Boss (" + monsterController.name+ ") : " + pkRatePerPVB);
					}
					rate += pkRatePerPVB;
				}
				else
				{
					if (drawAdmin)
					{
						UnityGUI.Label("Monster (" + monsterController.name + ") : " + pkRatePerPVE);
					}
					rate += pkRatePerPVE;
				}
			}

			float pkingRate = playerController.pkingCount * pkRatePerPk;
			if (drawAdmin)
			{
				UnityGUI.Label("PKing (" + playerController.pkingCount + ") : " + pkingRate);
			}
			rate += pkingRate;

			int goldCount = 0;
			List<NorneFen.GDK.Item> items = playerController.character.huntingBag.slots;
			int itemCount = 0;
			// Gold stacks add their item count; every other filled slot, other currencies
			// included, counts as one item whatever its stack size.
			for (int i = 0; i < items.Count; i++)
			{
				if (!items[i])
				{
					continue;
				}

				ItemCurrency itemCurrency = items[i] as ItemCurrency;
				if (!!itemCurrency && itemCurrency.currencyType == CurrencyType.Gold)
				{
					goldCount += itemCurrency.itemCount;
				}
				else
				{
					itemCount++;
				}
			}

			Scene scene = playerController.actor.scene;
			// Gold adds only where the scene defines a positive unit, which also keeps the
			// division from being by zero.
			if (!!scene && scene.pkRateGoldUnit > 0)
			{
				float goldRate = (goldCount / scene.pkRateGoldUnit) * scene.pkRatePerGoldUnit;
				if (drawAdmin)
				{
					UnityGUI.Label("Gold (" + goldCount + ") : " + goldRate);
				}
				rate += goldRate;
			}

			float itemCountRate = GetItemCountRate(itemCount);
			if (drawAdmin)
			{
				UnityGUI.Label("Item (" + itemCount + ") : " + itemCountRate);
			}
			rate += itemCountRate;

			if (drawAdmin)
			{
				UnityGUI.Label("Total : " + rate);
			}

			return rate;
		}

		public float CalcPkRate(PlayerController attacker, PlayerController target, bool drawAdmin = false)
		{
			// Full-aggro scenes return 1 before any refresh or admin output.
			if (!!attacker.actor.scene && attacker.actor.scene.sceneOptions.fullAgro)
			{
				return 1;
			}

			// The admin view reads the stored rates without refreshing them.
			if (!drawAdmin)
			{
				target.RefreshBasePkRate(false);
				attacker.RefreshBasePkRate(false);
			}

			// E.g. base 0.5 and target exposure 0.4 give 0.9; a table value of 1 and a target
			// scale of 1.2 make 1.08.
			float targetPkRate = attacker.basePkRate + target.pkTargetRate;

			float hpPotionScaleRate = target.hpPotionRateScale;
			float pkHpPotionScale = GetPkHpPotionRate(attacker.hpPotionRate, target.hpPotionRate);
			float pkRate = targetPkRate * pkHpPotionScale;
			pkRate = pkRate * hpPotionScaleRate;

			if (drawAdmin)
			{
				UnityGUI.Label("(Base : " + attacker.basePkRate + " + " + target.pkTargetRate + ") * " + hpPotionScaleRate + " * " + pkHpPotionScale + " = " + pkRate);
			}

			return pkRate;
		}

		public bool IsAttackable(PlayerController attacker, PlayerController target)
		{
			// An attacker whose potion value is below maxHpPotionRateOnPK can never attack.
			if (attacker.character.hpPotionRateValue < maxHpPotionRateOnPK)
			{
				return false;
			}

			if (CheckIgnoreTarget(attacker, target))
			{
				return false;
			}

			float rate = CalcPkRate(attacker, target);

			// The threshold is 1 raised by the local character's MaxPKRate factor, not the
			// attacker's: 1.08 passes with factor 0 but fails against 1.1.
			float targetRate = 1f;

			if (!!D.selfCharacter)
			{
				targetRate += D.selfCharacter.factorContainer.MaxPKRate;
			}

			if (rate < targetRate)
			{
				return false;
			}

			return true;
		}

		private bool CheckIgnoreTarget(PlayerController attacker, PlayerController target)
		{
			IgnoreTarget instance = null;
			for (int i = 0; i < ignoreTargets.Count; i++)
			{
				IgnoreTarget other = ignoreTargets[i];
				// Direction matters: an entry for A attacking B does not block B attacking A.
				if (other.attackerId == attacker.character.instanceId && other.targetId ==
					target.character.instanceId)
				{
					instance = other;
					break;
				}
			}

			if (instance == null)
			{
				return false;
			}

			return true;
		}

		private void SetIgnoreTarget(PlayerController attacker, PlayerController target)
		{
			// Duplicates are not checked; each entry expires on its own timer in Update.
			ignoreTargets.Add(new IgnoreTarget(attacker, target));
		}

		public PKDifficulty GetPKDifficulty(Character target)
		{
			if (!D.selfCharacter)
			{
				return PKDifficulty.Normal;
			}

			return PKDifficulty.Normal;
		}

		public int GetPKGrade(Character character)
		{
			return 0;
		}

		#endregion
	}
}
