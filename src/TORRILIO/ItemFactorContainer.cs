using System;
using NorneFen.GDK;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    // IFactorContainer stands again, fuller, in FactorInterface.cs, which is built; this copy
    // is not.
#if EMPTY_FACTOR_INTERFACE_COPIES
    // the interface for factor container
    public interface IFactorContainer : IValueContainerEnum<Factor, float>
    {

    }
#endif

    /// <summary>
    /// Holds one float per supported Factor for an item. Each is kept in a private serialized field
    /// and exposed through a notifying property. Adding a Factor takes four edits: a field, a
    /// property, a GetValue case and a SetValue case. A missing case only shows up as a logged
    /// error at run time.
    /// </summary>
    public class ItemFactorContainer : ValueContainerEnum_M<Factor>, IFactorContainer
    {
        /// <summary>
        /// One delegate table is shared by every instance and built from this type when the class
        /// is first used. ItemEnchantFactor has its own table, built from its own type.
        /// </summary>
        public static FactorDelegates 			_delegates = new FactorDelegates(typeof(ItemFactorContainer));
        /// <summary>
        /// Returns the shared static table, so instances never hold their own copy.
        /// </summary>
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }
        
        /// <summary>
        /// The fields are private so that every write goes through a property setter and
        /// UpdateValue, while SerializeField still lets Unity save them. Assigning a field directly
        /// skips that setter.
        /// </summary>
        [SerializeField]
        private float _MoveSpeed;
        [SerializeField]
        private float _SightRange;
        [SerializeField]
        private float _Luck;
        [SerializeField]
        private float _MaxHP;
        [SerializeField]
        private float _HP;
        [SerializeField]
        private float _MaxMP;
        [SerializeField]
        private float _MP;
        [SerializeField]
        private float _AttackRange;
        [SerializeField]
        private float _AttackSpeed;
        [SerializeField]
        private float _MinDamage;
        [SerializeField]
        private float _Accuracy;
        [SerializeField]
        private float _Agility;
        [SerializeField]
        private float _CriticalRate;
        [SerializeField]
        private float _CriticalHit;
        [SerializeField]
        private float _HitRate;
        [SerializeField]
        private float _PKDamage;
        [SerializeField]
        private float _DebuffDefense;
        [SerializeField]
        private float _PhysicalDamage;
        [SerializeField]
        private float _PhysicalDefense;
        [SerializeField]
        private float _MagicalDamage;
        [SerializeField]
        private float _MagicalDefense;
        [SerializeField]
        private float _ParalysisRate;
        [SerializeField]
        private float _ParalysisDefense;
        [SerializeField]
        private float _PoisonDamage;
        [SerializeField]
        private float _PoisonDefense;
        [SerializeField]
        private float _PotionCount;
        [SerializeField]
        private float _PotionPoint;
        [SerializeField]
        private float _PotionPrice;
        [SerializeField]
        private float _HuntingBagSlot;
        [SerializeField]
        private float _EntranceTicket;
        [SerializeField]
        private float _GoldDrop;
        [SerializeField]
        private float _CoolTime;
        [SerializeField]
        private float _AutoSkill;
        [SerializeField]
        private float _Stun;
        [SerializeField]
        private float _StunDefense;
        [SerializeField]
        private float _PowerHit;

        /// <summary>
        /// Every setter passes its own property name as a string. Nothing checks the string against
        /// the name, so keep it in step when renaming a property.
        /// </summary>
        [DataObservable]
        public float MoveSpeed
        {
            get { return this._MoveSpeed; }
            set { this.UpdateValue(ref this._MoveSpeed, value, "MoveSpeed", true); }
        }
        [DataObservable]
        public float SightRange
        {
            get { return this._SightRange; }
            set { this.UpdateValue(ref this._SightRange, value, "SightRange", true); }
        }
        [DataObservable]
        public float Luck
        {
            get { return this._Luck; }
            set { this.UpdateValue(ref this._Luck, value, "Luck", true); }
        }
        [DataObservable]
        public float MaxHP
        {
            get { return this._MaxHP; }
            set { this.UpdateValue(ref this._MaxHP, value, "MaxHP", true); }
        }
        [DataObservable]
        public float HP
        {
            get { return this._HP; }
            set { this.UpdateValue(ref this._HP, value, "HP", true); }
        }
        [DataObservable]
        public float MaxMP
        {
            get { return this._MaxMP; }
            set { this.UpdateValue(ref this._MaxMP, value, "MaxMP", true); }
        }
        [DataObservable]
        public float MP
        {
            get { return this._MP; }
            set { this.UpdateValue(ref this._MP, value, "MP", true); }
        }
        [DataObservable]
        public float AttackRange
        {
            get { return this._AttackRange; }
            set { this.UpdateValue(ref this._AttackRange, value, "AttackRange", true); }
        }
        [DataObservable]
        public float AttackSpeed
        {
            get { return this._AttackSpeed; }
            set { this.UpdateValue(ref this._AttackSpeed, value, "AttackSpeed", true); }
        }
        [DataObservable]
        public float MinDamage
        {
            get { return this._MinDamage; }
            set { this.UpdateValue(ref this._MinDamage, value, "MinDamage", true); }
        }
        [DataObservable]
        public float Accuracy
        {
            get { return this._Accuracy; }
            set { this.UpdateValue(ref this._Accuracy, value, "Accuracy", true); }
        }
        [DataObservable]
        public float Agility
        {
            get { return this._Agility; }
            set { this.UpdateValue(ref this._Agility, value, "Agility", true); }
        }
        [DataObservable]
        public float CriticalRate
        {
            get { return this._CriticalRate; }
            set { this.UpdateValue(ref this._CriticalRate, value, "CriticalRate", true); }
        }
        [DataObservable]
        public float CriticalHit
        {
            get { return this._CriticalHit; }
            set { this.UpdateValue(ref this._CriticalHit, value, "CriticalHit", true); }
        }
        [DataObservable]
        public float HitRate
        {
            get { return this._HitRate; }
            set { this.UpdateValue(ref this._HitRate, value, "HitRate", true); }
        }
        [DataObservable]
        public float PKDamage
        {
            get { return this._PKDamage; }
            set { this.UpdateValue(ref this._PKDamage, value, "PKDamage", true); }
        }
        [DataObservable]
        public float DebuffDefense
        {
            get { return this._DebuffDefense; }
            set { this.UpdateValue(ref this._DebuffDefense, value, "DebuffDefense", true); }
        }
        [DataObservable]
        public float PhysicalDamage
        {
            get { return this._PhysicalDamage; }
            set { this.UpdateValue(ref this._PhysicalDamage, value, "PhysicalDamage", true); }
        }
        [DataObservable]
        public float PhysicalDefense
        {
            get { return this._PhysicalDefense; }
            set { this.UpdateValue(ref this._PhysicalDefense, value, "PhysicalDefense", true); }
        }
        [DataObservable]
        public float MagicalDamage
        {
            get { return this._MagicalDamage; }
            set { this.UpdateValue(ref this._MagicalDamage, value, "MagicalDamage", true); }
        }
        [DataObservable]
        public float MagicalDefense
        {
            get { return this._MagicalDefense; }
            set { this.UpdateValue(ref this._MagicalDefense, value, "MagicalDefense", true); }
        }
        [DataObservable]
        public float ParalysisRate
        {
            get { return this._ParalysisRate; }
            set { this.UpdateValue(ref this._ParalysisRate, value, "ParalysisRate", true); }
        }
        [DataObservable]
        public float ParalysisDefense
        {
            get { return this._ParalysisDefense; }
            set { this.UpdateValue(ref this._ParalysisDefense, value, "ParalysisDefense", true); }
        }
        [DataObservable]
        public float PoisonDamage
        {
            get { return this._PoisonDamage; }
            set { this.UpdateValue(ref this._PoisonDamage, value, "PoisonDamage", true); }
        }
        [DataObservable]
        public float PoisonDefense
        {
            get { return this._PoisonDefense; }
            set { this.UpdateValue(ref this._PoisonDefense, value, "PoisonDefense", true); }
        }
        [DataObservable]
        public float PotionCount
        {
            get { return this._PotionCount; }
            set { this.UpdateValue(ref this._PotionCount, value, "PotionCount", true); }
        }
        [DataObservable]
        public float PotionPoint
        {
            get { return this._PotionPoint; }
            set { this.UpdateValue(ref this._PotionPoint, value, "PotionPoint", true); }
        }
        [DataObservable]
        public float PotionPrice
        {
            get { return this._PotionPrice; }
            set { this.UpdateValue(ref this._PotionPrice, value, "PotionPrice", true); }
        }
        [DataObservable]
        public float HuntingBagSlot
        {
            get { return this._HuntingBagSlot; }
            set { this.UpdateValue(ref this._HuntingBagSlot, value, "HuntingBagSlot", true); }
        }
        [DataObservable]
        public float EntranceTicket
        {
            get { return this._EntranceTicket; }
            set { this.UpdateValue(ref this._EntranceTicket, value, "EntranceTicket", true); }
        }
        [DataObservable]
        public float GoldDrop
        {
            get { return this._GoldDrop; }
            set { this.UpdateValue(ref this._GoldDrop, value, "GoldDrop", true); }
        }
        [DataObservable]
        public float CoolTime
        {
            get { return this._CoolTime; }
            set { this.UpdateValue(ref this._CoolTime, value, "CoolTime", true); }
        }
        [DataObservable]
        public float AutoSkill
        {
            get { return this._AutoSkill; }
            set { this.UpdateValue(ref this._AutoSkill, value, "AutoSkill", true); }
        }
        [DataObservable]
        public float Stun
        {
            get { return this._Stun; }
            set { this.UpdateValue(ref this._Stun, value, "Stun", true); }
        }
        [DataObservable]
        public float StunDefense
        {
            get { return this._StunDefense; }
            set { this.UpdateValue(ref this._StunDefense, value, "StunDefense", true); }
        }
        [DataObservable]
        public float PowerHit
        {
            get { return this._PowerHit; }
            set { this.UpdateValue(ref this._PowerHit, value, "PowerHit", true); }
        }

        /// <summary>
        /// Maps a Factor to its property so callers such as FactorSpawner can read by enum. A
        /// Factor with no case here logs an error and yields 0. DiceFactor then adds its roll to
        /// that 0 and calls SetValue, which has no case either, so the roll is lost after two
        /// logged errors.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch(enumValue)
            {
                case Factor.MoveSpeed: return this.MoveSpeed;
                case Factor.SightRange: return this.SightRange;
                case Factor.Luck: return this.Luck;
                case Factor.MaxHP: return this.MaxHP;
                case Factor.HP: return this.HP;
                case Factor.MaxMP: return this.MaxMP;
                case Factor.MP: return this.MP;
                case Factor.AttackRange: return this.AttackRange;
                case Factor.AttackSpeed: return this.AttackSpeed;
                case Factor.MinDamage: return this.MinDamage;
                case Factor.Accuracy: return this.Accuracy;
                case Factor.Agility: return this.Agility;
                case Factor.CriticalRate: return this.CriticalRate;
                case Factor.CriticalHit: return this.CriticalHit;
                case Factor.HitRate: return this.HitRate;
                case Factor.PKDamage: return this.PKDamage;
                case Factor.DebuffDefense: return this.DebuffDefense;
                case Factor.PhysicalDamage: return this.PhysicalDamage;
                case Factor.PhysicalDefense: return this.PhysicalDefense;
                case Factor.MagicalDamage: return this.MagicalDamage;
                case Factor.MagicalDefense: return this.MagicalDefense;
                case Factor.ParalysisRate: return this.ParalysisRate;
                case Factor.ParalysisDefense: return this.ParalysisDefense;
                case Factor.PoisonDamage: return this.PoisonDamage;
                case Factor.PoisonDefense: return this.PoisonDefense;
                case Factor.PotionCount: return this.PotionCount;
                case Factor.PotionPoint: return this.PotionPoint;
                case Factor.PotionPrice: return this.PotionPrice;
                case Factor.HuntingBagSlot: return this.HuntingBagSlot;
                case Factor.EntranceTicket: return this.EntranceTicket;
                case Factor.GoldDrop: return this.GoldDrop;
                case Factor.CoolTime: return this.CoolTime;
                case Factor.AutoSkill: return this.AutoSkill;
                case Factor.Stun: return this.Stun;
                case Factor.PowerHit: return this.PowerHit;
                case Factor.StunDefense: return this.StunDefense;
            }

            // Reached only when the switch has no case for the value, including any Factor added
            // to the enum later.
            LogMon.LogError("ItemFactorContainer.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
            return 0;
        }

        /// <summary>
        /// This mirrors GetValue, and the two switches must list the same Factors. Otherwise a
        /// value could be read but not written, or the other way round.
        /// </summary>
        public override void SetValue(Factor enumValue, float value)
        {
            switch(enumValue)
            {
                case Factor.MoveSpeed: this.MoveSpeed = value; break;
                case Factor.SightRange: this.SightRange = value; break;
                case Factor.Luck: this.Luck = value; break;
                case Factor.MaxHP: this.MaxHP = value; break;
                case Factor.HP: this.HP = value; break;
                case Factor.MaxMP: this.MaxMP = value; break;
                case Factor.MP: this.MP = value; break;
                case Factor.AttackRange: this.AttackRange = value; break;
                case Factor.AttackSpeed: this.AttackSpeed = value; break;
                case Factor.MinDamage: this.MinDamage = value; break;
                case Factor.Accuracy: this.Accuracy = value; break;
                case Factor.Agility: this.Agility = value; break;
                case Factor.CriticalRate: this.CriticalRate = value; break;
                case Factor.CriticalHit: this.CriticalHit = value; break;
                case Factor.HitRate: this.HitRate = value; break;
                case Factor.PKDamage: this.PKDamage = value; break;
                case Factor.DebuffDefense: this.DebuffDefense = value; break;
                case Factor.PhysicalDamage: this.PhysicalDamage = value; break;
                case Factor.PhysicalDefense: this.PhysicalDefense = value; break;
                case Factor.MagicalDamage: this.MagicalDamage = value; break;
                case Factor.MagicalDefense: this.MagicalDefense = value; break;
                case Factor.ParalysisRate: this.ParalysisRate = value; break;
                case Factor.ParalysisDefense: this.ParalysisDefense = value; break;
                case Factor.PoisonDamage: this.PoisonDamage = value; break;
                case Factor.PoisonDefense: this.PoisonDefense = value; break;
                case Factor.PotionCount: this.PotionCount = value; break;
                case Factor.PotionPoint: this.PotionPoint = value; break;
                case Factor.PotionPrice: this.PotionPrice = value; break;
                case Factor.HuntingBagSlot: this.HuntingBagSlot = value; break;
                case Factor.EntranceTicket: this.EntranceTicket = value; break;
                case Factor.GoldDrop: this.GoldDrop = value; break;
                case Factor.CoolTime: this.CoolTime = value; break;
                case Factor.AutoSkill: this.AutoSkill = value; break;
                case Factor.Stun: this.Stun = value; break;
                case Factor.PowerHit: this.PowerHit = value; break;
                case Factor.StunDefense: this.StunDefense = value; break;
                // Unlisted Factors are logged and the value is discarded. Nothing is thrown, so
                // the caller gets no signal.
                default: LogMon.LogError("ItemFactorContainer.SetValue() error : has no value(" + enumValue.ToString() + ") !!!"); break;   
            }
        }
    }

    /// <summary>
    /// Enchant values covering only fifteen of the Factors that ItemFactorContainer handles.
    /// Storage, notification and lookup follow the same pattern: a private field, a notifying
    /// property and two matching switches.
    /// </summary>
    [Serializable]
    public class ItemEnchantFactor : ValueContainerEnum_NM<Factor>, IFactorContainer, IDataContainer
    {
        /// <summary>
        /// A separate static table built from this type and shared by all enchant instances, not
        /// with ItemFactorContainer.
        /// </summary>
        public static FactorDelegates 			_delegates = new FactorDelegates(typeof(ItemEnchantFactor));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }

        /// <summary>
        /// There are fields only for the supported subset; any other Factor has no storage here.
        /// </summary>
        [SerializeField]
        private float _MoveSpeed;
        [SerializeField]
        private float _AttackSpeed;
        [SerializeField]
        private float _Luck;
        [SerializeField]
        private float _MaxHP;
        [SerializeField]
        private float _Accuracy;
        [SerializeField]
        private float _Agility;
        [SerializeField]
        private float _HitRate;
        [SerializeField]
        private float _CriticalRate;
        [SerializeField]
        private float _CriticalHit;
        [SerializeField]
        private float _PhysicalDamage;
        [SerializeField]
        private float _PhysicalDefense;
        [SerializeField]
        private float _MagicalDamage;
        [SerializeField]
        private float _MagicalDefense;
        [SerializeField]
        private float _StunDefense;
        [SerializeField]
        private float _PotionCount;

        [DataObservable]
        public float MoveSpeed
        {
            get { return this._MoveSpeed; }
            set { this.UpdateValue(ref this._MoveSpeed, value, "MoveSpeed", true); }
        }
        [DataObservable]
        public float AttackSpeed
        {
            get { return this._AttackSpeed; }
            set { this.UpdateValue(ref this._AttackSpeed, value, "AttackSpeed", true); }
        }
        [DataObservable]
        public float Luck
        {
            get { return this._Luck; }
            set { this.UpdateValue(ref this._Luck, value, "Luck", true); }
        }
        [DataObservable]
        public float MaxHP
        {
            get { return this._MaxHP; }
            set { this.UpdateValue(ref this._MaxHP, value, "MaxHP", true); }
        }
        [DataObservable]
        public float Accuracy
        {
            get { return this._Accuracy; }
            set { this.UpdateValue(ref this._Accuracy, value, "Accuracy", true); }
        }
        [DataObservable]
        public float Agility
        {
            get { return this._Agility; }
            set { this.UpdateValue(ref this._Agility, value, "Agility", true); }
        }
        [DataObservable]
        public float HitRate
        {
            get { return this._HitRate; }
            set { this.UpdateValue(ref this._HitRate, value, "HitRate", true); }
        }
        [DataObservable]
        public float CriticalRate
        {
            get { return this._CriticalRate; }
            set { this.UpdateValue(ref this._CriticalRate, value, "CriticalRate", true); }
        }
        [DataObservable]
        public float CriticalHit
        {
            get { return this._CriticalHit; }
            set { this.UpdateValue(ref this._CriticalHit, value, "CriticalHit", true); }
        }
        [DataObservable]
        public float PhysicalDamage
        {
            get { return this._PhysicalDamage; }
            set { this.UpdateValue(ref this._PhysicalDamage, value, "PhysicalDamage", true); }
        }
        [DataObservable]
        public float PhysicalDefense
        {
            get { return this._PhysicalDefense; }
            set { this.UpdateValue(ref this._PhysicalDefense, value, "PhysicalDefense", true); }
        }
        [DataObservable]
        public float MagicalDamage
        {
            get { return this._MagicalDamage; }
            set { this.UpdateValue(ref this._MagicalDamage, value, "MagicalDamage", true); }
        }
        [DataObservable]
        public float MagicalDefense
        {
            get { return this._MagicalDefense; }
            set { this.UpdateValue(ref this._MagicalDefense, value, "MagicalDefense", true); }
        }
        [DataObservable]
        public float StunDefense
        {
            get { return this._StunDefense; }
            set { this.UpdateValue(ref this._StunDefense, value, "StunDefense", true); }
        }
        [DataObservable]
        public float PotionCount
        {
            get { return this._PotionCount; }
            set { this.UpdateValue(ref this._PotionCount, value, "PotionCount", true); }
        }

        /// <summary>
        /// If the rate table used with DiceFactor can pick a Factor outside this subset, that roll
        /// is logged twice as an error and lost, because neither switch has a case for it.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch(enumValue)
            {
                case Factor.MoveSpeed: return this.MoveSpeed;
                case Factor.AttackSpeed: return this.AttackSpeed;
                case Factor.Luck: return this.Luck;
                case Factor.MaxHP: return this.MaxHP;
                case Factor.Accuracy: return this.Accuracy;
                case Factor.Agility: return this.Agility;
                case Factor.HitRate: return this.HitRate;
                case Factor.CriticalRate: return this.CriticalRate;
                case Factor.CriticalHit: return this.CriticalHit;
                case Factor.PhysicalDamage: return this.PhysicalDamage;
                case Factor.PhysicalDefense: return this.PhysicalDefense;
                case Factor.MagicalDamage: return this.MagicalDamage;
                case Factor.MagicalDefense: return this.MagicalDefense;
                case Factor.StunDefense: return this.StunDefense;
                case Factor.PotionCount: return this.PotionCount;
            }

            LogMon.LogError("ItemEnchantFactor.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
            return 0;
        }

        /// <summary>
        /// Must list the same Factors as GetValue above so that every readable value can also be
        /// written.
        /// </summary>
        public override void SetValue(Factor enumValue, float value)
        {
            switch(enumValue)
            {
                case Factor.MoveSpeed: this.MoveSpeed = value; break;
                case Factor.AttackSpeed: this.AttackSpeed = value; break;
                case Factor.Luck: this.Luck = value; break;
                case Factor.MaxHP: this.MaxHP = value; break;
                case Factor.Accuracy: this.Accuracy = value; break;
                case Factor.Agility: this.Agility = value; break;
                case Factor.HitRate: this.HitRate = value; break;
                case Factor.CriticalRate: this.CriticalRate = value; break;
                case Factor.CriticalHit: this.CriticalHit = value; break;
                case Factor.PhysicalDamage: this.PhysicalDamage = value; break;
                case Factor.PhysicalDefense: this.PhysicalDefense = value; break;
                case Factor.MagicalDamage: this.MagicalDamage = value; break;
                case Factor.MagicalDefense: this.MagicalDefense = value; break;
                case Factor.StunDefense: this.StunDefense = value; break;
                case Factor.PotionCount: this.PotionCount = value; break;
                // Unlisted Factors are logged and the value is discarded without throwing.
                default: LogMon.LogError("ItemEnchantFactor.SetValue() error : has no value(" + enumValue.ToString() + ") !!!"); break;
            }
        }
    }
}
