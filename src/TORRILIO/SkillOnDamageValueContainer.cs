/*
 * Holds a skill's on-damage values (HPDrain, Stun, DamageScale) on top of the MP inherited from
 * SkillValueContainer. Each can be read or written by property or by Factor, and any Factor other
 * than these three goes to the base, which handles MP and logs an error for anything else.
 */
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;
using UnityEngine;
using System;
using TORRILIO;


namespace TORRILIO
{
    /// <summary>
    /// There is no JsonObject attribute, so Json.NET's default opt-out rule applies. Public
    /// properties, including MP, are serialized and written even at 0, unlike in
    /// SkillFactorValueContainer.
    /// </summary>
    [Serializable]
    public class SkillOnDamageValueContainer : SkillValueContainer
    {
        /// <summary>
        /// Own FactorDelegates instance, built from this type so the overridden delegates property
        /// returns it instead of the base's.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(SkillOnDamageValueContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }


        [DataObservable]
        public float HPDrain
        {
            get { return _HPDrain; }
            set { this.UpdateValue(ref _HPDrain, value, "HPDrain"); }
        }
        [SerializeField] float _HPDrain;


        [DataObservable]
        public float Stun
        {
            get { return _Stun; }
            set { this.UpdateValue(ref _Stun, value, "Stun"); }
        }
        [SerializeField] float _Stun;  // (세팅하기 나름이지만, 20/07/16 사용되지 않는 컬럼)

        /// <summary>
        /// 데미지 배율할 때 사용되는 데이터 필드(21/03/30)
        /// </summary>
        [DataObservable]
        public float DamageScale
        {
            get { return _DamageScale; }
            set { this.UpdateValue(ref _DamageScale, value, "DamageScale"); }
        }
        [SerializeField] float _DamageScale;

        /// <summary>
        /// For example, GetValue(Factor.MP) matches none of the three cases and returns the base's
        /// MP property.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.Stun:
                    return Stun;

                case Factor.DamageScale:
                    return DamageScale;

                case Factor.HPDrain:
                    return HPDrain;
            }

            return base.GetValue(enumValue);
        }

        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.Stun:
                    Stun = value;
                    break;

                case Factor.DamageScale:
                    DamageScale = value;
                    break;

                case Factor.HPDrain:
                    HPDrain = value;
                    break;

                default:
                    base.SetValue(enumValue, value);
                    break;
            }
        }
    }
}
