/*
 * Holds the stat values tied to one character level, readable and writable by Factor through
 * GetValue and SetValue. LevelContainer fetches these through character.GetLevelFactor and applies
 * them with AffectsTo and UnAffectsTo. It also uses MaxEXP, PrevMaxEXP and DeltaMaxEXP to bound
 * and scale the experience bar for the level.
 */
using System;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    [Serializable]
    public class LevelFactor : ValueContainerEnum_NM<Factor>, IFactorContainer
    {
        public float MaxEXP;
        public float MaxHP;
        public float MaxMP;
        public float PhysicalDamage;
        public float PhysicalDefense;
        public float MagicalDamage;
        public float MagicalDefense;
        public float Accuracy;
        public float HitRate;
        public float CriticalRate;
        public float CriticalHit;
        public float MoveSpeed;
        /// <summary>
        /// NonSerialized keeps this value out of saved data, so it is 0 after loading until
        /// something assigns it.
        /// </summary>
        [System.NonSerialized]
        public float PrevMaxEXP;

        /// <summary>
        /// The EXP span of this level. For example, MaxEXP 300 with PrevMaxEXP 100 gives 200.
        /// LevelContainer treats a span of 0 as a full bar.
        /// </summary>
        public float DeltaMaxEXP { get { return MaxEXP - PrevMaxEXP; } }

        /// <summary>
        /// Shared by every LevelFactor, and returned by the delegates override below.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(LevelFactor));

        public override EnumDelegates<object, float, Factor> delegates
        {
            get { return _delegates;}
        }

        /// <summary>
        /// PrevMaxEXP and Level have no case here, so asking for them hits the default branch, logs
        /// an error and returns 0.
        /// </summary>
        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.MoveSpeed:
                    return MoveSpeed;
                case Factor.MaxEXP:
                    return MaxEXP;
                case Factor.MaxHP:
                    return MaxHP;
                case Factor.MaxMP:
                    return MaxMP;
                case Factor.Accuracy:
                    return Accuracy;
                case Factor.HitRate:
                    return HitRate;
                case Factor.CriticalRate:
                    return CriticalRate;
                case Factor.CriticalHit:
                    return CriticalHit;
                case Factor.PhysicalDamage:
                    return PhysicalDamage;
                case Factor.PhysicalDefense:
                    return PhysicalDefense;
                case Factor.MagicalDamage:
                    return MagicalDamage;
                case Factor.MagicalDefense:
                    return MagicalDefense;
                default:
                    LogMon.LogError("LevelFactorContainer.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    return 0;
            }
        }

        /// <summary>
        /// Only the listed factors are writable. Any other factor is logged and leaves the object
        /// unchanged.
        /// </summary>
        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.MoveSpeed:
                    MoveSpeed = value;
                    break;
                case Factor.MaxEXP:
                    MaxEXP = value;
                    break;
                case Factor.MaxHP:
                    MaxHP = value;
                    break;
                case Factor.MaxMP:
                    MaxMP = value;
                    break;
                case Factor.Accuracy:
                    Accuracy = value;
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
                default:
                    LogMon.LogError("LevelFactorContainer.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    break;
            }
        }
    }
}
