/*
 * Runs one fighter's side of an offline combat simulation. Setup copies the character's factors
 * and points into local containers, so the simulation never touches live stats until commit. It
 * also builds child nodes for HP and MP potion groups and the hunting bag. Each step ticks
 * cooldowns, lets the child nodes use potions, and then decides whether the fight goes on: it
 * stops on death, a full hunting bag, or a finished portal cast. Commit writes HP, MP and earned
 * EXP back to player characters only, and Clear returns pooled cool timers and detaches all
 * children.
 */
using UnityEngine;
using System.Collections.Generic;

using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;

namespace TORRILIO
{
	public class SimCharacter : SimNode
	{
		/// <summary>
		/// Pooled countdown that is keyed by a cooldown group name and is shared by every item in
		/// that group.
		/// </summary>
		public class CoolTimer
		{
			public string timerName = string.Empty;

			private double mRemainTime = 0.0;
			public double remainTime
			{
				get
				{
					return mRemainTime;
				}
				// Once time is left, the countdown can only shrink. For example, at 2 left,
				// setting 7 logs a warning and keeps 2; from 0, setting 5 stores 5; from 0.3,
				// subtracting 0.5 gives -0.2, which clamps to 0.
				set
				{
					if (mRemainTime > 0.0 && value > mRemainTime)
					{
						LogMon.LogWarning("SimCharacter.CoolTimer.set_remainTime warning : can't add remainTime (" + mRemainTime + " -> " + value + " !!!");
					}
					else if (value < 0.0)
					{
						mRemainTime = 0.0;
					}
					else
					{
						mRemainTime = value;
					}
				}
			}

			public void Clear()
			{
				timerName = string.Empty;
				mRemainTime = 0.0;
			}
		}

		public Character character;
		public Character vsCharacter;
		/// <summary>
		/// Dictionary and list hold the same CoolTimer objects: the dictionary for lookup by name,
		/// the list for ticking and returning them to the pool.
		/// </summary>
		public Dictionary<string, CoolTimer> coolTimerDict = new Dictionary<string, CoolTimer>();
		public List<CoolTimer> coolTimerList = new List<CoolTimer>();
		public FactorContainer2 factorContainer = new FactorContainer2();
		public PointContainer2 pointContainer = new PointContainer2();
		public float bonusExp = 0.0f;
		/// <summary>
		/// Multiplier that SimCombat applies to the damage this character deals.
		/// </summary>
		public float damageScale = 1.0f;
		/// <summary>
		/// Thresholds copied from the auto item slots. A potion is used when the HP or MP ratio
		/// drops to its rate or below, and a portal is cast when the HP ratio falls below
		/// portalRate.
		/// </summary>
		public float hpPotionRate = 0.0f;
		public float mpPotionRate = 0.0f;
		public float portalRate = 0.0f;
		public float portalCastingTime = 0.0f;
		/// <summary>
		/// Elapsed time at which the portal cast finishes; 0 means no cast has started. It is reset
		/// only by Clear.
		/// </summary>
		public float portalTime = 0.0f;
		public bool isPKing = false;
		public float maxHp = 0.0f;
		public float maxMp = 0.0f;
		public SimNodeItemGroup hpItemGroup;
		public SimNodeItemGroup mpItemGroup;
		public ItemRefererList rewardedItems = new ItemRefererList();

		public SimCharacter(SimNode parentNode) : base(parentNode)
		{

		}

		public string characterName
		{
			get
			{
				return this.character ? this.character.displayName : string.Empty;
			}
		}

		public bool castingPortal
		{
			get
			{
				// For example, with casting started at elapsed 10 and a 3-second cast, portalTime
				// is 13, so this is true from 10 until just before 13.
				return this.portalTime > 0.0f && this.portalTime > this.elapsedTime;
			}
		}

		public bool isMonster
		{
			get
			{
				return this.character ? this.character.isMonster : false;
			}
		}

		public float hpRate
		{
			get
			{
				// Ratio from the simulated points, not the live character; it is 0 when no
				// character is set.
				return (this.character ? this.pointContainer.HP / this.pointContainer.MaxHP : 0.0f);
			}
		}

		public float mpRate
		{
			get
			{
				return (this.character ? this.pointContainer.MP / this.pointContainer.MaxMP : 0.0f);
			}
		}

