/*
 * Base for the skill value containers. It keeps MP behind a property whose writes go through
 * UpdateValue, and answers Factor lookups for MP alone. The subclasses in these files check their
 * own Factors first and call here last, so this is where an unmatched Factor ends up.
 */
using NorneFen;
using NorneFen.GDK;
using System;
using UnityEngine;

namespace TORRILIO
{
    [Serializable]
    public class SkillValueContainer : ValueContainerEnum_NM<Factor>
    {
        public static FactorDelegates _delegates = new FactorDelegates(typeof(SkillValueContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }


        /// <summary>
        /// 마력(21/01/01)
        /// </summary>
        [DataObservable]
        public float MP
        {
            get { return _MP; }
            set { this.UpdateValue(ref _MP, value, "MP"); }
        }
        [SerializeField] float _MP;

        /// <summary>
        /// Any Factor other than MP is logged as an error and read as 0. From the return value
        /// alone, a caller cannot tell an unhandled Factor from a stored 0.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.MP:
                    return MP;
            }

            LogMon.LogError(string.Format("SkillValueContainer.GetValue() error : has no value({0}) !!!", enumValue));
            return 0;
        }

        /// <summary>
        /// An unmatched Factor is logged and its value discarded, so nothing is stored.
        /// </summary>
        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.MP:
                    MP = value;
                    break;

                default:
                    LogMon.LogError(string.Format("SkillValueContainer.SetValue() error : has no value({0}) !!!", enumValue));
                    break;
            }
        }
    }
}
