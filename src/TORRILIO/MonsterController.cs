/*
 * Drives a monster character from spawn through combat targeting to death, loot and despawn. Awake
 * tags the actor as a monster, and Start idles it and refills its points. Aggro changes pick or
 * drop the chase target, and points refill once no aggro remains. When the status turns Dead, the
 * highest-aggro character gets the kill and experience, DropItems rolls loot through
 * SpawnDropItems, and ProcessDead removes the instance after disappearTime. SpawnDropItems reuses
 * member collections on each call, and the hunting stats that OnDropItem records for players feed
 * back into later drop-rate boosts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NorneFen;
using UnityEngine;

namespace TORRILIO
{
    public class MonsterController : CharController
    {
        /// <summary>
        /// A final drop rate at or above this value is logged as an error in SpawnDropItems but is
        /// still rolled and can still drop.
        /// </summary>
        public const float DROPRATE_THRESHOLD_SCALE = 20f;

        public ItemDrop                      dropItemSpawner;
        [EditorButton("TestDropItems", true)]
        public     bool                      testDropItems;

        /// <summary>
        /// Cleared together with isBoss in OnReturnToCache so a pooled instance does not carry the
        /// flag into its next use.
        /// </summary>
        [System.NonSerialized] public bool   isTimedMonster;
        [System.NonSerialized] public bool   isMimic;
        /// <summary>
        /// When both this and isMimic are set, the death log uses the boss key; cleared when the
        /// instance returns to the cache.
        /// </summary>
        [System.NonSerialized] public bool   isBoss;
        /// <summary>
        /// Seconds ProcessDead waits after death before removing the character instance.
        /// </summary>
        public                        float  disappearTime = 2;

        [SerializeField] public int _maxKillCount = 100;

        /// <summary>
        /// Any positive value overrides every monster's _maxKillCount through maxKillCount; zero or
        /// less leaves each monster's own value in force.
        /// </summary>
        public static int debugMaxKillCount = 0;

        /// <summary>
        /// Scratch list of entries whose roll succeeded in one SpawnDropItems call; cleared before
        /// the rolls and right after dropItemSpawner.SpawnItems consumes it.
        /// </summary>
        private List<ItemDropData> mItemDropDataList = new List<ItemDropData>();
        /// <summary>
        /// One Drop per item template for the current SpawnDropItems call, so repeated spawn
        /// entries for the same item share one Setup, and the second pass can find the Drop used
        /// for each spawned item.
        /// </summary>
        private Dictionary<Item, Drop> mDropDict = new Dictionary<Item, Drop>();

        public int maxKillCount { get { return debugMaxKillCount > 0 ? debugMaxKillCount : _maxKillCount; } }

        protected override void        Awake()
        {
            base.Awake();
            actor.actorType = ActorType.Monster;
        }

        protected override void Start()
        {
            base.Start();

            if (actor.actorRes && actor.actorRes.actorAnimator)
            {
                actor.actorRes.actorAnimator.OnIdle();
            }

            character.pointContainer.SetFull();
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();

            isTimedMonster = false;
            isBoss = false;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void        OnRemoveAggro(Character enemy)
        {
            base.OnRemoveAggro(enemy);

            // The target is cleared only while the monster is moving; during any other action the
            // enemy that lost aggro stays the target.
            if (targetActor == enemy.actor && actor.currentActionType == ActionType.Move)
            {
                targetActor = null;

                // Points refill only once no aggro remains at all, so a monster still fighting
                // someone else keeps its damage.
                if (!character.aggroList.hasAggro)
                {
                    character.pointContainer.SetFull();
                }
            }
        }

        protected override void        OnStopChase(CharacterActor target)
        {
            base.OnStopChase(target);

            // RemoveAggro's result gates the refill, so stopping a chase on a target with no aggro
            // entry leaves points unchanged.
            if (character.aggroList.RemoveAggro(target.character.instanceId))
            {
                if (!character.aggroList.hasAggro)
                {
                    character.pointContainer.SetFull();
                }
            }
        }

        /// <summary>
        /// The parameter shadows the controller's own character field; every use inside refers to
        /// the character whose status changed.
        /// </summary>
        protected override void        OnChangeStatus(Character character, CharacterStatus oldStatus)
        {
            base.OnChangeStatus(character, oldStatus);

            if (character.status == CharacterStatus.Dead)
            {
                // The killer is whoever holds the most aggro. When none is found, killer is null,
                // the credit block is skipped, and loot is still rolled with a null killer.
                Character killer = character.aggroList.GetMostAggroCharacter();
                if (killer)
                {
                    killer.killedMonsterCount++;
                    killer.AddKillCount(character);

                    if (killer.levelContainer)
                    {
                        // Example: KillerEXP 100 and an EXPBonus of 0.25 give 100 * 1.25 = 125
                        // experience.
                        killer.levelContainer.EXP += character.factorContainer.KillerEXP * (1 + killer.factorContainer.EXPBonus);
                    }

                    ConsoleManager.instance.AddMessage_KillMonster(killer, character);
                }

                if (D.selfCharacter && D.selfCharacter.useSystemLog)
                {
                    if (isBoss || isMimic)
                    {
                        D.selfCharacter.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, isBoss ? "Monster.Dead.Boss" : "Monster.Dead.Mimic")
                            .AddLogValues(killer, "Character.Killer")
                            .AddLogValues(character, "Character.Monster");
                    }
                }

                // Loot is rolled before the removal coroutine starts, while the actor still has
                // its scene, which SpawnDropItems uses as the default scene.
                DropItems(killer);

                StartCoroutine(ProcessDead());
            }
        }

        /// <summary>
        /// Waits disappearTime seconds, then hands the character to CharacterManager for removal;
        /// started from OnChangeStatus when the status becomes Dead.
        /// </summary>
        IEnumerator                    ProcessDead()
        {
            yield return UnityUtil.WaitForSeconds(disappearTime);

            CharacterManager.instance.RemoveInstance(character);
        }

        protected override void        OnChangeScene(NorneFen.GDK.ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
        {
            base.OnChangeScene(sceneObject, oldScene);
        }

        /// <summary>
        /// Retargets on counter-attack: takes the attacker when there is no target, and otherwise
        /// switches only when the attacker's aggro is strictly higher, so a tie keeps the current
        /// target.
        /// </summary>
        protected override void        OnCounterAttack(CharacterActor attacker)
        {
            if (targetActor == attacker)
            {
                return;
            }

            if (!targetActor)
            {
                targetActor = attacker;
                return;
            }

            float targetAggro = character.aggroList.GetAggroPoint(targetActor.character.instanceId);
            float attackerAggro = character.aggroList.GetAggroPoint(attacker.character.instanceId);

            if (attackerAggro > targetAggro)
            {
                if (AppManager.debugMode) LogMon.Log("MonsterController.CounterAttack() : Target Changed (" + targetActor.character.debugInfo + " ====> " + attacker.character.debugInfo + ")", this);

                targetActor = attacker;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        // Drop item
        ////////////////////////////////////////////////////////////////////////////////
        public  static EventDelegates3<MonsterController, Character, List<Item>> onDropItems = new EventDelegates3<MonsterController, Character, List<Item>>();

        /// <summary>
        /// Rolls loot in two passes. The first multiplies each spawn entry's rate by rateScale,
        /// adjusts it through the item's Drop, may boost it for the local player, and keeps entries
        /// whose random roll falls below the rate; dropItemSpawner then spawns them into
        /// mDropItems. The second pass recomputes each spawned item's count through the same Drop.
        /// The returned list is the reused mDropItems, so the next call replaces its contents.
        /// Without dropItemSpawner the cleared, empty list is returned.
        /// </summary>
        public override List<Item>     SpawnDropItems(Character killer, float rateScale, Scene scene = null)
        {
            Drop dropInfo = default(Drop);

            float rateScale2 = rateScale;
            mItemDropDataList.Clear();
            mDropItems.Clear();
            mDropDict.Clear();
            
            // Without a scene argument the actor's current scene template is used; if the actor
            // has no scene, scene stays null and is passed to Drop.Setup as is.
            if (!scene && character.actor.scene)
            {
                scene = character.actor.scene.template as Scene;
            }

            if (dropItemSpawner)
            {
                // 1차적으로 개별 아이템들의 Drop Rate를 구한 다음 최종 Drop Item을 결정
                for (int i = 0; i < dropItemSpawner.spawnDataCount; i++)
                {
                    // 몬스터에 등록된 Drop Item 정보를 얻음
                    ItemDropData itemDropData = dropItemSpawner.spawnDataList[i];
                    Item         itemTemplate = itemDropData.item as Item;

                    // Item 스판이 안되어있으면 패스
                    if (!itemTemplate)
                    {
                        continue;
                    }

                    // Drop Item 정보를 미리 정산
                    if (!mDropDict.TryGetValue(itemTemplate, out dropInfo))
                    {
                        dropInfo = new Drop();
                        dropInfo.Setup(itemTemplate, scene, character, killer);

                        mDropDict.Add(itemTemplate, dropInfo);
                    }

                    // Example: a spawnRate of 0.05 with rateScale 1 gives a base of 0.05 before
                    // the Drop adjusts it.
                    float baseDropRate  = itemDropData.spawnRate * rateScale2;
                    float totalDropRate = dropInfo.CalcDropRate(baseDropRate);

                    float dropRate = totalDropRate;
                    // A zero rate skips the entry before any random value is drawn for it.
                    if (dropRate == 0)
                    {
                        continue;
                    }

                    if (dropRate >= DROPRATE_THRESHOLD_SCALE)
                    {
                        LogMon.LogError("MonsterController.SpawnDropItems() error : invalid totalDropRate " 
                            + ", Item (" + itemTemplate.debugInfo + ")" 
                            + ", Killer(" + (killer ? killer.debugInfo : string.Empty) + ")"
                            + ", BaseDropRate(" + itemDropData.spawnRate + ")" 
                            + ", Drop("         + dropInfo                  + ")"
                            + ", TotalDropRate(" + dropRate + ")"
                            + " !!!", null);
                    }

                    // Random.Range with floats returns a value in [0, 1] inclusive, so a rate
                    // above 1 always passes the check below.
                    float randomDropValue = Random.Range(0f, 1f);

                    // Applies only for the local player and entries with a spawn rate of 0.001 or
                    // less. The expected drop count is killCount times the smaller of the final
                    // and base rates, and each drop the player is behind multiplies the rate by
                    // 10. Example: 4000 kills at 0.001 expect 4 drops; with 1 received, the rate
                    // is multiplied by 10 * 3 = 30.
                    if (killer && killer.isSelfPlayer && itemDropData.spawnRate <= 0.001f)
                    {
                        int killCount = Mathf.Max(0, killer.huntingStats.GetKillCount(character.templateId));
                        int drodCount = Mathf.Max(0, killer.huntingStats.GetItemCount(character.templateId, itemTemplate.templateId));
                        float spawnRate = Mathf.Min(dropRate, itemDropData.spawnRate);
                        // The cast truncates, so fewer kills than 1 / spawnRate give
                        // systemDropCount 0 and no boost.
                        int systemDropCount = (int)(killCount * spawnRate);

                        if (drodCount < systemDropCount)
                        {
                            dropRate *= 10 * (systemDropCount - drodCount);
                            if (randomDropValue < dropRate)
                            {
                                // Logged only when the boosted rate wins the roll; the drop itself
                                // is decided by the shared check below.
                                if (killer.useSystemLog)
                                {
                                    killer.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "DropItem.AdjustRate", string.Empty, new string[]
                                        {
                                            "SystemDropCount", systemDropCount.ToString(),
                                            "KillCount",       killCount.ToString(),
                                            "MyDropCount",     drodCount.ToString(),
                                            "BaseDropRate",    itemDropData.spawnRate.ToString(),
                                            "Drop",            rateScale.ToString(),
                                            "TotalDropRate",   dropRate.ToString(),
                                            "Random",          randomDropValue.ToString()
                                        })
                                        .AddLogValues(itemTemplate, "Item");
                                }
                            }
                        }
                    }

                    // Random Value가 득템확률보다 작다면
                    if (randomDropValue < dropRate)
                    {
                        // DropRate 결과값 위치.
                        itemDropData.resultDropRate  = dropRate;
                        itemDropData.randomDropValue = randomDropValue;

                        // Drop Item에 추가
                        mItemDropDataList.Add(itemDropData);
                    }
                }

                // DropItems
                dropItemSpawner.SpawnItems(mDropItems, mItemDropDataList);
                mItemDropDataList.Clear();

                // Listeners see the spawned items before the second pass below rewrites gold
                // counts and unknown flags.
                onDropItems.Invoke(this, killer, mDropItems);

                // 실제 Drop된 Item의 itemCount를 다시 계산
                for (int i = 0; i < mDropItems.Count; i++)
                {
                    Item dropItem = mDropItems[i];
                    Item itemTemplate = dropItem.template;

                    // A spawned item whose template was not rolled in the first pass is logged and
                    // gets a fresh Drop, so its count can still be computed.
                    if (!mDropDict.TryGetValue(itemTemplate, out dropInfo))
                    {
                        LogMon.LogError("MonsterController.SpawnDropItems() error : can't find drop Item ("+ dropItem.debugInfo + "), Monster (" + character.debugInfo + ") !!!", dropItem);

                        dropInfo = new Drop();
                        dropInfo.Setup(dropItem, scene, character, killer);
                    }

                    int dropCount = dropInfo.CalcDropCount(dropItem.itemCount);
                    bool isGold = dropItem.isGold;

                    // Only gold with a killer takes the recomputed count; other items keep their
                    // spawned count, and any difference is logged below.
                    if (killer && isGold)
                    {
                        dropItem.itemCount = dropCount;
                    }

                    dropItem.resultDropCount = dropCount;
                    if (dropItem.itemCount != dropCount)
                    {
                        LogMon.LogError("MonsterController.SpawnDropItems() error : DropCount is not same Old (" + dropItem.itemCount + "), New (" + dropCount + ") !!!\n" + dropInfo, dropItem);
                    }

                    if (dropItem.dropAsUnknown)
                    {
                        dropItem.isUnknown = true;
                    }
                }
            }

            // Cleared so the Drop objects are not held by this controller after the call.
            mDropDict.Clear();

            return mDropItems;
        }

        /// <summary>
        /// Returns the scene manager's drop-rate scale for the killer, or 1 with no killer. A scale
        /// of 0 returns 0 for every item, and gold returns 1 for any non-zero scale. Example: a
        /// scale of 2.5 gives 2.5 for other items and 1 for gold.
        /// </summary>
        float AdjustDropRate(Item item, Character killer)
        {
            ItemCurrency itemCurrency = item as ItemCurrency;
            bool isGold = itemCurrency && itemCurrency.currencyType == CurrencyType.Gold;

            float rate = 1;
            if (killer)
            {
                rate = SceneManager.instance.GetDropRateScale(killer, item);
            }

            if(rate == 0)
            {
                return 0;
            }

            return isGold == true ? 1 : rate;
        }

        /// <summary>
        /// Editor hook for the TestDropItems button; rolls loot with D.selfCharacter as killer and
        /// a rateScale of 0.
        /// </summary>
        public       void              TestDropItems()
        {
            DropItems(D.selfCharacter, 0f);
        }

        protected override void        OnDropItem(Item item, Character killer, bool isSimulation)
        {
            base.OnDropItem(item, killer, isSimulation);

            // Only real drops by player killers are counted. This is the count SpawnDropItems
            // reads through GetItemCount with the same monster and item template ids.
            if (killer && killer.isPlayer && !isSimulation)
            {
                killer.huntingStats.AddItemCount(character.templateId, item.templateId);
            }
        }

        /// <summary>
        /// SpawnDropItems runs first, so mDropItems holds this kill's items when the debug log
        /// lists them and when base.DropItems runs with the same killer and rateScale.
        /// </summary>
        public override void           DropItems(Character killer, float rateScale = 1.0f, bool updateCombatHistory = true)
        {
            SpawnDropItems(killer, rateScale);

            if (AppManager.debugMode)
            {
                StringBuilder sb = ObjectPoolManager.New<StringBuilder>();

                sb.Length = 0;
                sb.Append("MonsterController.DropItems() : ");
                foreach (Item item in mDropItems)
                {
                    sb.Append("\n").Append(item.debugInfo);
                }

                ObjectPoolManager.Return(sb);

                LogMon.Log(sb.ToString(), null);
            }

            base.DropItems(killer, rateScale, updateCombatHistory);
        }

        /// <summary>
        /// Resets D.selfCharacter's rewarded state for this monster's template; does nothing when
        /// there is no self character.
        /// </summary>
        public       void              MakeRewardable()
        {
            if (!D.selfCharacter)
            {
                return;
            }

            D.selfCharacter.huntingStats.ResetRewarded(character.templateId);
        }
    }
}