		public void Setup(Character character, Character vsCharacter)
		{
			this.vsCharacter = vsCharacter;

			// Re-setup with the same character keeps the simulated state and child nodes. Only a
			// monster gets its base stats reloaded and its HP/MP refilled, so each new fight
			// against it starts fresh.
			if (this.character == character)
			{
				if (isMonster)
				{
					this.factorContainer.ApplyValues(character.baseFactorContainer);
					this.pointContainer.ApplyValues(character.basePointContainer);
					this.pointContainer.SetFull();
				}
				return;
			}

			// Clear also nulls vsCharacter and detaches every child node, which is why vsCharacter
			// is assigned again right after.
			Clear();

			this.vsCharacter = vsCharacter;
			this.character = character;

			if (!character)
				return;

			// Monsters start from base values at full points; players start from their current
			// live factors and points, with HP and MP as they are.
			if (isMonster)
			{
				this.factorContainer.ApplyValues(character.baseFactorContainer);
				this.pointContainer.ApplyValues(character.basePointContainer);
				this.pointContainer.SetFull();
            }
			else
			{
				this.factorContainer.ApplyValues(character.factorContainer);
				this.pointContainer.ApplyValues(character.pointContainer);

				if (character.playerController)
				{
					this.portalCastingTime = character.playerController.portalCastingTime;
				}
			}

			if (character.autoItemSlots)
			{
				hpPotionRate = character.autoItemSlot1.rateToCheck;
				mpPotionRate = character.autoItemSlot2.rateToCheck;
				portalRate = character.autoItemSlot3.rateToCheck;
			}
			if (character.itemInventory)
			{
				// Item groups are added as children before the hunting bag node, so potions are
				// simulated first within each step.
				SetupItems(character.itemInventory);
			}
			if (character.huntingBag)
			{
				new SimNodeHuntingBag(this, character.huntingBag);
			}

			this.bonusExp = 0.0f;
        }

		protected override void _AddTime(float time)
		{
			if (!character)
				return;

			if (character.playerController && character.playerController.isSimulating)
			{
				// Advances the player controller's simulated clock without running combat or
				// potions.
				character.playerController.simulatingTime = character.playerController.simulatingTime.AddSeconds(time);
			}
		}

		protected override bool _Simulate(float time)
		{
			if (!character)
				return true;

			if (character.playerController && character.playerController.isSimulating)
			{
				character.playerController.simulatingTime = character.playerController.simulatingTime.AddSeconds(time);
			}

			// Cooldowns tick before children run, so a potion whose timer reaches zero this step
			// can be used in the same step.
			for (int i = 0; i < this.coolTimerList.Count; ++i)
			{
				this.coolTimerList[i].remainTime -= time;
			}

			for (int i = 0; i < this.childNodes.Count; ++i)
			{
				this.childNodes[i].Simulate(time);
			}

			if (debug)
			{
				AddLog("Character (" + characterName + ") : HP (" + pointContainer.HP + ") / MP (" + pointContainer.MP + ")");
			}

			// Death is checked after potions, so a potion used this step can keep the character
			// alive.
			if (pointContainer.HP <= 0.0f)
			{
				if (character.useSystemLog && !simulateTimeOnly)
				{
					character.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.Dead").AddLogValues(vsCharacter, "VsCharacter").AddLogValues(scene, "Scene");
				}

				if (debug)
				{
					AddLog("Character (" + characterName + ") : <b>DEAD</b>");
				}

				return false;
			}

			// A full hunting bag ends the simulation; unlike the death log, this log is written
			// even when simulateTimeOnly is set.
			if (character.huntingBag && character.huntingBag.emptySlots <= 0)
			{
				if (character.useSystemLog)
				{
					character.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.HuntingBagFull").AddLogValues(vsCharacter, "VsCharacter").AddLogValues(scene, "Scene");
				}

				if (debug)
				{
					AddLog("Character (" + characterName + ") : <b>FULL HUNTINGBAG</b>");
				}

				return false;
			}

			// Casting starts the first time HP falls under portalRate and is not cancelled if HP
			// later rises. The simulation ends once elapsed time reaches portalTime.
			if (portalRate > hpRate)
			{
				if (portalTime == 0.0f)
				{
					portalTime = elapsedTime + portalCastingTime;

					if (debug)
					{
						AddLog("Character (" + characterName + ") : PortalTime (" + portalTime + ")");
					}
				}

				if (portalTime <= elapsedTime)
				{
					if (character.useSystemLog)
					{
						character.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.Portal").AddLogValues(vsCharacter, "VsCharacter").AddLogValues(scene, "Scene");
					}

					if (debug)
					{
						AddLog("Character (" + characterName + ") : <b>PORTAL</b>");
					}

					return false;
				}
			}

			return true;
		}

