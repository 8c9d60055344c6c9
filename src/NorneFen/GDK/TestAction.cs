using UnityEngine;
using System.Collections;
using System.Xml.Schema;


namespace NorneFen.GDK
{
    public enum TestAction
    {
        Attack,
        Move
    }

    public class TestActionAttack : ActionEnum<TestAction>
    {
        /// <summary>
        /// 이 예제에서는 반드시 있어야 하구요, 실행시 어떤 액션인지 파악하는데 사용됩니다.
        /// 
        /// </summary>
        public override TestAction actionType { get { return TestAction.Attack; } }
        
        /// <summary>
        /// 실제 실행될 내용이 들어가는 것 입니다. Coroutine이기 때문에 무한 루프가 돌아가도록 만든다던가
        /// actionInstance 를 통해 어떤 객체에 대한 액션인지 파악할 수 있습니다.
        /// </summary>
        /// <param name="actionInstance">이니셜라이즈된 객체</param>
        protected override IEnumerator ProcessExecute(ActionInstanceBase actionInstance)
        {
            yield break;
        }
    }

    /// <summary>
    /// Sample Move action with the same empty behavior.
    /// </summary>
    public class TestActionMove : ActionEnum<TestAction>
    {
        public override TestAction actionType { get { return TestAction.Move; } }
        
        protected override IEnumerator ProcessExecute(ActionInstanceBase actionInstance)
        {
            yield break;
        }
    }

    /// <summary>
    /// Fields are matched to TestAction values by name through reflection on TestActionSet.
    /// </summary>
    public class TestActionSet : ActionSetEnum<TestAction>
    {
        public static EnumDelegates<object, ActionBase, TestAction> _delegates =
            new EnumDelegates<object, ActionBase, TestAction>(typeof(TestActionSet));
        
        public override EnumDelegates<object, ActionBase, TestAction> delegates { get { return _delegates; } }
        
        public ActionBase Move;
        public ActionBase Attack;
    }

    public enum TestActionDefault
    {
        Move,
        Attack
    }
    
    /// <summary>
    /// Fields are matched to TestActionDefault values by name through reflection on TestActionDefaultSet.
    /// </summary>
    public class TestActionDefaultSet : ActionSetEnum<TestActionDefault>
    {
        public static EnumDelegates<object, ActionBase, TestActionDefault> _delegates =
            new EnumDelegates<object, ActionBase, TestActionDefault>(typeof(TestActionDefaultSet));
        
        public override EnumDelegates<object, ActionBase, TestActionDefault> delegates { get { return _delegates; } }
        
        public ActionBase Move;
        public ActionBase Attack;
    }
}
