/*
 * Adds an HP value and a skill duration to the MP of SkillValueContainer. HP and SkillDuration are
 * handled by Factor here, and other Factors go to the base.
 */
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;
using UnityEngine;
using System;


namespace TORRILIO
{
    [Serializable]
    public class SkillPointValueContainer : SkillValueContainer
    {
        public static FactorDelegates _delegates = new FactorDelegates(typeof(SkillPointValueContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }

        /// <summary>
        /// HP and HPScale are plain public fields. Writes to HP, including the one in SetValue,
        /// bypass UpdateValue, unlike writes to SkillDuration.
        /// </summary>
        public float HP;
        public float HPScale;

        [DataObservable]
        public float SkillDuration
        {
            get { return _SkillDuration; }
            set { this.UpdateValue(ref _SkillDuration, value, "SkillDuration"); }
        }
        [SerializeField] float _SkillDuration;

        /// <summary>
        /// For example, GetValue(Factor.HP) returns the field directly, while GetValue(Factor.MP)
        /// falls through to the inherited property.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.HP:
                    return HP;
                case Factor.SkillDuration:
                    return SkillDuration;
            }

            return base.GetValue(enumValue);
        }

        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.HP:
                    HP = value;
                    break;
                case Factor.SkillDuration:
                    SkillDuration = value;
                    break;

                default:
                    base.SetValue(enumValue, value);
                    break;
            }
        }
    }
}
