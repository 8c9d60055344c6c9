/*
 * Dialog for viewing and upgrading a scene's dungeon office factors. Awake builds one factor
 * widget per factor from a template and subscribes to their clicks; a click sets the factor shown
 * in the shared detail widget, and RefreshFactor marks the matching widget as selected. On scene
 * change it loads the local character's record for the scene without creating one. In Scene mode
 * it lists the distinct non-currency items the factor widgets require in a reused pool of shortcut
 * slots, and a successful upgrade plays an animation that blocks further upgrades until it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.Network;

namespace TORRILIO {
    public class UIDlgDungeonOffice : UIDlgScene {
        [NorneFen.DataObservable]
        public DungeonOffice.UpgradeData upgradeData;
        public UIDungeonOfficeFactor uiFactorTemplate;
        public UIDungeonOfficeFactor uiFactorDetail;
        public ItemShortcutSlot itemShortcutSlotTemplate;
        public Animation animationUpgrade;
        [NorneFen.EditorButton("AddMonsterPoint")]
        public bool addMonsterPoint;
        [NorneFen.EditorButton("TestLevelUp")]
        public bool testLevelUp;
        [NorneFen.EditorButton("TestLevelDown")]
        public bool testLevelDown;
        private List<UIDungeonOfficeFactor> mUiFactors = new List<UIDungeonOfficeFactor>();
        private List<ItemShortcutSlot> mItemShortcutSlots = new List<ItemShortcutSlot>();
        private HashSet<Item> mRequiredItems = new HashSet<Item>();

        [NorneFen.DataObservable]
        public bool isPlayingAnimation {
            get {
                // True only while the animation component is assigned and playing; OnClickUpgrade
                // does nothing while this holds.
                return animationUpgrade && animationUpgrade.isPlaying;
            }
        }

        #region Editor

        /// <summary>
        /// Adds 1000 kills; for a non-negative count that crosses exactly ten whole hundreds, so
        /// the scene gains ten monster points.
        /// </summary>
        public void AddMonsterPoint() {
            if (scene) {
                D.selfCharacter.dungeonOffice.AddMonsterKillCount(scene.templateId, 1000);
            }
        }

        public void TestLevelUp() {
            uiFactorDetail.TestLevelUp();
            if (animationUpgrade) {
                StartCoroutine(ProcessAnimationUpgrade());
            }
        }

        public void TestLevelDown() {
            uiFactorDetail.TestLevelDown();
        }

        #endregion

        #region UIWindow

        /// <summary>
        /// The animation object starts hidden and is shown only when an upgrade animation plays.
        /// </summary>
        protected override void Awake() {
            if (animationUpgrade) {
                animationUpgrade.gameObject.SetActive(false);
            }

            // availableGroups is refilled from the manager's scene groups before base.Awake runs.
            availableGroups.Clear();
            foreach (var group in ManagerBase<DungeonOfficeManager>.instance.availableSceneGroups) {
                availableGroups.Add(group);
            }

            base.Awake();

            if (itemShortcutSlotTemplate) {
                itemShortcutSlotTemplate.gameObject.SetActive(false);
            }

            if (uiFactorTemplate) {
                // Creates one widget per factor from MimicTime through HotTimeScroll, each wired
                // to OnClickFactor, then hides the template. Without a template no widgets exist
                // and the factor list stays empty.
                for (int cnt = (int)DungeonOfficeFactor.MimicTime; cnt <= (int)DungeonOfficeFactor.HotTimeScroll; cnt++) {
                    var uiFactor = NorneFen.Util.Generic.Instantiate(uiFactorTemplate);
                    uiFactor.factor = (DungeonOfficeFactor)cnt;
                    uiFactor.onClick.Add(OnClickFactor);
                    mUiFactors.Add(uiFactor);
                }
                uiFactorTemplate.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            // Unsubscribes each widget that still exists, so its clicks no longer reach this
            // destroyed dialog.
            foreach (var uiFactor in mUiFactors) {
                if (uiFactor) {
                    uiFactor.onClick.Remove(OnClickFactor);
                }
            }
            mUiFactors.Clear();
        }

        protected override void OnChangeScene() {
            base.OnChangeScene();

            // add is false, so viewing a scene without a record shows null data instead of
            // creating one.
            upgradeData = D.selfCharacter && scene ? D.selfCharacter.dungeonOffice.GetUpgradeData(scene.templateId, false) : null;
            foreach (var uiFactor in mUiFactors) {
                uiFactor.scene = scene;
            }
            uiFactorDetail.scene = scene;
            // Keeps the selected factor across scene changes and falls back to MimicTime only when
            // none is chosen.
            if (uiFactorDetail.factor == DungeonOfficeFactor.None) {
                uiFactorDetail.factor = DungeonOfficeFactor.MimicTime;
            }
            RefreshFactor();
            this.UpdateData("upgradeData", upgradeData);
        }

        protected override void OnChangeMode() {
            base.OnChangeMode();

            RefreshItemSlots();
        }

        public void OnClickFactor(UIDungeonOfficeFactor uiFactor) {
            // A null widget clears the selection to None.
            uiFactorDetail.factor = uiFactor ? uiFactor.factor : DungeonOfficeFactor.None;
            uiFactorDetail.scene = uiFactor ? uiFactor.scene : null;
            RefreshFactor();
        }

        public void RefreshFactor() {
            foreach (var uiFactor in mUiFactors) {
                uiFactor.isSelected = uiFactor.factor == uiFactorDetail.factor;
            }
        }

        public void RefreshFactors() {
        }

        /// <summary>
        /// Every slot is emptied and hidden first, so no slots show outside Scene mode. Slots are
        /// then filled in order from index 0, one per distinct required item, skipping widgets with
        /// no item and currency items; three widgets needing the same item give one slot.
        /// </summary>
        public void RefreshItemSlots() {
            foreach (var itemShortcutSlot in mItemShortcutSlots) {
                itemShortcutSlot.itemBag = null;
                itemShortcutSlot.gameObject.SetActive(false);
            }

            if(mode != Mode.Scene) {
                return;
            }

            mRequiredItems.Clear();
            int index = 0;
            foreach (var uiFactor in mUiFactors) {
                var requiredItem = uiFactor.requiredItem;
                if(!requiredItem) {
                    continue;
                }
                if(requiredItem is ItemCurrency) {
                    continue;
                }
                if (mRequiredItems.Contains(requiredItem)) {
                    continue;
                }
                mRequiredItems.Add(requiredItem);
                var itemShortcutSlot = AddRequiredItem(requiredItem, index++);
                itemShortcutSlot.itemBag = D.selfCharacter.itemInventory;
                itemShortcutSlot.itemShortcut.templateGuid = requiredItem.templateId;
            }
        }

        /// <summary>
        /// Grows the pool by instantiating the template until the index exists, then shows and
        /// returns that slot.
        /// </summary>
        private ItemShortcutSlot AddRequiredItem(Item item, int index) {
            while (index >= mItemShortcutSlots.Count) {
                var itemShortcutSlot = NorneFen.Util.Generic.Instantiate(itemShortcutSlotTemplate);
                mItemShortcutSlots.Add(itemShortcutSlot);
            }
            mItemShortcutSlots[index].gameObject.SetActive(true);
            return mItemShortcutSlots[index];
        }

        #endregion

        public void OnClickUpgrade() {
            if (isPlayingAnimation) {
                return;
            }
            if (uiFactorDetail && uiFactorDetail.Upgrade()) {
                if (animationUpgrade) {
                    StartCoroutine(ProcessAnimationUpgrade());
                }
            }
        }

        /// <summary>
        /// Publishes isPlayingAnimation when play starts and again once polling each frame sees it
        /// stop; the animation object stays active afterwards.
        /// </summary>
        private IEnumerator ProcessAnimationUpgrade() {
            animationUpgrade.gameObject.SetActive(true);
            animationUpgrade.Rewind();
            animationUpgrade.Play();
            this.UpdateData("isPlayingAnimation", isPlayingAnimation);
            while (isPlayingAnimation) {
                yield return null;
            }
            this.UpdateData("isPlayingAnimation", isPlayingAnimation);
        }
    }
}
