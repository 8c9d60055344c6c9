/*
 * Drives a monster encyclopedia dialog: the player picks a scene group and floor, browses the
 * monsters that drop items there, sees a 3D model, the drop list and kill and drop statistics, and
 * can claim a drop reward. Awake builds the scene-group dropdown and a list of groups with the
 * same indices. Each change of group or floor runs RefreshSceneList, then RefreshMonsterList, then
 * RefreshMonster and RefreshItemList, always in that order. Observable properties and fields
 * publish values to UI bindings through CheckUpdateData and UpdateData. mStarted holds back list
 * rebuilding until Start, so calls made from Awake fill only the internal collections.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
    public class UIDlgMonsterInfo : DlgCommon
    {
        [NorneFen.TemplateAttribute(typeof(Scene))]
        public Scene defaultScene;
        public Dropdown sceneSelector;
        public Dropdown floorSelector;
        public UITemplateList uiMonsterList;
        public Transform itemListParent;
        public string uiItemType;
        public UI3DRenderer ui3DRenderer;
        public Transform monsterParent;
        /// <summary>
        /// Inspector button that calls MakeRewardable on the selected monster's controller.
        /// </summary>
        [NorneFen.EditorButton("MakeRewardable")] public bool makeRewardable;
        [AdvancedList]
        public List<UI3DRenderer.ReplaceShader> replaceShaderList = new List<UI3DRenderer.ReplaceShader>();

        public SceneGroup sceneGroup
        {
            get { return mSceneGroup; }
            // When CheckUpdateData reports a change, the dropdown moves to the matching index in
            // mSceneGroupList. A group that is not listed gives IndexOf = -1.
            set
            {
                if (this.CheckUpdateData(null, ref mSceneGroup, value) && sceneSelector)
                {
                    sceneSelector.value = mSceneGroupList.IndexOf(value);
                }
            }
        }

        [DataObservable]
        public int floorNumber
        {
            get { return mFloorNumber; }
            set
            {
                // The dropdown index is used directly as the floor number, so index 0, "All
                // floors", means floor 0.
                if (this.CheckUpdateData("floorNumber", ref mFloorNumber, value) && floorSelector)
                {
                    floorSelector.value = value;
                }
            }
        }

        public Scene scene
        {
            // Used to open the dialog on a given scene. Scenes whose group is not in the dropdown
            // are ignored. mSetScene stops Start from replacing this choice with the player's
            // current scene.
            set
            {
                if (!value)
                {
                    return;
                }

                if (!mSceneGroupList.Contains(value.sceneGroup))
                {
                    return;
                }

                sceneGroup = value.sceneGroup;
                floorNumber = value.floorNumber;
                mSetScene = true;
            }
        }

        [DataObservable]
        public Character monster
        {
            get { return mMonster; }
            set
            {
                // On a change, reads the kill count for the new monster's template, or 0 when
                // cleared. It then notifies bindings of the count and the two containers taken
                // from the monster. The lookup assumes D.selfCharacter exists whenever a monster
                // is set.
                if (this.CheckUpdateData("monster", ref mMonster, value))
                {
                    killCount = mMonster ? D.selfCharacter.huntingStats.GetKillCount(monster.templateId) : 0;
                    this.UpdateData("killCount");
                    this.UpdateData("factorContainer");
                    this.UpdateData("pointContainer");
                }
            }
        }
        [DataObservable]
        public FactorContainer factorContainer
        {
            get { return monster ? monster.baseFactorContainer : null; }
        }
        [DataObservable]
        public PointContainer pointContainer
        {
            get { return monster ? monster.basePointContainer : null; }
        }

        /// <summary>
        /// Plain fields have no setter to raise notifications, so RefreshItemList and the monster
        /// setter call UpdateData for them by name.
        /// </summary>
        [NonSerialized, DataObservable]
        public int killCount;
        [NonSerialized, DataObservable]
        public int totalGoldCount;
        [NonSerialized, DataObservable]
        public int totalItemCount;

        [DataObservable]
        public string knownItemCount
        {
            get { return mKnownItemCount; }
            set { this.CheckUpdateData("knownItemCount", ref mKnownItemCount, value); }
        }

        [DataObservable]
        public float knownItemRate
        {
            get { return mKnownItemRate; }
            set { this.CheckUpdateData("knownItemRate", ref mKnownItemRate, value); }
        }

        [DataObservable]
        public bool isRewarded
        {
            get { return mIsRewarded; }
            set { this.CheckUpdateData("isRewarded", ref mIsRewarded, value); }
        }

        [DataObservable]
        public bool canReceiveReward
        {
            get { return mCanReceiveReward; }
            set { this.CheckUpdateData("canReceiveReward", ref mCanReceiveReward, value); }
        }

        /// <summary>
        /// Records where a listed monster was found and whether it spawned there as a boss.
        /// RefreshMonster uses this to set up scene effects on the model.
        /// </summary>
        private struct MonsterInfo
        {
            public Scene scene;
            public bool isSceneBoss;

            public MonsterInfo(Scene scene, bool isSceneBoss)
            {
                this.scene = scene;
                this.isSceneBoss = isSceneBoss;
            }
        }

        private SceneGroup mSceneGroup;
        private int mFloorNumber;

        private bool mSetScene;

        private Character mMonster;
        private string mKnownItemCount;
        private float mKnownItemRate;
        private bool mIsRewarded;
        private bool mCanReceiveReward;

        private List<SceneGroup> mSceneGroupList = new List<SceneGroup>();
        private List<Scene> mSceneList = new List<Scene>();
        private List<Character> mDropMonsters = new List<Character>();
        /// <summary>
        /// Keyed by character, so each monster appears once. It also serves as the membership test
        /// for the UI list.
        /// </summary>
        private Dictionary<Character, MonsterInfo> mDropMonsterDict = new Dictionary<Character, MonsterInfo>();
        private List<UIItem> mItemList = new List<UIItem>();
        private ActorRes mActorRes;
        private bool mStarted;

        public void MakeRewardable()
        {
            if (!monster)
            {
                return;
            }

            monster.monsterController.MakeRewardable();
        }

        /// <summary>
        /// Index 0 of the dropdown and of mSceneGroupList is always SceneGroup.None. After that
        /// comes each distinct group that has a spawn manager and a scene visible in monster info,
        /// kept in template order so dropdown indices map straight to groups.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (sceneSelector)
            {
                HashSet<SceneGroup> sceneHashSet = new HashSet<SceneGroup>();
                List<string> sceneOptions = new List<string>();

                sceneHashSet.Add(SceneGroup.None);
                mSceneGroupList.Add(SceneGroup.None);
                sceneOptions.Add(LocalizationManager.instance.Get("Scene/" + SceneGroup.None));
                
                for (int i = 0; i < SceneManager.instance.templatePrefabs.Count; ++i)
                {
                    Scene scene = SceneManager.instance.templatePrefabs[i] as Scene;
                    if (!scene || !scene.sceneOptions.visibleInMonsterInfo)
                    {
                        continue;
                    }

                    if (scene.spawnManager && !sceneHashSet.Contains(scene.sceneGroup))
                    {
                        sceneHashSet.Add(scene.sceneGroup);
                        mSceneGroupList.Add(scene.sceneGroup);
                        sceneOptions.Add(LocalizationManager.instance.Get("Scene/" + scene.sceneGroup));
                    }
                }

                sceneSelector.AddOptions(sceneOptions);
            }

            if (uiMonsterList)
            {
                uiMonsterList.onClickItem.Add(OnClickMonster);
            }

            // Runs before mStarted is set, so it fills only the internal scene and drop
            // collections and the floor dropdown, without touching uiMonsterList.
            OnChangeSceneGroup();
        }

        protected override void Start()
        {
            base.Start();

            // Defaults to the player's current scene only if no scene was assigned between Awake
            // and Start, and only if that scene spawns monsters.
            if (!mSetScene && D.selfScene && D.selfScene.spawnManager)
            {
                scene = D.selfScene;
            }

            mStarted = true;
            
            // With mStarted now true, this rebuild also fills the UI list, picks the first monster
            // and shows its model and drops.
            RefreshSceneList();
            RefreshMonsterList();
            RefreshItemList();
        }

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            // Destroys the item rows and returns the 3D model to the object cache, so the next
            // open starts with nothing shown.
            ClearItemList();
            
            if (mActorRes)
            {
                ObjectCacheManager.Destroy(mActorRes.gameObject);
            }
            mActorRes = null;
        }

        protected override void OnEndOpenAnimation()
        {
            base.OnEndOpenAnimation();

            if (ui3DRenderer && mActorRes)
            {
                // Recomputes the camera bounds from the model's scaled size after the open
                // animation has finished.
                ui3DRenderer.RefreshBounds(mActorRes.scaledRadius, mActorRes.scaledHeight);
            }
        }

        public void RefreshSceneList()
        {
            mSceneList.Clear();
            for (int i = 0; i < SceneManager.instance.templatePrefabs.Count; ++i)
            {
                Scene scene = SceneManager.instance.templatePrefabs[i] as Scene;
                if (!scene || !scene.spawnManager || !scene.sceneOptions.showInMonsterInfo)
                {
                    continue;
                }

                // Group None shows scenes of all groups. Within a group, floor 0 means all floors;
                // otherwise only scenes with that exact floor are kept.
                if (sceneGroup != SceneGroup.None)
                {
                    if (scene.sceneGroup != sceneGroup)
                    {
                        continue;
                    }

                    if (floorNumber != 0 && scene.floorNumber != floorNumber)
                    {
                        continue;
                    }
                }
                mSceneList.Add(scene);
            }
        }
        
        private void AddDropMonster(Character character, Scene scene, bool isBoss)
        {
            // The first scene and boss flag recorded for a character win, so a monster found again
            // later keeps its earlier MonsterInfo.
            if (!character || mDropMonsterDict.ContainsKey(character))
            {
                return;
            }

            MonsterController controller = character.monsterController;
            if (controller && controller.dropItemSpawner)
            {
                // Resets the prefab's working factors from its base values before the monster is
                // listed.
                character.factorContainer.ApplyValues(character.baseFactorContainer, true);

                mDropMonsters.Add(character);
                mDropMonsterDict.Add(character, new MonsterInfo(scene, isBoss));
            }
        }

        public void RefreshMonsterList()
        {
            if (!uiMonsterList)
            {
                return;
            }

            mDropMonsters.Clear();
            mDropMonsterDict.Clear();

            // For each scene, monsters are collected in this order: regular spawns, enabled timed
            // spawns, then the scene boss. A monster that is a timed boss or the scene boss keeps
            // the boss flag only if it was not already collected as a regular spawn.
            for (int i = 0; i < mSceneList.Count; ++i)
            {
                Scene scene = mSceneList[i];

                for (int j = 0; j < scene.spawnManager.spawnDataList.Count; ++j)
                {
                    CharacterSpawnData characterSpawnData = scene.spawnManager.spawnDataList[j];
                    AddDropMonster(characterSpawnData.character as Character, scene, false);
                }

                for (int j = 0; j < scene.spawnManager.timedSpawnList.Count; ++j)
                {
                    TimedSpawnData spawnData = scene.spawnManager.timedSpawnList[j];
                    if (!spawnData.enabled)
                    {
                        continue;
                    }
                    AddDropMonster(spawnData.spawnCharacter, scene, spawnData.isBoss);
                }

                AddDropMonster(scene.spawnManager.sceneBossPrefab, scene, true);
            }

            // This Comparison<Character> picks the Character overload, which sorts by base
            // PhysicalDamage in ascending order.
            mDropMonsters.Sort(CompareMonsters);

            if (mStarted)
            {
                uiMonsterList.ClearList(false);
                uiMonsterList.currentPage = 1;
                uiMonsterList.SetupList<Character>(IsInMonsterList, CompareMonsters);
                uiMonsterList.InitList();
                // Clearing the monster makes RefreshMonster select the first item of the rebuilt
                // list.
                monster = null;
                RefreshMonster();
            }
        }

        private int CompareMonsters(Character c1, Character c2)
        {
            if (c1.baseFactorContainer.PhysicalDamage > c2.baseFactorContainer.PhysicalDamage)
            {
                return 1;
            }
            else if (c1.baseFactorContainer.PhysicalDamage < c2.baseFactorContainer.PhysicalDamage)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Orders the UI list. Monsters whose reward can be claimed come first, then monsters by
        /// MaxHP in ascending order. Example: MaxHP of 100 and 250 with neither claimable gives -1,
        /// so the first one is listed earlier.
        /// </summary>
        protected virtual int CompareMonsters(ITemplateBase m1, ITemplateBase m2)
        {
            Character c1 = m1 as Character;
            Character c2 = m2 as Character;

            bool cr1 = D.selfCharacter && c1 && D.selfCharacter.huntingStats.CanReceiveReward(c1.templateId);
            bool cr2 = D.selfCharacter && c1 && D.selfCharacter.huntingStats.CanReceiveReward(c2.templateId);

            if (cr1 && !cr2)
            {
                return -1;
            }
            if (!cr1 && cr2)
            {
                return 1;
            }

            float h1 = c1.pointContainer.MaxHP;
            float h2 = c2.pointContainer.MaxHP;
            if (h1 > h2)
            {
                return 1;
            }
            else if (h1 < h2)
            {
                return -1;
            }
            return 0;
        }

        protected virtual bool IsInMonsterList(Character monsterCharacter)
        {
            return mDropMonsterDict.ContainsKey(monsterCharacter);
        }
        
        public void ClearItemList()
        {
            for (int i = 0; i < mItemList.Count; ++i)
            {
                UIItem uiItem = mItemList[i];
                UIManager.Destroy(uiItem.gameObject);
            }
            mItemList.Clear();
            // Resets the summary values as well as the rows, so a cleared monster shows 0 known,
            // no count text and no reward state.
            knownItemRate = 0f;
            knownItemCount = string.Empty;
            isRewarded = false;
            canReceiveReward = false;
        }

        public void RefreshItemList()
        {
            ClearItemList();

            // Without a selected monster there is no spawner, so the values below stay at zero or
            // empty.
            ItemDrop itemSpawner = mMonster ? mMonster.monsterController.dropItemSpawner : null;
            knownItemCount = string.Empty;
            totalItemCount = 0;
            totalGoldCount = 0;
            int itemCount = 0;
            int knownCount = 0;
            if (itemSpawner)
            {
                for (int i = 0; i < itemSpawner.spawnDataList.Count; ++i)
                {
                    ItemSpawnData itemSpawnData = itemSpawner.spawnDataList[i];
                    Item item = itemSpawnData.item as Item;
                    if (!item)
                    {
                        continue;
                    }

                    if (!item.itemUse.inDrop)
                    {
                        continue;
                    }

                    ItemCurrency currency = item as ItemCurrency;
                    // Gold is not shown as a row. Its collected total goes into totalGoldCount,
                    // and the last gold entry wins. Negative counts from the stats are clamped to
                    // 0.
                    if (currency && currency.isGold)
                    {
                        totalGoldCount = Mathf.Max(0, D.selfCharacter.huntingStats.GetItemCount(monster.templateId, currency.templateId));
                    }
                    else
                    {
                        UIItem uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, itemListParent);
                        mItemList.Add(uiItem);
                        uiItem.item = item;
                        uiItem.itemPicker = D.selfCharacter;
                        uiItem.itemSpawner = mMonster;
                        // Each row works out its own drop rate for this monster and player, and
                        // isKnown decides whether it counts toward the known ratio.
                        uiItem.RefreshDropRate();
                        totalItemCount += Mathf.Max(0, D.selfCharacter.huntingStats.GetItemCount(monster.templateId, item.templateId));
                        ++itemCount;
                        if (uiItem.isKnown)
                        {
                            ++knownCount;
                        }
                    }
                }
            }

            // Example: 5 item rows with 3 known gives rate 0.6 and text "(3/5)". No rows gives
            // rate 0.
            knownItemRate = itemCount == 0 ? 0f : knownCount / (float)itemCount;
            this.knownItemCount = mMonster ? string.Format("({0}/{1})", knownCount, itemCount) : string.Empty;
            // A monster with no item drops counts as rewarded, because there is nothing to
            // collect.
            isRewarded = itemCount == 0 || D.selfCharacter && mMonster && D.selfCharacter.huntingStats.IsRewarded(mMonster.templateId);
            canReceiveReward = D.selfCharacter && mMonster && D.selfCharacter.huntingStats.CanReceiveReward(mMonster.templateId);
            this.UpdateData("totalItemCount");
            this.UpdateData("totalGoldCount");
        }

        /// <summary>
        /// Does nothing unless the reward is claimable and ReceiveMonsterDropReward succeeds. Only
        /// then is the monster marked rewarded in the local stats. After that, the drop view is
        /// rebuilt and canReceiveReward is refreshed on every UICharacterListItem, so list badges
        /// update.
        /// </summary>
        public void ReceiveReward()
        {
            if (!canReceiveReward)
            {
                return;
            }

            if (!D.selfCharacter || !mMonster)
            {
                return;
            }

            if (!CharacterManager.instance.ReceiveMonsterDropReward(mMonster))
            {
                return;
            }

            D.selfCharacter.huntingStats.SetRewarded(mMonster.templateId, true);

            RefreshItemList();
            DataManager.instance.RefreshData(typeof(UICharacterListItem), "canReceiveReward");
        }

        public void OnChangeSceneGroup()
        {
            // Relies on the dropdown index matching mSceneGroupList, which Awake guarantees.
            // Changing the group always resets the floor to 0, "All floors".
            sceneGroup = mSceneGroupList[sceneSelector.value];
            floorNumber = 0;
            RefreshSceneList();
            ClearItemList();
            if (floorSelector)
            {
                // Option 0 is always "All floors". For a specific group, one ordinal entry is
                // added per scene in that group, in template order.
                List<string> floorList = new List<string>();
                floorList.Add(LocalizationManager.instance.Get("Dialog/MonsterInfo/AllFloors"));
                if (sceneGroup != SceneGroup.None)
                {
                    for (int i = 0; i < mSceneList.Count; ++i)
                    {
                        Scene scene = mSceneList[i];
                        floorList.Add(LocalizationManager.instance.Get(DataDisplayer.ToString(scene.floorNumber,
                            DataDisplayer.DisplayType.Ordinal, "N0")));
                    }
                }

                floorSelector.ClearOptions();
                floorSelector.AddOptions(floorList);
            }

            RefreshMonsterList();
        }

        public void OnChangeFloorNumber()
        {
            // Writes the field directly, bypassing the setter, so no floorNumber notification is
            // raised and nothing is written back to the dropdown.
            mFloorNumber = floorSelector.value;
            RefreshSceneList();
            RefreshMonsterList();
        }

        public void RefreshMonster()
        {
            // Removes the previous model first, so every exit below leaves the model area empty or
            // showing the new monster.
            UnityUtil.ClearChildren(monsterParent);
            mActorRes = null;
            if (!monster)
            {
                // With no selection, the first list entry is selected. An empty list leaves
                // nothing selected and no model.
                UITemplateListItem templateItem = uiMonsterList.GetItem(0) as UITemplateListItem;
                if (!templateItem)
                {
                    return;
                }

                monster = templateItem.template as Character;
                uiMonsterList.selectedTemplate = monster;

                if (!monster)
                {
                    return;
                }
            }

            MonsterInfo monsterInfo;
            // A monster that is not among the collected drop monsters gets no model and no item
            // refresh.
            if (!mDropMonsterDict.TryGetValue(monster, out monsterInfo))
            {
                return;
            }

            if (ui3DRenderer)
            {
                mActorRes = ui3DRenderer.SetupActor(monster.actor, monsterParent, new string[] {"RenderType"}) as ActorRes;
            }

            if (mActorRes && monsterInfo.scene)
            {
                // Applies the effects of the scene where the monster was found, passing its boss
                // flag, and that scene's global shader values, so the model is lit as it would be
                // in that scene.
                mActorRes.RefreshSceneFX(monsterInfo.scene, true, monsterInfo.isSceneBoss);
                ShaderGlobalSetter shaderGlobalSetter = monsterInfo.scene.GetComponent<ShaderGlobalSetter>();
                if (shaderGlobalSetter)
                {
                    shaderGlobalSetter.Apply(mActorRes.gameObject);
                }
            }

            RefreshItemList();
        }

        protected virtual void OnClickMonster(UITemplateListItem templateItem)
        {
            // Clicking the monster that is already selected does nothing.
            if (monster == (templateItem as UICharacterListItem).character)
            {
                return;
            }

            monster = (templateItem as UICharacterListItem).character;
            uiMonsterList.selectedTemplate = monster;
            RefreshItemList();
            RefreshMonster();
        }
    }
}
