/*
 * Holds six float stats for a pet's base skill, each readable and writable both as a property and
 * by Factor key. Every property setter goes through UpdateValue on its serialized backing field,
 * so a change takes the same path whether it is set directly or through SetValue. GetValue and
 * SetValue are switch tables that map a Factor to one property. Keys outside the six are logged as
 * errors; a read then yields 0 and a write is dropped. One static FactorDelegates built for this
 * type is shared by every instance through the delegates override.
 */
using NorneFen.GDK;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    [Serializable]
    public class PetBaseSkillValueContainer : ValueContainerEnum_NM<Factor>, IFactorContainer, IValueContainerBase, IObjectContainerEnumBase<float>, IObjectContainerBase, IDataContainer
    {
        /// <summary>
        /// Each observable property pairs with a [SerializeField] private field; assign through the
        /// property so UpdateValue sees the change, not through the field.
        /// </summary>
        [DataObservable]
        public float MaxHP { get { return _MaxHP; } set { this.UpdateValue(ref _MaxHP, value); } }
        [SerializeField]
        private float _MaxHP;

        [DataObservable]
        public float AutoSkill { get { return _AutoSkill; } set { this.UpdateValue(ref _AutoSkill, value); } }
        [SerializeField]
        private float _AutoSkill;

        [DataObservable]
        public float PhysicalDamage { get { return _PhysicalDamage; } set { this.UpdateValue(ref _PhysicalDamage, value); } }
        [SerializeField]
        private float _PhysicalDamage;

        [DataObservable]
        public float PhysicalDefense { get { return _PhysicalDefense; } set { this.UpdateValue(ref _PhysicalDefense, value); } }
        [SerializeField]
        private float _PhysicalDefense;

        [DataObservable]
        public float AttackSpeed { get { return _AttackSpeed; } set { this.UpdateValue(ref _AttackSpeed, value); } }
        [SerializeField]
        private float _AttackSpeed;

        [DataObservable]
        public float PKDamage { get { return _PKDamage; } set { this.UpdateValue(ref _PKDamage, value); } }
        [SerializeField]
        private float _PKDamage;

        /// <summary>
        /// Built once per type and shared by all instances; delegates hands back this same object.
        /// </summary>
        public static FactorDelegates _delegates = new FactorDelegates(typeof(PetBaseSkillValueContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }

        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.MaxHP: return MaxHP;
                case Factor.AutoSkill: return AutoSkill;
                case Factor.PhysicalDamage: return PhysicalDamage;
                case Factor.PhysicalDefense: return PhysicalDefense;
                case Factor.AttackSpeed: return AttackSpeed;
                case Factor.PKDamage: return PKDamage;
                // Any Factor not listed above, such as Factor.GoldDrop, lands here: an error is
                // logged and 0 is returned.
                default:
                    LogMon.LogError("PetBaseSkillValueContainer.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    return 0;
            }
        }


        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.MaxHP: MaxHP = value; break;
                case Factor.PhysicalDamage: PhysicalDamage = value; break;
                case Factor.PhysicalDefense: PhysicalDefense = value; break;
                case Factor.AttackSpeed: AttackSpeed = value; break;
                case Factor.AutoSkill: AutoSkill = value; break;
                case Factor.PKDamage: PKDamage = value; break;
                default:
                    LogMon.LogError("PetBaseSkillValueContainer.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    break;
            }
        }
    }
}
