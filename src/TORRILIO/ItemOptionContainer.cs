/*
 * Holds one item's option values as float properties keyed by the Factor enum, so callers can read
 * or write any option either by property name or through GetValue and SetValue with a Factor. Each
 * property keeps its value in a private field that Unity serializes. JSON goes through the public
 * properties instead, so every JSON write passes through UpdateValue with the property's name.
 * GetValue and SetValue map each supported Factor to the matching property. A Factor that has no
 * property here falls to a default branch that logs an error.
 */
using System;
using System.ComponentModel;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;
using TORRILIO;
using Newtonsoft.Json;


namespace TORRILIO
{
	/// <summary>
	/// MemberSerialization.OptIn makes Json.NET serialize only members marked JsonProperty. In this
	/// class those are the option properties, not the static delegates. Serializable, together with
	/// the SerializeField fields below, lets Unity store the same data through the private backing
	/// fields.
	/// </summary>
	[Serializable, JsonObject(MemberSerialization.OptIn)]
	public class ItemOptionContainer : ValueContainerEnum_NM<Factor>, IFactorContainer
	{
        /// <summary>
        /// A single static instance is built from this type and shared by every
        /// ItemOptionContainer. Because the delegates override returns this field, all instances
        /// see the same delegate set.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(ItemOptionContainer));

        /// <summary>
        /// Points the base class at the shared static delegate set rather than at a per-instance
        /// copy.
        /// </summary>
        public override EnumDelegates<object, float, Factor> delegates
        {
            get { return _delegates; }
        }