		protected override void _Clear()
		{
			this.vsCharacter = null;
			this.character = null;
			this.factorContainer.Reset();
			this.pointContainer.Reset();
			this.bonusExp = 0.0f;
			this.portalCastingTime = 0.0f;
			this.portalTime = 0.0f;
			this.damageScale = 1.0f;
			this.hpPotionRate = 0.0f;
			this.mpPotionRate = 0.0f;
			this.portalRate = 0.0f;
			this.hpItemGroup = null;
			this.mpItemGroup = null;

			// Timers are cleared before they go back to the pool, so a reused timer starts empty.
			for (int i = 0; i < this.coolTimerList.Count; ++i)
			{
				this.coolTimerList[i].Clear();
				ObjectPoolManager.Return(this.coolTimerList[i]);
			}

			this.coolTimerList.Clear();
			this.coolTimerDict.Clear();

			// Children were already cleared recursively by SimNode.Clear before this hook ran;
			// this only drops them from the list.
			this.childNodes.Clear();
		}

		protected override void _Commit()
		{
			if (!this.character)
				return;

			// Monsters and time-only runs keep their live stats; only player HP, MP and
			// accumulated EXP are written back.
			if (this.character.isPlayer && !simulateTimeOnly)
			{
				if (debug)
				{
					AddLog("Character.Commit : " + characterName + " HP (" + character.pointContainer.HP + " -> " + pointContainer.HP + ")" + " MP (" + character.pointContainer.MP + " -> " + pointContainer.MP + ")" + " bonusExp (" + (bonusExp) + ")");
				}

				this.character.pointContainer.HP = this.pointContainer.HP;
				this.character.pointContainer.MP = this.pointContainer.MP;
				this.character.levelContainer.EXP += this.bonusExp;
			}
		}

		protected override void _Rollback()
		{

		}

		public bool PassedCoolTime(string timerName)
		{
			CoolTimer timer;
			// A group that has never been used has no timer, so its cooldown counts as passed.
			if (!this.coolTimerDict.TryGetValue(timerName, out timer))
				return true;

			return (timer.remainTime <= 0.0f);
		}

		public void AddCoolTime(string timerName, double time)
		{
			CoolTimer timer;
			// The first use of a group takes a timer from the pool and registers it in both the
			// dictionary and the list.
			if (!this.coolTimerDict.TryGetValue(timerName, out timer))
			{
				timer = ObjectPoolManager.New<CoolTimer>();
				timer.Clear();
				timer.timerName = timerName;

				this.coolTimerDict.Add(timer.timerName, timer);
				this.coolTimerList.Add(timer);
			}

			// Goes through the remainTime setter, so adding to a timer that still has time left is
			// refused with a warning.
			timer.remainTime += time;
		}

		private void SetupItems(ItemBag itemBag)
		{
			// Each HPPotion or MPPotion in the bag gets its own SimNodeItem. It sits under a
			// single group node per type, and that group is created on first need.
			List<NorneFen.GDK.Item> itemList = itemBag.slots;
			for (int i = 0; i < itemList.Count; ++i)
			{
				ItemUsable usableItem = itemList[i] as ItemUsable;
				if (!usableItem)
					continue;

				if (usableItem.usableType == UsableItemType.HPPotion)
				{
					if (hpItemGroup == null)
					{
						hpItemGroup = new SimNodeItemGroup(this, UsableItemType.HPPotion);
                    }

					SimNodeItem simNode = new SimNodeItem(hpItemGroup, usableItem);
				}
				if (usableItem.usableType == UsableItemType.MPPotion)
				{
					if (mpItemGroup == null)
					{
						mpItemGroup = new SimNodeItemGroup(this, UsableItemType.MPPotion);
                    }

					SimNodeItem simNode = new SimNodeItem(mpItemGroup, usableItem);
				}
            }
		}

		/// <summary>
		/// Called by SimCombat when the opponent's simulated HP reaches zero; the killed
		/// character's controller drops items for this character.
		/// </summary>
		public void RewardItem(Character killed)
		{
			if (!killed.controller)
				return;

			killed.controller.DropItems(character, 1.0f, !this.simulateTimeOnly);

			if (killed.isMonster)
			{
				// EXP from monster kills builds up here and is added to the live character only in
				// _Commit.
				this.bonusExp += killed.factorContainer.KillerEXP;
			}
		}
	}
}
