/*
 * Holds nine float stats for a pet's rare skill and exposes them both as properties and by Factor
 * key. The class opts in to Json.NET serialization, and each property is marked JsonProperty with
 * DefaultValueHandling.Ignore and a default of 0, so a stat left at 0 is left out of the written
 * JSON. Setters go through UpdateValue on their serialized backing fields, and EntranceTicket
 * stores the absolute value. GetValue and SetValue switch over the nine keys; any other key is
 * logged, and then 0 is returned or the write is dropped.
 */
using NorneFen.GDK;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PetRareSkillValueContainer : ValueContainerEnum_NM<Factor>, IFactorContainer, IValueContainerBase, IObjectContainerEnumBase<float>, IObjectContainerBase, IDataContainer
    {
        /// <summary>
        /// With MemberSerialization.OptIn, only members carrying JsonProperty are written, so a new
        /// stat needs this attribute or it will not appear in the JSON.
        /// </summary>
        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float GoldDrop { get { return _GoldDrop; } set { this.UpdateValue(ref _GoldDrop, value); } }
        [SerializeField]
        private float _GoldDrop;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float PotionPoint { get { return _PotionPoint; } set { this.UpdateValue(ref _PotionPoint, value); } }
        [SerializeField]
        private float _PotionPoint;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float PotionPrice { get { return _PotionPrice; } set { this.UpdateValue(ref _PotionPrice, value); } }
        [SerializeField]
        private float _PotionPrice;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float CoolTime { get { return _CoolTime; } set { this.UpdateValue(ref _CoolTime, value); } }
        [SerializeField]
        private float _CoolTime;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float DebuffDefense { get { return _DebuffDefense; } set { this.UpdateValue(ref _DebuffDefense, value); } }
        [SerializeField]
        private float _DebuffDefense;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float Stun { get { return _Stun; } set { this.UpdateValue(ref _Stun, value); } }
        [SerializeField]
        private float _Stun;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float PowerHit { get { return _PowerHit; } set { this.UpdateValue(ref _PowerHit, value); } }
        [SerializeField]
        private float _PowerHit;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float EntranceTicket
        {
            get { return _EntranceTicket; }
            // Negative input is flipped before storing, e.g. setting -3 stores 3, so this setter
            // never keeps a negative value; SetValue(Factor.EntranceTicket, ...) takes the same
            // path.
            set { this.UpdateValue(ref _EntranceTicket, Mathf.Abs(value)); }
        }
        [SerializeField]
        private float _EntranceTicket;

        [DataObservable, JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        public float Heal { get { return _Heal; } set { this.UpdateValue(ref _Heal, value); } }
        [SerializeField]
        private float _Heal;

        /// <summary>
        /// One FactorDelegates per container type, shared across instances and returned by
        /// delegates.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(PetRareSkillValueContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }

        /// <summary>
        /// Maps a Factor to its property; the cases must stay in step with SetValue so each key
        /// reads back what was written to it.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.GoldDrop: return GoldDrop;
                case Factor.PotionPoint: return PotionPoint;
                case Factor.PotionPrice: return PotionPrice;
                case Factor.CoolTime: return CoolTime;
                case Factor.DebuffDefense: return DebuffDefense;
                case Factor.Stun: return Stun;
                case Factor.PowerHit: return PowerHit;
                case Factor.EntranceTicket: return EntranceTicket;
                case Factor.Heal: return Heal;
                // Keys that belong to other containers, e.g. Factor.MaxHP, are not held here: an
                // error is logged and 0 is returned.
                default:
                    LogMon.LogError("PetRareSkillValueContainer.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    return 0;
            }
        }


        /// <summary>
        /// Writes go through the properties rather than the backing fields, so UpdateValue and the
        /// EntranceTicket absolute-value rule both apply.
        /// </summary>
        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.GoldDrop: GoldDrop = value; break;
                case Factor.PotionPoint: PotionPoint = value; break;
                case Factor.PotionPrice: PotionPrice = value; break;
                case Factor.CoolTime: CoolTime = value; break;
                case Factor.DebuffDefense: DebuffDefense = value; break;
                case Factor.Stun: Stun = value; break;
                case Factor.PowerHit: PowerHit = value; break;
                case Factor.EntranceTicket: EntranceTicket = value; break;
                case Factor.Heal: Heal = value; break;
                // An unknown key is logged and the value discarded; nothing is stored.
                default:
                    LogMon.LogError("PetRareSkillValueContainer.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    break;
            }
        }
    }
}
