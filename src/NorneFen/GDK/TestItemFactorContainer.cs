/*
 * Component holding item option values keyed by TestOption. The static delegates reflect on this
 * class, so each TestOption name is matched to the public property of the same name, such as
 * Damage or Defense. The private backing fields are not public, so GetField does not find them.
 */
using UnityEngine;
using System.Xml.Schema;

namespace NorneFen.GDK
{
    /// <summary>
    /// 아이템의 옵션들을 담은 Container
    /// </summary>
    public class TestitemFactorContainer : ValueContainerEnum_M<TestOption> // Monobehaviour
    {
        /// <summary>
        /// Static, so reflection runs once for the type rather than once per component.
        /// </summary>
        public static EnumDelegates<object, float, TestOption> _delegates =
            new EnumDelegates<object, float, TestOption>(typeof(TestitemFactorContainer));
        
        public override EnumDelegates<object, float, TestOption> delegates { get { return _delegates; } }

        [SerializeField]
        private float _Damage;
        
        [DataObservable]
        public float Damage
        {
            get => _Damage;
            set => this.UpdateValue(ref _Damage, value);
        }

        [SerializeField]
        private float _Defense;

        [DataObservable]
        public float Defense
        {
            get => _Defense;
            set => this.UpdateValue(ref _Defense, value);
        }
    }
}
