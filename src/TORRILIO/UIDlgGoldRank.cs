/*
 * Dialog for the gold ranking contest, used both as the main view and as the Tournament.Detail
 * view (isDetailDialog). It holds a selected GoldRank taken from GoldRankManager, fills
 * scene-group slots from the manager's scene chain, and opens the reward and detail dialogs. A
 * coroutine started in Start polls every 0.5 s. A detail dialog closes itself once a contest is
 * being played. The main dialog selects the current contest during play or while a reward is
 * pending, and clears the selection otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
    public class UIDlgGoldRank : DialogBase
    {
        /// <summary>
        /// Reads None when nothing is selected; setting a type looks up that GoldRank, so setting
        /// None clears the selection.
        /// </summary>
        [DataObservable]
        public GoldRankType selectedGoldRankType
        {
            get { return selectedGoldRank ? selectedGoldRank.goldRankType : GoldRankType.None; }
            set
            {
                if (selectedGoldRankType == value)
                {
                    return;
                }

                if (!GoldRankManager.instance)
                {
                    return;
                }

                selectedGoldRank = GoldRankManager.instance.GetGoldRank(value);
            }
        }

        private GoldRank mSelectedGoldRank;

        [DataObservable]
        public GoldRank selectedGoldRank
        {
            get { return mSelectedGoldRank; }
            set
            {
                // Also republishes the type, so bindings to either property stay in step.
                if (!this.CheckUpdateData(ref mSelectedGoldRank, value))
                {
                    return;
                }

                this.UpdateData("selectedGoldRankType", selectedGoldRankType);
            }
        }

        public UIGoldRankList uiGoldRankList;
        public bool isDetailDialog;
        public List<UISceneGroup> uiSceneGroupList = new List<UISceneGroup>();
        /// <summary>
        /// Scratch list reused by RefreshSceneGroups.
        /// </summary>
        private List<Scene> mSceneList = new List<Scene>();

        protected override void Start()
        {
            base.Start();

            RefreshSceneGroups();

            StartCoroutine(ProcessUpdateTime());
        }

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            if (uiGoldRankList)
            {
                uiGoldRankList.ClearList();
            }
        }

        /// <summary>
        /// Fills the UI slots with the scene groups of the manager's scene, scene2 and scene3,
        /// skipping a group equal to the one just before it, and then deactivates every unused
        /// slot. Groups A, A, B put A in slot 0 and B in slot 1 and hide the rest. No slot is
        /// filled unless the selected contest can be joined.
        /// </summary>
        public void RefreshSceneGroups()
        {
            if (uiSceneGroupList.Count == 0)
            {
                return;
            }

            int activateCount = 0;
            if (selectedGoldRank && selectedGoldRank.canJoin)
            {
                var gmanager = GoldRankManager.instance;
                var scene1 = gmanager.scene;
                var scene2 = gmanager.scene2;
                var scene3 = gmanager.scene3;

                mSceneList.Clear();
                if (scene1)
                {
                    mSceneList.Add(scene1);
                }
                if (scene2)
                {
                    mSceneList.Add(scene2);
                }
                if (scene3)
                {
                    mSceneList.Add(scene3);
                }

                SceneGroup sceneGroup = SceneGroup.None;
                foreach (var scene in mSceneList)
                {
                    if (scene.sceneGroup != sceneGroup)
                    {
                        uiSceneGroupList[activateCount].sceneGroup = scene.sceneGroup;

                        ++activateCount;
                        // Stops once every slot is used.
                        if (activateCount >= uiSceneGroupList.Count)
                        {
                            break;
                        }
                    }
                    sceneGroup = scene.sceneGroup;
                }
            }

            for (var i = activateCount; i < uiSceneGroupList.Count; i++)
            {
                if (!uiSceneGroupList[i])
                {
                    continue;
                }

                uiSceneGroupList[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Opens nothing when the manager has no reward group for its scene.
        /// </summary>
        public void OnClickShowReward()
        {
            var rewards = GoldRankManager.instance.GetRewards();
            if (rewards == null)
            {
                return;
            }

            // Reward dialog
            var uiRewards = DialogManager.instance.OpenDialog<UIDlgGoldRankReward>("GoldRankReward");
            uiRewards.selectedGoldRankType = selectedGoldRankType;
            uiRewards.rewards = rewards;
        }

        /// <summary>
        /// Each tournament button opens the detail dialog preset to its own contest type.
        /// </summary>
        public void OnClickHuntingTournament()
        {
            // Detail dialog
            var uiTournamentDetail = DialogManager.instance.OpenDialog<UIDlgGoldRank>("Tournament.Detail");
            uiTournamentDetail.selectedGoldRankType = GoldRankType.Hunting;
        }

        public void OnClickPKTournament()
        {
            // Detail dialog
            var uiTournamentDetail = DialogManager.instance.OpenDialog<UIDlgGoldRank>("Tournament.Detail");
            uiTournamentDetail.selectedGoldRankType = GoldRankType.PK;
        }

        public void OnClickHuntingPKTournament()
        {
            // Detail dialog
            var uiTournamentDetail = DialogManager.instance.OpenDialog<UIDlgGoldRank>("Tournament.Detail");
            uiTournamentDetail.selectedGoldRankType = GoldRankType.Hunting_PK;
        }

        IEnumerator ProcessUpdateTime()
        {
            while (true)
            {
                if (D.selfCharacter && GoldRankManager.instance)
                {
                    if (isDetailDialog)
                    {
                        if (D.selfCharacter.isPlayingGoldRank)
                        {
                            CloseDialog();
                            yield break;
                        }
                    }
                    else
                    {
                        // During play or with a reward pending, the selection follows the
                        // manager's current contest; otherwise it is cleared.
                        selectedGoldRankType = D.selfCharacter.isPlayingGoldRank || GoldRankManager.instance.hasReward
                            ? GoldRankManager.instance.currentGoldRank.goldRankType
                            : GoldRankType.None;
                    }

                    if (selectedGoldRank)
                    {
                        selectedGoldRank.UpdateAllData();
                        selectedGoldRank.UpdateData();
                    }
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Dialog test that calls ToMyRank on the list and then waits one second.
        /// </summary>
        public override IEnumerator ProcessDialogTest()
        {
            if (uiGoldRankList)
            {
                uiGoldRankList.ToMyRank();
            }

            yield return UnityUtil.WaitForSeconds(1f, true);
        }
    }
}
