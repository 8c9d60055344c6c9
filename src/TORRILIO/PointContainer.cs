/*
 * Component-based container for MaxHP and MaxMP, keyed by Factor. On Awake it finds its Actor and
 * Character in the parent hierarchy unless they were already assigned. Only the two maxima are
 * stored. GetValue also answers Factor.HP by returning MaxHP, while SetValue accepts only the two
 * maxima and logs anything else.
 */
using NorneFen.GDK;
using UnityEngine;
using NorneFen;
using Newtonsoft.Json;

namespace TORRILIO
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PointContainer : ValueContainerEnum_M<Factor>, IFactorContainer, IValueContainerBase, IObjectContainerEnumBase<float>, IObjectContainerBase, IDataContainer
    {
        /// <summary>
        /// Both references are left alone if they are already set, e.g. in the Inspector; otherwise
        /// Awake fills them from the nearest parent component.
        /// </summary>
        public Actor actor;
        public Character character;

        [DataObservable]
        public float MaxHP { get { return _MaxHP; } set { this.UpdateValue(ref _MaxHP, value); } }
        [SerializeField]
        private float _MaxHP;

        [DataObservable]
        public float MaxMP { get { return _MaxMP; } set { this.UpdateValue(ref _MaxMP, value); } }
        [SerializeField]
        private float _MaxMP;

        public static FactorDelegates _delegates = new FactorDelegates(typeof(PointContainer));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }

        /// <summary>
        /// Forwards reads and writes straight to the base dirty flag.
        /// </summary>
        public override bool dirty
        {
            get { return base.dirty; }
            set { base.dirty = value; }
        }

        /// <summary>
        /// Calls base.Awake before the lookups; if no parent component is found, the field stays
        /// null, and the Unity bool checks treat it as absent.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (!actor)
                actor = GetComponentInParent<Actor>();
            if (!character)
                character = GetComponentInParent<Character>();
        }

        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.MaxHP: return MaxHP;
                case Factor.HP: return MaxHP;
                case Factor.MaxMP: return MaxMP;
                default:
                    LogMon.LogError("PointContainer.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    return 0;
            }
        }

        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.MaxHP: MaxHP = value; break;
                case Factor.MaxMP: MaxMP = value; break;
                default:
                    LogMon.LogError("PointContainer.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    break;
            }
        }
    }
}
