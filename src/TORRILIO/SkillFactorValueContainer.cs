/*
 * Holds a skill's stat modifiers (speeds, critical values, luck, max HP, dodge, physical and
 * magical attack and defense, duration, reflection, potion and scale values) as floats. Each can
 * be read or written by property name or through a Factor key. Every public property keeps its
 * value in a private Unity-serialized field and sends writes through UpdateValue. GetValue and
 * SetValue map each handled Factor to its property and pass any other Factor to
 * SkillValueContainer, which adds MP and logs an error for the rest. Only members marked
 * JsonProperty go to JSON, and a value of 0 is left out when writing.
 */
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;
using System.ComponentModel;
using UnityEngine;
using System;


namespace TORRILIO
{
    /// <summary>
    /// Opt-in JSON means only members carrying JsonProperty are serialized. The inherited MP
    /// property has none in SkillValueContainer, so MP is not among this class's JSON members,
    /// although its private backing field is still marked SerializeField for Unity.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SkillFactorValueContainer : SkillValueContainer
    {
        /// <summary>
        /// Built from this class's own Type. It hides the base class's static _delegates of the
        /// same name, so each container type keeps a separate FactorDelegates instance.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(SkillFactorValueContainer));
        /// <summary>
        /// Because the property is virtual, a caller reading delegates through a
        /// SkillValueContainer or ValueContainerEnum_NM reference still gets this class's instance.
        /// A new subclass needs the same field and override pair, or it inherits its parent's
        /// instance.
        /// </summary>
        public override EnumDelegates<object, float, Factor> delegates{get { return _delegates; } }

        /// <summary>
        /// 이동 속도
        /// </summary>
        [JsonProperty(DefaultValueHandling=DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float MoveSpeed
        {
            get { return _MoveSpeed; }
            // Writes go through UpdateValue with the backing field by reference and the property
            // name as a string literal. The compiler does not tie that literal to the property, so
            // renaming the property leaves the string unchanged unless it is edited too.
            set { this.UpdateValue(ref _MoveSpeed, value, "MoveSpeed"); }
        }
        /// <summary>
        /// The field is private, but SerializeField makes Unity store it. JSON goes through the
        /// public property instead, and DefaultValueHandling.Ignore omits the property when it
        /// equals the declared default of 0.
        /// </summary>
        [SerializeField] float _MoveSpeed;


        /// <summary>
        /// 공격 속도
        /// </summary>
        [JsonProperty(DefaultValueHandling=DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float AttackSpeed
        {
            get { return _AttackSpeed; }
            set { this.UpdateValue(ref _AttackSpeed, value, "AttackSpeed"); }
        }
        /// <summary>
        /// Same storage pattern as MoveSpeed. SkillOptionContainer has its own AttackSpeed field,
        /// and the two containers do not share a value.
        /// </summary>
        [SerializeField] float _AttackSpeed;


        /// <summary>
        /// 치명 타에 영향을 주므로, 치명 타보다 높아야 한다
        /// </summary>
        [JsonProperty(DefaultValueHandling=DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float CriticalRate
        {
            get { return _CriticalRate; }
            // Nothing in this class compares this value with CriticalHit. The setter stores any
            // float as given.
            set { this.UpdateValue(ref _CriticalRate, value, "CriticalRate"); }
        }
        [SerializeField] float _CriticalRate;


        /// <summary>
        /// 치명타
        /// </summary>
        [JsonProperty(DefaultValueHandling=DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float CriticalHit
        {
            get { return _CriticalHit; }
            set { this.UpdateValue(ref _CriticalHit, value, "CriticalHit"); }
        }
        [SerializeField] float _CriticalHit;


        /// <summary>
        /// 아이템 드랍율에 영향을 주는 현재 플레이어의 행운 수치
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float Luck
        {
            get { return _Luck; }
            set { this.UpdateValue(ref _Luck, value, "Luck"); }
        }
        /// <summary>
        /// Reached through Factor.Luck in both GetValue and SetValue. How it changes drop rates is
        /// decided outside this class.
        /// </summary>
        [SerializeField] float _Luck;


        /// <summary>
        /// 최대 체력
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float MaxHP
        {
            get { return _MaxHP; }
            set { this.UpdateValue(ref _MaxHP, value, "MaxHP"); }
        }
        /// <summary>
        /// MaxHP is a separate value from the HP field of SkillPointValueContainer. Each lives in
        /// its own container and is keyed by its own Factor.
        /// </summary>
        [SerializeField] float _MaxHP;

        /// <summary>
        /// 회피율
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float DodgeScale
        {
            get { return _DodgeScale; }
            set { this.UpdateValue(ref _DodgeScale, value, "DodgeScale"); }
        }
        [SerializeField] float _DodgeScale;

        /// <summary>
        /// 물리 공격력
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float PhysicalDamage
        {
            get { return _PhysicalDamage; }
            set { this.UpdateValue(ref _PhysicalDamage, value, "PhysicalDamage"); }
        }
        /// <summary>
        /// The physical and magical damage and defense values follow. Each is an independent float
        /// with its own Factor, and nothing here links damage to defense.
        /// </summary>
        [SerializeField] float _PhysicalDamage;


        /// <summary>
        /// 물리 방어력
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float PhysicalDefense
        {
            get { return _PhysicalDefense; }
            set { this.UpdateValue(ref _PhysicalDefense, value, "PhysicalDefense"); }
        }
        [SerializeField] float _PhysicalDefense;


        /// <summary>
        /// 마법 공격력
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float MagicalDamage
        {
            get { return _MagicalDamage; }
            set { this.UpdateValue(ref _MagicalDamage, value, "MagicalDamage"); }
        }
        [SerializeField] float _MagicalDamage;


        /// <summary>
        /// 마력 방어력
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float MagicalDefense
        {
            get { return _MagicalDefense; }
            set { this.UpdateValue(ref _MagicalDefense, value, "MagicalDefense"); }
        }
        [SerializeField] float _MagicalDefense;


        /// <summary>
        /// 효과 기간
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float SkillDuration
        {
            get { return _SkillDuration; }
            set { this.UpdateValue(ref _SkillDuration, value, "SkillDuration"); }
        }
        /// <summary>
        /// SkillPointValueContainer also declares a SkillDuration property. Each container stores
        /// its own copy under the same Factor.SkillDuration key.
        /// </summary>
        [SerializeField] float _SkillDuration;


        /// <summary>
        /// 데미지의 일정 %만큼 카드 반사. 매우 낮아야 함.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float ReflectionRate
        {
            get { return _ReflectionRate; }
            set { this.UpdateValue(ref _ReflectionRate, value, "ReflectionRate"); }
        }
        /// <summary>
        /// ReflectionRate and ReflectionScale are stored separately and mapped to different
        /// Factors, so setting one never changes the other.
        /// </summary>
        [SerializeField] float _ReflectionRate;


        /// <summary>
        /// 체력을 일정 산정할 때 사용되는 배율(21/03/30)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float ReflectionScale
        {
            get { return _ReflectionScale; }
            set { this.UpdateValue(ref _ReflectionScale, value, "ReflectionScale"); }
        }
        [SerializeField] float _ReflectionScale;


        /// <summary>
        /// 일정 확률로 리로드 하지 않고도 스킬 발동 가능
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float Potionless
        {
            get { return _Potionless; }
            set { this.UpdateValue(ref _Potionless, value, "Potionless"); }
        }
        /// <summary>
        /// Stored as a plain float like the others. How the value becomes a chance is not decided
        /// in this class.
        /// </summary>
        [SerializeField] float _Potionless;
        /// <summary>
        /// 마력 수치를 %삭감(20/10/29 일단 추가했지만 사용되지 않는 상태)
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float SkillScale
        {
            get { return _SkillScale; }
            set { this.UpdateValue(ref _SkillScale, value, "SkillScale"); }
        }
        [SerializeField] float _SkillScale;

        /// <summary>
        /// 체력 회복 스킬 담당
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float PhysicalScale
        {
            get { return _PhysicalScale; }
            set { this.UpdateValue(ref _PhysicalScale, value, "PhysicalScale"); }
        }
        [SerializeField] float _PhysicalScale;
        /// <summary>
        /// Returns the property that matches the Factor. The switch has no default, so an unmatched
        /// Factor falls out of it to base.GetValue. For example, Factor.HPDrain, which only
        /// SkillOnDamageValueContainer handles, reaches SkillValueContainer.GetValue, which logs an
        /// error and returns 0.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.MoveSpeed:
                    return MoveSpeed;

                case Factor.Luck:
                    return Luck;

                case Factor.MaxHP:
                    return MaxHP;
                case Factor.MP:
                    // MP is not declared in this class. This case reads the property inherited
                    // from SkillValueContainer, which gives the same value the base call would
                    // return.
                    return MP;
                case Factor.AttackSpeed:
                    return AttackSpeed;

                case Factor.CriticalRate:
                    return CriticalRate;

                case Factor.CriticalHit:
                    return CriticalHit;

                case Factor.DodgeScale:
                    return DodgeScale;

                case Factor.PhysicalDamage:
                    return PhysicalDamage;

                case Factor.PhysicalDefense:
                    return PhysicalDefense;

                case Factor.MagicalDamage:
                    return MagicalDamage;

                case Factor.MagicalDefense:
                    return MagicalDefense;

                case Factor.SkillDuration:
                    return SkillDuration;

                case Factor.ReflectionRate:
                    return ReflectionRate;

                case Factor.ReflectionScale:
                    return ReflectionScale;

                case Factor.Potionless:
                    return Potionless;

                case Factor.SkillScale:
                    return SkillScale;

                case Factor.PhysicalScale:
                    return PhysicalScale;
            }

            // Reached for every Factor without a case above, so the base class decides between MP
            // and the logged error.
            return base.GetValue(enumValue);
        }

        /// <summary>
        /// Mirrors GetValue. Each handled Factor is assigned through its property rather than its
        /// field, so the write still passes through UpdateValue.
        /// </summary>
        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.MoveSpeed:
                    MoveSpeed = value;
                    break;

                case Factor.Luck:
                    Luck = value;
                    break;

                case Factor.MaxHP:
                    MaxHP = value;
                    break;
                case Factor.MP:
                    // Assigns the inherited MP property, so the value lands in
                    // SkillValueContainer's backing field.
                    MP = value;
                    break;
                case Factor.AttackSpeed:
                    AttackSpeed = value;
                    break;

                case Factor.CriticalRate:
                    CriticalRate = value;
                    break;

                case Factor.CriticalHit:
                    CriticalHit = value;
                    break;

                case Factor.DodgeScale:
                    DodgeScale = value;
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

                case Factor.SkillDuration:
                    SkillDuration = value;
                    break;

                case Factor.ReflectionRate:
                    ReflectionRate = value;
                    break;

                case Factor.ReflectionScale:
                    ReflectionScale = value;
                    break;

                case Factor.Potionless:
                    Potionless = value;
                    break;

                case Factor.SkillScale:
                    SkillScale = value;
                    break;

                case Factor.PhysicalScale:
                    PhysicalScale = value;
                    break;

                default:
                    // Unhandled Factors go to SkillValueContainer.SetValue, which stores MP and
                    // otherwise logs an error and discards the value. For example,
                    // SetValue(Factor.CoolTime, 2f) changes nothing here.
                    base.SetValue(enumValue, value);
                    break;
            }
        }
    }
}
