/*
 * Collects admin and editor tools for the local player. Bool fields marked EditorButton sit beside
 * matching action methods that spawn or kill scene bosses, fill resources and hunting bags, set up
 * PK and combat-history tests, or move other players. OnDrawAdmin draws the in-game panel on each
 * GUI pass. It finds the main camera lazily and offers camera, culling and shader toggles plus
 * debug switches. Only when the self character's admin level is above zero does it also allow
 * direct edits of gold, level, points, timers and scene mode. Actions reach the self character,
 * scene and controller through D, and some check them for presence first.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;

namespace TORRILIO
{
    public class AdminManager : ManagerBase<AdminManager>
    {
        /// <summary>
        /// Named culling mask that DisplayLayers cycles the main camera through; it matches only on
        /// the exact mask value.
        /// </summary>
        [System.Serializable]
        public class LayerType
        {
            public string name;
            public LayerMask layerMask;
        }

        public List<LayerType> layerTypes = new List<LayerType>();

        /// <summary>
        /// Set as the main camera's replacement shader when the panel's ReplaceShader toggle turns
        /// on.
        /// </summary>
        public Shader replaceShader;

        /// <summary>
        /// Found lazily by SetupCamera and searched for again whenever it compares equal to null,
        /// for example after the camera is destroyed.
        /// </summary>
        private Camera mMainCamera;
        /// <summary>
        /// Last applied replacement state; OnDrawAdmin calls the camera only when the toggle
        /// differs from this value.
        /// </summary>
        private bool mReplaceShader;

        public bool editorTestAutoPK;
        public bool ignoreDungeonLevel;
        public float enchantRateAdd;

        /// <summary>
        /// Backed by mShowFPS, with the setter routed through CheckUpdateData under the property's
        /// name.
        /// </summary>
        [DataObservable]
        public bool showFPS
        {
            get { return mShowFPS; }

            set { this.CheckUpdateData("showFPS", ref mShowFPS, value); }
        }
        private bool mShowFPS;

        public override bool hasAdminContent
        {
            get { return true; }
        }

        /// <summary>
        /// Zero when there is no self character, which hides every admin-only section of the panel.
        /// </summary>
        public int adminLevel
        {
            get
            {
                if (D.selfCharacter) return D.selfCharacter.adminLevel;
                return 0;
            }
        }

        /// <summary>
        /// Boss actions go through the self scene's spawn manager and do nothing when either is
        /// missing.
        /// </summary>
        [EditorButton]
        public bool spawnSceneBoss;

        public void SpawnSceneBoss()
        {
            if (D.selfScene && D.selfScene.spawnManager)
            {
                D.selfScene.spawnManager.SpawnSceneBoss();
            }
        }

        [EditorButton]
        public bool killSceneBoss;
        public void KillSceneBoss()
        {
            if (D.selfScene && D.selfScene.spawnManager)
            {
                D.selfScene.spawnManager.KillSceneBoss();
            }
        }

        [EditorButton]
        public bool spawnMimic;
        public void SpawnMimic()
        {
            if (D.selfScene && D.selfScene.spawnManager)
            {
                D.selfScene.spawnManager.SpawnMimic();
            }
        }

        [EditorButton]
        public bool fullDollPoint;
        /// <summary>
        /// Sets doll points to the item manager's maximum; requires both a self character and an
        /// item manager.
        /// </summary>
        public void FullDollPoint()
        {
            if (D.selfCharacter && ItemManager.instance)
            {
                D.selfCharacter.dollPoint = ItemManager.instance.maxDollPoint;
            }
        }

        [EditorButton]
        public bool setDummyToOtherPlayer;
        /// <summary>
        /// For each other player with a login user, forces its network data to be saved and reports
        /// isOtherPlayer as changed; entries without a player object or login user are skipped.
        /// </summary>
        public void SetDummyToOtherPlayer()
        {
            if (!D.selfScene || !D.selfScene.spawnManager)
            {
                return;
            }

            var otherPlayers = D.selfScene.spawnManager.otherPlayers;
            for (int i = 0; i < otherPlayers.Count; i++)
            {
                var playerController = otherPlayers[i];
                if (playerController.player)
                {
                    if (playerController.player.loginUser != null)
                    {
                        playerController.player.loginUser.forceSaveNetworkData = true;
                        playerController.character.UpdateData("isOtherPlayer");
                    }
                }
            }
        }

        /// <summary>
        /// Kill count added by the Add Monster Kill button; testKillItems lists the templates and
        /// counts that TestCombatHistory turns into items.
        /// </summary>
        public int testKillCount = 100;
        public List<ItemReferer> testKillItems = new List<ItemReferer>();

        [EditorButton]
        public bool itemsToHuntingBagSelf;
        public int testHuntingitemCount = 10;
        /// <summary>
        /// Adds testHuntingitemCount scene items to the self character's hunting bag, but only when
        /// a self scene with a spawn manager exists.
        /// </summary>
        public void ItemsToHuntingBagSelf()
        {
            if (!D.selfScene || !D.selfScene.spawnManager)
            {
                return;
            }

            D.selfCharacter.huntingBag.AddSceneItems(testHuntingitemCount);
        }

        [EditorButton]
        public bool itemsToHuntingBagAuto;
        /// <summary>
        /// Applies the same item fill to the hunting bag of each other player.
        /// </summary>
        public void ItemsToHuntingBagAuto()
        {
            var otherPlayers = D.selfScene.spawnManager.otherPlayers;

            for (int i = 0; i < otherPlayers.Count; i++)
            {
                otherPlayers[i].character.huntingBag.AddSceneItems(testHuntingitemCount);
            }
        }

        [EditorButton]
        public bool setStun;
        public void SetStun()
        {
            D.selfCharacter.actor.Execute(ActionType.Stun, null, 5f);
        }

        public string testTimer;
        public float testTimerTime;

        [EditorButton(showAdmin = false)]
        public bool pauseTestTimer;
        /// <summary>
        /// Pauses the timer named by testTimer, passing testTimerTime through TimeUtil.FromSeconds;
        /// the panel's Pause Test TImer button also calls this.
        /// </summary>
        public void PauseTestTimer()
        {
            D.selfCharacter.timers.GetTimer(testTimer).Pause(TimeUtil.FromSeconds(testTimerTime));
        }

        [PlatformData]
        public string storeUrl;

        [EditorButton]
        public bool openStore;
        /// <summary>
        /// Resolves storeUrl through the platform manager and opens the result only when it is not
        /// empty.
        /// </summary>
        public void OpenStore()
        {
            string url = PlatformManager.instance.GetPlatformData(storeUrl);
            if(string.IsNullOrEmpty(url) == false)
            {
                Application.OpenURL(url);
            }
        }

        public CombatResult testCombatResult = CombatResult.PK_Win;
        CombatEvent mTestCombatEvent;
        List<Item> mTestCombatItems = new List<Item>();
        [EditorButton]
        public bool testCombatHistory;
        /// <summary>
        /// Builds the test items once from testKillItems and reuses that list on every later call.
        /// It then records a combat event for the self character in the current scene, with
        /// testCombatResult and the current UTC time.
        /// </summary>
        public void TestCombatHistory()
        {
            if(mTestCombatItems.Count == 0)
            {
                for (int i = 0; i < testKillItems.Count; i++)
                {
                    // Each item gets a fresh Guid, a system log entry if it uses system logging,
                    // its configured count, and a SetupItem call before it is stored.
                    Item item = ItemManager.instance.CreateInstance(testKillItems[i].templateGuid, Guid.NewGuid()) as Item;
                    if (item.useSystemLog)
                    {
                        item.AddSystemLog(NetworkSystemLogLevel.Information, "PKManager.TestKill", "");
                    }
                    item.itemCount = testKillItems[i].itemCount;
                    item.SetupItem();
                    mTestCombatItems.Add(item);
                }
            }

            mTestCombatEvent = D.selfCharacter.combatHistory.AddCombatEvent(null, D.selfScene, testCombatResult, mTestCombatItems, false, Clock.UtcNow);
        }

        [EditorButton]
        public bool killAutoCharacter;
        /// <summary>
        /// Acts only on the first spawned player. It sets up PK info between the self controller
        /// and that player, adds the player as a PK target, gives it 10000 aggro toward the self
        /// actor and sets its HP to zero. The loop runs over a copy of spawnedCharacters, not the
        /// live list.
        /// </summary>
        public void KillAutoCharacters()
        {
            if (!D.selfScene || !D.selfScene.spawnManager)
            {
                return;
            }

            var characters = new List<Character>(D.selfScene.spawnManager.spawnedCharacters);
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i].isPlayer == false)
                {
                    continue;
                }

                PlayerController.CheckPKInfo(D.selfController, characters[i].playerController);
                D.selfCharacter.playerController.AddPKTarget(characters[i].playerController, true);

                characters[i].AddAggroPoint(D.selfActor, 10000);
                characters[i].pointContainer.HP = 0;
                break;
            }
        }

        [EditorButton]
        public bool spawnAutoCharacters;
        public void SpawnAutoCharacters()
        {
            if (!D.selfScene || !D.selfScene.spawnManager)
            {
                return;
            }

            // Only resets the spawn manager's player respawn info.
            D.selfScene.spawnManager.ResetPlayerRespawnInfo();
        }

        [EditorButton]
        public bool fullPKRate;
        /// <summary>
        /// Sets basePkRate to 2 for every spawned player, working from a copy of the spawned list.
        /// </summary>
        public void FullPKRate()
        {
            var characters = new List<Character>(D.selfScene.spawnManager.spawnedCharacters);
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i].isPlayer == false)
                {
                    continue;
                }

                characters[i].playerController.basePkRate = 2;
            }
        }

        [EditorButton]
        public bool teleportOthers;
        /// <summary>
        /// Sends every spawned player to the scene whose id is parsed from defaultHuntingScene; new
        /// Guid throws a FormatException if that string is not a valid Guid.
        /// </summary>
        public void TeleportOthers()
        {
            var characters = new List<Character>(D.selfScene.spawnManager.spawnedCharacters);
            for (int i = 0; i < characters.Count; i++)
            {
                if (characters[i].isPlayer == false)
                {
                    continue;
                }

                characters[i].playerController.TeleportTo(new Guid(SceneManager.instance.defaultHuntingScene), false);
            }
        }

        /// <summary>
        /// With debug on, the FPS display starts enabled.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (debug)
            {
                showFPS = true;
            }
        }

        /// <summary>
        /// Goes through the singleton instance, so it flips the shared setting even when called on
        /// a different AdminManager.
        /// </summary>
        public void ToggleFPS()
        {
            AdminManager.instance.showFPS = !AdminManager.instance.showFPS;
        }

        /// <summary>
        /// Prefers Camera.main, otherwise scans the active cameras for one tagged MainCamera; if
        /// none is found the field stays null and OnDrawAdmin skips the camera section.
        /// </summary>
        private void SetupCamera()
        {
            if (mMainCamera == null)
            {
                if (Camera.main != null)
                {
                    mMainCamera = Camera.main;
                }
                else
                {
                    Camera[] cameras = FindObjectsOfType<Camera>();
                    for (int i = 0; i < cameras.Length; i++)
                    {
                        if (cameras[i].CompareTag("MainCamera"))
                        {
                            mMainCamera = cameras[i];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on every admin GUI draw; each widget reads the current value and writes its
        /// result straight back, so edits take effect immediately.
        /// </summary>
        public override void OnDrawAdmin()
        {
            if (mMainCamera == null)
            {
                SetupCamera();
            }

            if (mMainCamera != null)
            {
                mMainCamera.enabled = UnityGUI.Toggle("MainCamera", mMainCamera.enabled);

                {
                    DisplayLayers();
                }

                // The replacement shader is set or reset only on the frame the toggle changes, not
                // on every draw.
                bool toggleReplaceShader = UnityGUI.Toggle("ReplaceShader", mReplaceShader);
                if (mReplaceShader != toggleReplaceShader)
                {
                    mReplaceShader = toggleReplaceShader;
                    if (mReplaceShader)
                    {
                        mMainCamera.SetReplacementShader(replaceShader, "");
                    }
                    else
                    {
                        mMainCamera.ResetReplacementShader();
                    }
                }
            }

            DataProxy.instance.showUI = UnityGUI.Toggle("Show UI", DataProxy.instance.showUI);
            DataProxy.instance.showWater = UnityGUI.Toggle("Show Water", DataProxy.instance.showWater);

            if (UnityGUI.Button("Toggle Debug Capsule"))
            {
                CharacterManager.instance.ToggleDebugCapsule();
            }

            if (D.selfCharacter)
            {
                D.selfController.enabled = UnityGUI.Toggle("Self Player Controller", D.selfController.enabled);

                if (D.selfSceneRes)
                {
                    D.selfSceneRes.usePlayerLight_Spot = UnityGUI.Toggle("SpotLight", D.selfSceneRes.usePlayerLight_Spot);
                }

                Character.showSelfDebugString = UnityGUI.Toggle("Show Self Debug String", Character.showSelfDebugString);
                Character.showAllDebugString = UnityGUI.Toggle("Show All Debug String", Character.showAllDebugString);

                // Reads the actor's debug value and writes the toggle result to its _debug field;
                // the weapon toggle below does the same.
                D.selfCharacter.actor._debug = UnityGUI.Toggle("Character Debug", D.selfCharacter.actor.debug);

                ItemEquipment weaponEquipment = D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand) as ItemEquipment;
                if (weaponEquipment)
                {
                    weaponEquipment.actor._debug = UnityGUI.Toggle("Weapon Debug", weaponEquipment.actor.debug);
                }

                // Admin-only block: the edits below write directly into the character's
                // containers, timers and flags.
                if (adminLevel > 0)
                {
                    // The int round-trip limits editing to int range: gold above int.MaxValue
                    // wraps when shown, so gold is written back only when the field is edited.
                    int goldField = UnityGUI.IntField("Gold", (int)D.selfCharacter.gold);
                    if (goldField != (int)D.selfCharacter.gold)
                    {
                        D.selfCharacter.gold = (ulong)goldField;
                    }
                    D.selfCharacter.levelContainer.Level = UnityGUI.FloatField("Level", D.selfCharacter.levelContainer.Level);
                    D.selfCharacter.levelContainer.EXPRate = UnityGUI.FloatField("EXPRate", D.selfCharacter.levelContainer.EXPRate);
                    D.selfCharacter.pointContainer.HP = UnityGUI.FloatField("HP", D.selfCharacter.pointContainer.HP);
                    D.selfCharacter.pointContainer.MP = UnityGUI.FloatField("MP", D.selfCharacter.pointContainer.MP);

                    // The charge count is assigned only when the field differs from the current
                    // value.
                    int entranceTicket = UnityGUI.IntField("EntranceTicket", D.selfCharacter.entranceTicketTimer.chargeCount);
                    if (entranceTicket != D.selfCharacter.entranceTicketTimer.chargeCount)
                    {
                        D.selfCharacter.entranceTicketTimer.chargeCount = entranceTicket;
                    }

                    MonsterController.debugMaxKillCount = UnityGUI.IntField("MaxKillCount", MonsterController.debugMaxKillCount);

                    D.selfCharacter.unbeatable = UnityGUI.Toggle("Unbeatable", D.selfCharacter.unbeatable);
                    D.selfCharacter.actor.unTargettable = UnityGUI.Toggle("Untargettable", D.selfCharacter.actor.unTargettable);

                    testKillCount = UnityGUI.IntField("Monster Kill Count", testKillCount);

                    // Adds testKillCount kills credited to a random monster from the current
                    // scene; nothing happens if no monster is returned.
                    if (D.selfScene && D.selfScene.spawnManager && UnityGUI.Button("Add Monster Kill"))
                    {
                        MonsterController monster = D.selfScene.GetRandomMonster();
                        if (monster)
                        {
                            D.selfCharacter.AddKillCount(monster.character, testKillCount);
                        }
                    }

                    testTimer = UnityGUI.TextField("Test Timer", testTimer);

                    testTimerTime = UnityGUI.FloatField("Test TImer Pause Time", testTimerTime);
                    if (UnityGUI.Button("Pause Test TImer"))
                    {
                        PauseTestTimer();
                    }

                    if (UnityGUI.Button("Enable DollTower"))
                    {
                        // Adds 4 * 60 * 60 = 14400 as signal time on the doll tower timer signal.
                        D.selfCharacter.dollTowerTimerSignal.AddSignalTime(4 * 60 * 60, D.selfCharacter, true);
                    }

                    if (UnityGUI.Button("Reset DollTower"))
                    {
                        D.selfCharacter.dollTowerTimerSignal.signalTimer.Complete();
                    }

                    if (UnityGUI.Button("Reset HotTime"))
                    {
                        D.selfCharacter.ResetHotTimeCount();
                    }

                    if (UnityGUI.Button("Complete HotTime"))
                    {
                        D.selfCharacter.hotTimer.Complete();
                    }

                    if (UnityGUI.Button("Add PK Time"))
                    {
                        D.selfCharacter.AddPKTime(10);
                    }
                    // Completes the running PK timer before adding 10, unlike the plain Add PK
                    // Time button.
                    if (UnityGUI.Button("Add PK Time2"))
                    {
                        D.selfCharacter.pkTimer.Complete();
                        D.selfCharacter.AddPKTime(10);
                    }

                    if (UnityGUI.Button("Add Oracle Eye"))
                    {
                        D.selfCharacter.oracleEyeTimer.Complete();
                        D.selfCharacter.AddOracleEyeTime(10, false);
                    }

                    // Completes every timer on the self character, plus the enchant scroll and
                    // craft slot timers when those components exist.
                    if (UnityGUI.Button("Complete All Timers"))
                    {
                        D.selfCharacter.timers.CompleteAll();

                        if (D.selfCharacter.enchantScrollSlots)
                        {
                            D.selfCharacter.enchantScrollSlots.CompleteTimers();
                        }

                        if (D.selfCharacter.craftItemSlots)
                        {
                            D.selfCharacter.craftItemSlots.CompleteTimers();
                        }
                    }
                }
            }

            // Each mode toggle acts only on the frame it is switched on from the other mode;
            // switching back to Normal also resets the spawn manager's PK infos.
            if (adminLevel > 0 && SceneManager.instance)
            {
                UnityGUI.Label("==== SceneMode =====", "");

                bool isNormalMode = (SceneManager.instance.sceneMode == SceneMode.Normal);
                if (UnityGUI.Toggle("Normal Mode", isNormalMode) && !isNormalMode)
                {
                    SceneManager.instance.sceneMode = SceneMode.Normal;

                    D.selfScene.spawnManager.ResetPKInfos();
                }

                bool isTestPKMode = (SceneManager.instance.sceneMode == SceneMode.PKTest);
                if (UnityGUI.Toggle("TestPK Mode", isTestPKMode) && !isTestPKMode)
                {
                    SceneManager.instance.sceneMode = SceneMode.PKTest;
                }
            }

            if (adminLevel > 0 && D.selfPlayer)
            {
                D.selfPlayer.cc = UnityGUI.IntField("CC", D.selfPlayer.cc);
            }

            if (adminLevel > 0 && D.selfScene)
            {
                // Calls ReturnToTown on every other player known to the spawn manager.
                if (UnityGUI.Button("Teleport Auto Player"))
                {
                    var otherPlayers = D.selfScene.spawnManager.otherPlayers;
                    foreach (var player in otherPlayers)
                    {
                        player.ReturnToTown();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the layer entry whose mask equals the camera's culling mask. The last match wins
        /// if several share a mask, and the result is -1 if none match. The name shows between the
        /// &lt;&lt; and &gt;&gt; buttons, or ALL when there is no match. A button press moves the
        /// selection by one. Any index outside the list, such as -1 after &lt;&lt; on the first
        /// entry, writes the fixed mask 65535, and the next draw shows ALL unless an entry has that
        /// exact mask.
        /// </summary>
        void DisplayLayers()
        {


            UnityGUI.BeginHorizontal();
            int current = -1;
            for (int i = 0; i < layerTypes.Count; i++)
            {
                LayerType layerType = layerTypes[i];
                if ((int)layerType.layerMask == mMainCamera.cullingMask)
                {
                    current = i;
                }
            }

            UnityGUI.Label("Camera Culling", "");

            int select = current;
            if (UnityGUI.Button("    <<     "))
            {
                select--;
            }

            if (current >= 0 && current < layerTypes.Count)
            {
                UnityGUI.Label(layerTypes[current].name, "");
            }
            else
            {
                UnityGUI.Label("ALL", "");
            }

            if (UnityGUI.Button("    >>    "))
            {
                select++;
            }

            if (current != select)
            {
                // Any change of culling selection also resets the depth texture mode to None.
                mMainCamera.depthTextureMode = DepthTextureMode.None;

                if (select >= 0 && select < layerTypes.Count)
                {
                    mMainCamera.cullingMask = (int)layerTypes[select].layerMask;
                }
                else
                {
                    mMainCamera.cullingMask = 65535;
                }
            }

            UnityGUI.EndHorizontal();
        }
    }
}
