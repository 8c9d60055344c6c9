/*
 * Stores four skill option values (attack speed, cool time, stun and power hit) as public fields
 * and exposes them through Factor-keyed GetValue and SetValue. Unlike the Skill*ValueContainer
 * classes, it derives directly from ValueContainerEnum_NM, so it has no MP and no base lookup. Any
 * other Factor is logged as an error: reads return 0 and writes are dropped.
 */
using System;
using System.ComponentModel;
using NorneFen;
using NorneFen.GDK;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;

namespace TORRILIO
{
    /// <summary>
    /// Opt-in JSON: only the four fields marked JsonProperty are written, and each is skipped when
    /// it equals 0.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SkillOptionContainer : ValueContainerEnum_NM<Factor>
    {
        public static FactorDelegates _delegates = new FactorDelegates(typeof(SkillOptionContainer));
        public override EnumDelegates<object, float, Factor> delegates{get { return _delegates; } }

        /// <summary>
        /// These are public fields, not properties. Assignments, including those in SetValue, store
        /// the value directly without UpdateValue.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float AttackSpeed;  //공격속도

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float CoolTime;  //쿨타임
        
        
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float Stun;  //기절(서브로 사용해야 할듯..)
        
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0f)]
        [DataObservable]
        public float PowerHit;          // 강타(카드 데미지가 %로 적용된다), 67번 아이디가 해당 옵션
        /// <summary>
        /// For example, GetValue(Factor.MP) reaches the default, logs an error and returns 0,
        /// because this class keeps no MP.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.AttackSpeed:
                    return AttackSpeed;
                case Factor.CoolTime:
                    return CoolTime;
                case Factor.Stun:
                    return Stun;
                case Factor.PowerHit:
                    return PowerHit;

                default:
                    LogMon.LogError(string.Format("SkillOptionContainer.GetValue() error : has no value({0}) !!!", enumValue));
                    return 0.0f;
            }
        }

        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.AttackSpeed:
                    AttackSpeed = value;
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

                default:
                    LogMon.LogError(string.Format("SkillOptionContainer.SetValue() error : has no value({0}) !!!", enumValue));
                    break;
            }
        }

        /// <summary>
        /// Only forwards to the base, so no extra post-deserialization work is done for this type.
        /// </summary>
        public override void OnDeserialized()
        {
            base.OnDeserialized();
        }
    }
}
