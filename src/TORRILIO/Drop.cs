/*
 * Holds one drop event: the item, scene, dropper and picker, plus multipliers from hot time,
 * dungeon office upgrades, level-difference penalty and luck. Setup combines these into a
 * drop-rate scale, a count scale and a flat count bonus, which CalcDropRate and CalcDropCount then
 * apply, so Setup must be called first. Setup starts with Clear, which resets every scale to 1 and
 * every bonus to 0. For JSON it writes debug strings for the item, dropper and picker along with
 * the factor fields, and ToString uses that output. Because Drop is a struct, calling Setup on a
 * copy leaves the original unchanged.
 */
using UnityEngine;
using NorneFen.Network;
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using Newtonsoft.Json;

namespace TORRILIO
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Drop
    {
        [JsonProperty]
        public string itemInfo                          => this.item ? this.item.debugInfo : string.Empty;
        public Item item;

        public Scene scene;

        [JsonProperty]
        public string dropperInfo                       => this.dropper ? this.dropper.debugInfo : string.Empty;
        public Character dropper;

        [JsonProperty]
        public string pickerInfo                        => this.picker ? this.picker.debugInfo : string.Empty;
        public Character picker;

        [JsonProperty]
        public float dropScale;

        [JsonProperty]
        public float countScale;

        [JsonProperty]
        public int countBonus;

        [JsonProperty]
        public float hotTime_DropScale;

        [JsonProperty]
        public float hotTime_CountScale;


        [JsonProperty]
        public float dungeonOffice_DropScale;

        [JsonProperty]
        public float dungeonOffice_HotTime_DropScale;

        [JsonProperty]
        public float dungeonOffice_HotTime_CountScale;

        [JsonProperty]
        public float dungeonOffice_GoldRank_CountScale;


        [JsonProperty]
        public float dungeonLevel_Penalty_DropScale;

        [JsonProperty]
        public float dungeonLevel_Penalty_CountScale;

        [JsonProperty]
        public float luck_DropScale;

        /// <summary>
        /// Truncated from the picker's GoldDrop factor, and copied into countBonus.
        /// </summary>
        [JsonProperty]
        public int factor_GoldDrop;

        [JsonProperty]
        public float factor_HotTime_DropScale;

        [JsonProperty]
        public float factor_HotTime_CountScale;

        public bool isGold => this.item && this.item.isGold;
        public bool isDropperPlayer => this.dropper && this.dropper.isPlayer;
        public override string ToString()
        {
            return JsonDotNetHelper.ToJson(this, null, true);
        }

        public void Clear()
        {
            this.item = null;
            this.dropper = null;
            this.picker = null;

            this.dropScale = 1;
            this.countScale = 1;
            this.countBonus = 0;

            this.hotTime_DropScale = 1;
            this.hotTime_CountScale = 1;

            this.dungeonOffice_DropScale = 1;
            this.dungeonOffice_HotTime_DropScale = 1;
            this.dungeonOffice_HotTime_CountScale = 1;
            this.dungeonOffice_GoldRank_CountScale = 1;

            this.dungeonLevel_Penalty_DropScale = 1f;
            this.dungeonLevel_Penalty_CountScale = 1f;

            this.luck_DropScale = 1f;

            this.factor_GoldDrop = 0;
            this.factor_HotTime_DropScale = 1;
            this.factor_HotTime_CountScale = 1;
        }

        /// <summary>
        /// Needs the picker and item already assigned, so Setup calls it after assigning them. Each
        /// upgrade value is added onto the neutral 1. Neck, rings and belt use the accessory
        /// factor, Pet and Rune get nothing, and other equipment uses the equipment factor. The
        /// hot-time and gold-rank bonuses apply only to drops from non-player droppers.
        /// </summary>
        public void SetupDungeonOffice()
        {
            if (!this.picker)
                return;

            var upgradeValue = this.picker.dungeonOffice.upgradeValue;

            ItemEquipment equipment = this.item as ItemEquipment;
            if (equipment)
            {
                switch(equipment.equipSlot)
                {
                    case EquipSlot.Neck:
                    case EquipSlot.Ring1:
                    case EquipSlot.Ring2:
                    case EquipSlot.Belt:
                        this.dungeonOffice_DropScale += upgradeValue.GetValue(DungeonOfficeFactor.DropAccessory);
                        break;
                    case EquipSlot.Pet:
                    case EquipSlot.Rune:
                        break;
                    default:
                        this.dungeonOffice_DropScale += upgradeValue.GetValue(DungeonOfficeFactor.DropEquipment);
                        break;
                }
            }
            

            if (this.isDropperPlayer == false && this.picker.isPlayingHotTime)
            {
                if (this.isGold)
                    this.dungeonOffice_HotTime_CountScale += upgradeValue.GetValue(DungeonOfficeFactor.HotTimeGold);
                else if (this.item.isEnchantScroll)
                    this.dungeonOffice_HotTime_DropScale += upgradeValue.GetValue(DungeonOfficeFactor.HotTimeScroll);
            }

            if (this.picker.isPlayingGoldRank && this.isGold)
            {
                switch(this.picker.goldRankType)
                {
                    case GoldRankType.Hunting:
                    case GoldRankType.Hunting_PK:
                        if (this.isDropperPlayer == false)
                        {
                            this.dungeonOffice_GoldRank_CountScale += upgradeValue.GetValue(DungeonOfficeFactor.GoldRank);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Hot-time bonus factors are added only when the item's hot-time rate is above 1, so the
        /// bonus strengthens only what hot time already boosts. Luck adds Luck/100, so 25 gives
        /// 1.25. The level penalty applies only to the self player in scenes that allow it, and
        /// uses separate player and monster scales.
        /// </summary>
        public void Setup(Item item, Scene scene, Character dropper, Character picker)
        {
            Clear();

            this.item = item;
            this.scene = scene;
            this.dropper = dropper;
            this.picker = picker;

            if (picker)
            {
                if (this.isDropperPlayer == false && picker.isPlayingHotTime)
                {
                    this.hotTime_DropScale = item.hotTimeDropRateScale;
                    this.hotTime_CountScale = item.hotTimeDropCountScale;
                    
                    if (this.hotTime_CountScale > 1)
                        this.factor_HotTime_CountScale += picker.factorContainer.HotTimeBonus;

                    if (this.hotTime_DropScale > 1)
                        this.factor_HotTime_DropScale += picker.factorContainer.HotTimeBonus;
                }

                SetupDungeonOffice();


                this.luck_DropScale += picker.factorContainer.Luck / 100f;


                if (picker.isSelfPlayer && scene && scene.sceneOptions.allowDropRatePenalty)
                {
                    var scaler = SceneManager.instance.GetDropRateScaler(picker.dungeonLevel - scene.difficultyLevel);
                    if (scaler != null)
                    {
                        this.dungeonLevel_Penalty_DropScale = this.isDropperPlayer ? scaler.playerItemScale : scaler.monsterItemScale;
                        if (item.isGold)
                            this.dungeonLevel_Penalty_CountScale = this.isDropperPlayer ? scaler.playerGoldScale : scaler.monsterGoldScale;
                    }
                }

                if (this.isDropperPlayer == false && item.isGold)
                    this.factor_GoldDrop = (int)picker.factorContainer.GoldDrop;
            }

            

            // Example: hot time 2, hot-time factor 1.1, penalty 0.5, luck 1.25 and office factors
            // 1 give 1.375.
            this.dropScale = 
            this.hotTime_DropScale
            * this.factor_HotTime_DropScale
            * this.dungeonLevel_Penalty_DropScale
            * this.luck_DropScale
            * this.dungeonOffice_DropScale
            * this.dungeonOffice_HotTime_DropScale
            ;

            this.countScale  = 
            this.hotTime_CountScale 
            * this.factor_HotTime_CountScale
            * this.dungeonLevel_Penalty_CountScale
            * this.dungeonOffice_HotTime_CountScale
            * this.dungeonOffice_GoldRank_CountScale
            ;

            this.countBonus = this.factor_GoldDrop;
        }

        /// <summary>
        /// Returns 0 for an item not allowed in drops; with no item, the rate is still scaled.
        /// </summary>
        public float CalcDropRate(float dropRate)
        {
            if (this.item && this.item.itemUse.inDrop == false)
                return 0;

            return dropRate * this.dropScale;
        }

        /// <summary>
        /// Rounds up before adding the bonus: 3 at a scale of 1.5 gives 4.5, rounded to 5, and a
        /// bonus of 2 makes 7.
        /// </summary>
        public int CalcDropCount(int dropCount)
        {
            return Mathf.CeilToInt(dropCount * this.countScale) + this.countBonus;
        }
    }
}
