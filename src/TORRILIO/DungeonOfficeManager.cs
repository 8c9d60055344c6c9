/*
 * Holds the configured upgrade tables and the scene groups where the dungeon office applies, and
 * maps a factor and level to an effect value. Items in upgradeItems are indexed by factor in a
 * dictionary built on the first lookup, and GetUpgradeValue finds the item and reads its value
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Util;
using NorneFen.Network;

namespace TORRILIO {
    public class DungeonOfficeManager : ManagerBase<DungeonOfficeManager> {
        #region Class

        /// <summary>
        /// 업그레이드 정보
        /// </summary>
        [System.Serializable]
        public class UpgradeItem : NorneFen.IDataContainer {
            public DungeonOfficeFactor factor;
            [NorneFen.DataObservable]
            public Sprite spriteEnabled;
            [NorneFen.DataObservable]
            public Sprite spriteDisabled;
            public List<float> valueList = new List<float>();

            /// <summary>
            /// The factor name forms the localization key "DungeonOffice/Item/&lt;factor&gt;/" plus
            /// a suffix for each text property here; without a LocalizationManager each gives an
            /// empty string.
            /// </summary>
            [NorneFen.DataObservable]
            public string itemName {
                get {
                    return LocalizationManager.instance ? LocalizationManager.instance.Get(NorneFen.StringBuilderExtensions.Concat("DungeonOffice/Item/", factor.ToString(), "/Name")) : string.Empty;
                }
            }
            [NorneFen.DataObservable]
            public string itemNameShort {
                get {
                    return LocalizationManager.instance ? LocalizationManager.instance.Get(NorneFen.StringBuilderExtensions.Concat("DungeonOffice/Item/", factor.ToString(), "/NameShort")) : string.Empty;
                }
            }
            [NorneFen.DataObservable]
            public string itemDesc {
                get {
                    return LocalizationManager.instance ? LocalizationManager.instance.Get(NorneFen.StringBuilderExtensions.Concat("DungeonOffice/Item/", factor.ToString(), "/Desc")) : string.Empty;
                }
            }
            [NorneFen.DataObservable]
            public string factorDesc {
                get {
                    return LocalizationManager.instance ? LocalizationManager.instance.Get(NorneFen.StringBuilderExtensions.Concat("DungeonOffice/Item/", factor.ToString(), "/Factor")) : string.Empty;
                }
            }

            /// <summary>
            /// Each list entry is one level, so the highest level equals the entry count.
            /// </summary>
            public int maxLevel {
                get {
                    return valueList.Count;
                }
            }

            /// <summary>
            /// Level 0 or lower, or an empty list, gives 0; level N reads entry N-1, clamped to the
            /// last entry. With values 0.1, 0.2 and 0.3, level 2 gives 0.2 and level 5 gives 0.3.
            /// </summary>
            public float GetValue(int upgradeLevel) {
                if (valueList.Count == 0 || upgradeLevel <= 0) {
                    return 0f;
                }
                return valueList[Mathf.Clamp(upgradeLevel - 1, 0, valueList.Count - 1)];
            }
        }

        #endregion

        #region Variable

        public List<SceneGroup> availableSceneGroups = new List<SceneGroup>();
        public List<UpgradeItem> upgradeItems = new List<UpgradeItem>();

        /// <summary>
        /// Set by BuildDict; after the first build, later changes to upgradeItems show up in
        /// lookups only once BuildDict is called again.
        /// </summary>
        private bool mDictBuilt = false;

        #endregion

        #region Dictionary

        private Dictionary<DungeonOfficeFactor, UpgradeItem> mUpgradeItemsDict = new Dictionary<DungeonOfficeFactor, UpgradeItem>();

        public void BuildDict() {
            mDictBuilt = true;
            mUpgradeItemsDict.Clear();
            foreach (var node in upgradeItems) {
                // Dictionary.Add throws if two items share a factor.
                mUpgradeItemsDict.Add(node.factor, node);
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// False for a null scene; otherwise true when the scene's group is listed in
        /// availableSceneGroups.
        /// </summary>
        public bool IsAvaliableScene(Scene scene) {
            return scene && availableSceneGroups.Contains(scene.sceneGroup);
        }

        public UpgradeItem GetUpgradeItem(DungeonOfficeFactor factor) {
            if (!mDictBuilt) {
                BuildDict();
            }
            UpgradeItem upgradeItem;
            if (!mUpgradeItemsDict.TryGetValue(factor, out upgradeItem)) {
                return null;
            }
            return upgradeItem;
        }

        /// <summary>
        /// Unknown factors give 0.
        /// </summary>
        public float GetUpgradeValue(DungeonOfficeFactor factor, int upgradeLevel) {
            var upgradeItem = GetUpgradeItem(factor);
            if (upgradeItem == null) {
                return 0f;
            }
            return upgradeItem.GetValue(upgradeLevel);
        }

        #endregion
    }
}