        /// <summary>
        /// Unity serializes this private backing field directly, which bypasses the property
        /// setter. Json.NET goes through Luck instead, because of OptIn.
        /// </summary>
        [SerializeField]
        float _Luck;
        /// <summary>
        /// With DefaultValueHandling.Ignore and DefaultValue(0.0f), a Luck of exactly 0 is left out
        /// of the JSON on write. A missing key on read leaves the field at its current value. The
        /// same pairing repeats on every option below, so an all-zero container serializes to an
        /// empty object.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float Luck
        {
            get { return _Luck; }
            // The string passed to UpdateValue must match the property name, and each setter below
            // repeats this pattern. If a property is renamed without updating its string,
            // observers will receive the old name. The boolean that UpdateValue returns is not
            // used by any setter in this class.
            set { this.UpdateValue(ref _Luck, value, "Luck"); }
        }
        [SerializeField]
        float _EXPBonus;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float EXPBonus
        {
            get { return _EXPBonus; }
            set { this.UpdateValue(ref _EXPBonus, value, "EXPBonus"); }
        }
        [SerializeField]
        float _MaxHP;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float MaxHP
        {
            get { return _MaxHP; }
            // This MaxHP is the item's option value only. LevelContainer keeps its own separate
            // MaxHP field, and the two are not linked in this class.
            set { this.UpdateValue(ref _MaxHP, value, "MaxHP"); }
        }
        [SerializeField]
        float _AttackSpeed;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float AttackSpeed
        {
            get { return _AttackSpeed; }
            set { this.UpdateValue(ref _AttackSpeed, value, "AttackSpeed"); }
        }
        [SerializeField]
        float _Accuracy;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float Accuracy
        {
            get { return _Accuracy; }
            set { this.UpdateValue(ref _Accuracy, value, "Accuracy"); }
        }
        [SerializeField]
        float _Agility;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float Agility
        {
            get { return _Agility; }
            set { this.UpdateValue(ref _Agility, value, "Agility"); }
        }
        [SerializeField]
        float _HitRate;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float HitRate
        {
            get { return _HitRate; }
            set { this.UpdateValue(ref _HitRate, value, "HitRate"); }
        }
        [SerializeField]
        float _CriticalRate;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float CriticalRate
        {
            get { return _CriticalRate; }
            set { this.UpdateValue(ref _CriticalRate, value, "CriticalRate"); }
        }
        [SerializeField]
        float _CriticalHit;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float CriticalHit
        {
            get { return _CriticalHit; }
            set { this.UpdateValue(ref _CriticalHit, value, "CriticalHit"); }
        }
        [SerializeField]
        float _MonsterSight;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float MonsterSight
        {
            get { return _MonsterSight; }
            set { this.UpdateValue(ref _MonsterSight, value, "MonsterSight"); }
        }
        [SerializeField]
        float _DebuffDefense;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float DebuffDefense
        {
            get { return _DebuffDefense; }
            set { this.UpdateValue(ref _DebuffDefense, value, "DebuffDefense"); }
        }
        [SerializeField]
        float _PhysicalDamage;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PhysicalDamage
        {
            get { return _PhysicalDamage; }
            set { this.UpdateValue(ref _PhysicalDamage, value, "PhysicalDamage"); }
        }
        [SerializeField]
        float _PhysicalDefense;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PhysicalDefense
        {
            get { return _PhysicalDefense; }
            set { this.UpdateValue(ref _PhysicalDefense, value, "PhysicalDefense"); }
        }
        [SerializeField]
        float _MagicalDamage;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float MagicalDamage
        {
            get { return _MagicalDamage; }
            set { this.UpdateValue(ref _MagicalDamage, value, "MagicalDamage"); }
        }
        [SerializeField]
        float _MagicalDefense;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float MagicalDefense
        {
            get { return _MagicalDefense; }
            set { this.UpdateValue(ref _MagicalDefense, value, "MagicalDefense"); }
        }
        /// <summary>
        /// Like every option here, PotionCount is a float, and nothing in this class rounds it. Any
        /// integer meaning has to be applied by whoever reads it.
        /// </summary>
        [SerializeField]
        float _PotionCount;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PotionCount
        {
            get { return _PotionCount; }
            set { this.UpdateValue(ref _PotionCount, value, "PotionCount"); }
        }
        [SerializeField]
        float _HuntingBagSlot;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float HuntingBagSlot
        {
            get { return _HuntingBagSlot; }
            set { this.UpdateValue(ref _HuntingBagSlot, value, "HuntingBagSlot"); }
        }
        [SerializeField]
        float _PotionPoint;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PotionPoint
        {
            get { return _PotionPoint; }
            set { this.UpdateValue(ref _PotionPoint, value, "PotionPoint"); }
        }
        [SerializeField]
        float _PotionPrice;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PotionPrice
        {
            get { return _PotionPrice; }
            set { this.UpdateValue(ref _PotionPrice, value, "PotionPrice"); }
        }
        [SerializeField]
        float _PetHungerSpeed;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PetHungerSpeed
        {
            get { return _PetHungerSpeed; }
            set { this.UpdateValue(ref _PetHungerSpeed, value, "PetHungerSpeed"); }
        }
        [SerializeField]
        float _MaxPKRate;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float MaxPKRate
        {
            get { return _MaxPKRate; }
            set { this.UpdateValue(ref _MaxPKRate, value, "MaxPKRate"); }
        }
        [SerializeField]
        float _HotTimeBonus;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float HotTimeBonus
        {
            get { return _HotTimeBonus; }
            set { this.UpdateValue(ref _HotTimeBonus, value, "HotTimeBonus"); }
        }
        [SerializeField]
        float _GoldDrop;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float GoldDrop
        {
            get { return _GoldDrop; }
            set { this.UpdateValue(ref _GoldDrop, value, "GoldDrop"); }
        }
        [SerializeField]
        float _CoolTime;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float CoolTime
        {
            get { return _CoolTime; }
            set { this.UpdateValue(ref _CoolTime, value, "CoolTime"); }
        }
        [SerializeField]
        float _Stun;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float Stun
        {
            get { return _Stun; }
            set { this.UpdateValue(ref _Stun, value, "Stun"); }
        }
        [SerializeField]
        float _PowerHit;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float PowerHit
        {
            get { return _PowerHit; }
            set { this.UpdateValue(ref _PowerHit, value, "PowerHit"); }
        }
        [SerializeField]
        float _EntranceTicket;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0f), DataObservable]public float EntranceTicket
        {
            get { return _EntranceTicket; }
            // EntranceTicket is the last option and has a matching case in both GetValue and
            // SetValue. Any new option needs a field, a property, and a case in each switch, or it
            // will hit the default branches.
            set { this.UpdateValue(ref _EntranceTicket, value, "EntranceTicket"); }
        }
        

		/// <summary>
		/// Returns the property that matches the Factor. For example, GetValue(Factor.Stun) returns
		/// Stun. The getter just returns the backing field, so reading has no side effects.
		/// </summary>
		public override float GetValue( Factor enumValue )
		{
            // Factors used by other containers, such as Level, MaxMP, EXP or MoveSpeed, have no
            // case here.
            switch (enumValue)
            {
                    case Factor.Luck:
                    return Luck;
                    case Factor.EXPBonus:
                    return EXPBonus;
                    case Factor.MaxHP:
                    return MaxHP;
                    case Factor.AttackSpeed:
                    return AttackSpeed;
                    case Factor.Accuracy:
                    return Accuracy;
                    case Factor.Agility:
                    return Agility;
                    case Factor.HitRate:
                    return HitRate;
                    case Factor.CriticalRate:
                    return CriticalRate;
                    case Factor.CriticalHit:
                    return CriticalHit;
                    case Factor.MonsterSight:
                    return MonsterSight;
                    case Factor.DebuffDefense:
                    return DebuffDefense;
                    case Factor.PhysicalDamage:
                    return PhysicalDamage;
                    case Factor.PhysicalDefense:
                    return PhysicalDefense;
                    case Factor.MagicalDamage:
                    return MagicalDamage;
                    case Factor.MagicalDefense:
                    return MagicalDefense;
                    case Factor.PotionCount:
                    return PotionCount;
                    case Factor.HuntingBagSlot:
                    return HuntingBagSlot;
                    case Factor.PotionPoint:
                    return PotionPoint;
                    case Factor.PotionPrice:
                    return PotionPrice;
                    case Factor.PetHungerSpeed:
                    return PetHungerSpeed;
                    case Factor.MaxPKRate:
                    return MaxPKRate;
                    case Factor.HotTimeBonus:
                    return HotTimeBonus;
                    case Factor.GoldDrop:
                    return GoldDrop;
                    case Factor.CoolTime:
                    return CoolTime;
                    case Factor.Stun:
                    return Stun;
                    case Factor.PowerHit:
                    return PowerHit;
                    case Factor.EntranceTicket:
                    return EntranceTicket;
                // For example, GetValue(Factor.MaxMP) lands here. It logs the factor's name and
                // returns 0, which cannot be told apart from an option that really is 0.
                default :
                    LogMon.LogError("ItemOptionContainer.GetValue() error : has no value("+enumValue.ToString()+") !!!");
                    return 0;
            }
		}

		/// <summary>
		/// Writes through the matching property, so a SetValue call triggers the same UpdateValue
		/// notification as a direct property assignment.
		/// </summary>
		public override void SetValue( Factor enumValue , float value )
		{
            switch (enumValue)
            {
                    case Factor.Luck:
                    Luck = value;
                    break;
                    case Factor.EXPBonus:
                    EXPBonus = value;
                    break;
                    case Factor.MaxHP:
                    MaxHP = value;
                    break;
                    case Factor.AttackSpeed:
                    AttackSpeed = value;
                    break;
                    case Factor.Accuracy:
                    Accuracy = value;
                    break;
                    case Factor.Agility:
                    Agility = value;
                    break;
                    case Factor.HitRate:
                    HitRate = value;
                    break;
                    case Factor.CriticalRate:
                    CriticalRate = value;
                    break;
                    case Factor.CriticalHit:
                    CriticalHit = value;
                    break;
                    case Factor.MonsterSight:
                    MonsterSight = value;
                    break;
                    case Factor.DebuffDefense:
                    DebuffDefense = value;
                    break;
                    case Factor.PhysicalDamage:
                    PhysicalDamage = value;
                    break;
                    case Factor.PhysicalDefense:
                    PhysicalDefense = value;
                    break;
                    case Factor.MagicalDamage:
                    MagicalDamage = value;
                    break;
                    case Factor.MagicalDefense:
                    MagicalDefense = value;
                    break;
                    case Factor.PotionCount:
                    PotionCount = value;
                    break;
                    case Factor.HuntingBagSlot:
                    HuntingBagSlot = value;
                    break;
                    case Factor.PotionPoint:
                    PotionPoint = value;
                    break;
                    case Factor.PotionPrice:
                    PotionPrice = value;
                    break;
                    case Factor.PetHungerSpeed:
                    PetHungerSpeed = value;
                    break;
                    case Factor.MaxPKRate:
                    MaxPKRate = value;
                    break;
                    case Factor.HotTimeBonus:
                    HotTimeBonus = value;
                    break;
                    case Factor.GoldDrop:
                    GoldDrop = value;
                    break;
                    case Factor.CoolTime:
                    CoolTime = value;
                    break;
                    case Factor.Stun:
                    Stun = value;
                    break;
                    case Factor.PowerHit:
                    PowerHit = value;
                    break;
                    case Factor.EntranceTicket:
                    EntranceTicket = value;
                    break;
                // A factor with no case here is logged and ignored. No field changes, so
                // SetValue(Factor.MaxMP, 5) leaves the container untouched.
                default:
                    LogMon.LogError("ItemOptionContainer.SetValue() error : has no value("+enumValue.ToString()+") !!!");
                    break;
            }
		}
            
        /// <summary>
        /// No extra work after deserialization, since the base implementation is all that runs.
        /// Values read from JSON have already passed through the property setters by this point.
        /// </summary>
        public override void OnDeserialized()
        {
            base.OnDeserialized ();
        }
	}
}
