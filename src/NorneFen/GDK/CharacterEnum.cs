using UnityEngine;

namespace NorneFen.GDK
{
	/// <summary>
	/// 캐릭터에 대한 정보를 가지는 컴포넌트
	/// * 이 컴포넌트가 없으면 캐릭터로 동작할 수 없다.
	/// </summary>
	public class	CharacterEnum<T>	: Character where T : struct, System.IComparable, System.IConvertible, System.IFormattable
	{
		#region 외부 유닛, 컴포넌트
		/// <summary>
		/// Null when the actor isn't an ActorEnum&lt;T&gt;, and in that case both methods below
		/// refuse to act.
		/// </summary>
		new public ActorEnum<T>			actor { get { return base.actor as ActorEnum<T>; } }
		#endregion
		#region 행동 함수

		#region Execute Action

		/// <summary>
		/// 실행 가능한 행동인지 여부를 반환한다.
		/// </summary>
		public bool IsExecutable(T actionType, ActorBase target, object arg)
		{
			if (!actor)
				return false;
			return actor.IsExecutable(actionType, target, arg);
		}

		/// <summary>
		/// 실행 명령을 전달한다.
		/// </summary>
		public ActionInstanceBase Execute(T actionType, ActorBase target, object arg)
		{
			if (!actor)
				return null;
			return actor.Execute(actionType, target, arg);
		}
		#endregion

		#endregion
	}
}
