/*
 * Extends SkillValueContainer with DamageScale and SkillDuration. It answers those two Factor keys
 * itself and passes every other key to the base GetValue and SetValue, so the base class's keys
 * and error handling still apply.
 */
using System;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class SkillAttackValueContainer : SkillValueContainer
    {
        [DataObservable]
        public float DamageScale { get { return _DamageScale; } set { this.UpdateValue(ref _DamageScale, value); } }
        [SerializeField]
        private float _DamageScale;

        [DataObservable]
        public float SkillDuration { get { return _SkillDuration; } set { this.UpdateValue(ref _SkillDuration, value); } }
        [SerializeField]
        private float _SkillDuration;

        /// <summary>
        /// A separate static FactorDelegates for this subclass, returned by the delegates override
        /// for every instance of this class.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(SkillAttackValueContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }

        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.DamageScale: return DamageScale;
                case Factor.SkillDuration: return SkillDuration;
                default:
                    return base.GetValue(enumValue);
            }
        }

        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.DamageScale: DamageScale = value; break;
                case Factor.SkillDuration: SkillDuration = value; break;
                // Unhandled keys fall through to the base, so adding a factor here needs a case in
                // both GetValue and SetValue.
                default:
                    base.SetValue(enumValue, value);
                    break;
            }
        }
    }
}
