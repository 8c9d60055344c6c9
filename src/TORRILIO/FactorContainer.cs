/*
 * Keeps one character's stats as serialized float fields and exposes each one twice: as a named
 * property and through a Factor key. Every property setter passes its backing field by reference
 * to the inherited UpdateValue, so writes by name and writes through SetValue take the same route.
 * GetValue and SetValue are switch tables from Factor to property; a key with no case logs an
 * error, reads as 0 and drops the write. Awake looks up the owning Actor and Character when they
 * are unassigned, and OnApplyValues clears the recorded attack affector after the base class
 * applies an affector.
 */
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// 속성 주입 컨테이너
	/// </summary>
	public class FactorContainer : ValueContainerEnum_M<Factor>, ICommonFactorContainer
	{
		/// <summary>
		/// Static, so every FactorContainer shares one delegate set, built once for this type when
		/// the class is first used and before any instance exists.
		/// </summary>
		public static FactorDelegates _delegates = new FactorDelegates(typeof(FactorContainer));
		/// <summary>
		/// Returns the shared static object rather than one per container, so the base class sees
		/// the same delegates from every instance.
		/// </summary>
		public override EnumDelegates<object, float, Factor> delegates
		{
			get { return _delegates; }
		}

		/// <summary>
		/// 부모
		/// </summary>
		public Actor actor;
		/// <summary>
		/// Like actor, this is filled in Awake from this object or its parents when it is left
		/// unassigned, and it stays null if no Character is found.
		/// </summary>
		public Character character;

		/// <summary>
		/// 공격 적용한 객체
		/// </summary>
		IValueContainerBase mAttackAppliedAffector = null;

		/// <summary>
		/// 이동속도
		/// </summary>
		[SerializeField] private float _MoveSpeed;

		/// <summary>
		/// 시야 거리
		/// </summary>
		[SerializeField] private float _SightRange;

		/// <summary>
		/// 추격거리
		/// </summary>
		[SerializeField] private float _ChaseRange;

		/// <summary>
		/// 행운
		/// </summary>
		[SerializeField] private float _Luck;

		/// <summary>
		/// 처치경험치
		/// </summary>
		[SerializeField] private float _KillerEXP;

		/// <summary>
		/// 공격시전 거리
		/// </summary>
		[SerializeField] private float _AttackRange;

		/// <summary>
		/// 공격속도
		/// </summary>
		[SerializeField] private float _AttackSpeed = 1;

		/// <summary>
		/// 최소 피해량
		/// </summary>
		[SerializeField] private float _MinDamage = 1;

		/// <summary>
		/// 명중률
		/// </summary>
		[SerializeField] private float _Accuracy;

		/// <summary>
		/// 민첩
		/// </summary>
		[SerializeField] private float _Agility;

		/// <summary>
		/// 적중률
		/// </summary>
		[SerializeField] private float _HitRate;

		/// <summary>
		/// 치명타율
		/// </summary>
		[SerializeField] private float _CriticalRate;

		/// <summary>
		/// 치명타피해
		/// </summary>
		[SerializeField] private float _CriticalHit;

		/// <summary>
		/// 회피배율
		/// </summary>
		[SerializeField] private float _DodgeScale;

		/// <summary>
		/// 디버프방어
		/// </summary>
		[SerializeField] private float _DebuffDefense;

		/// <summary>
		/// 물리피해
		/// </summary>
		[SerializeField] private float _PhysicalDamage;

		/// <summary>
		/// 물리방어력
		/// </summary>
		[SerializeField] private float _PhysicalDefense;

		/// <summary>
		/// 주문피해
		/// </summary>
		[SerializeField] private float _MagicalDamage;

		/// <summary>
		/// 주문방어력
		/// </summary>
		[SerializeField] private float _MagicalDefense;

		/// <summary>
		/// 마비 성공률
		/// </summary>
		[SerializeField] private float _ParalysisRate;

		/// <summary>
		/// 마비 방어력
		/// </summary>
		[SerializeField] private float _ParalysisDefense;

		/// <summary>
		/// 독 피해
		/// </summary>
		[SerializeField] private float _PoisonDamage;

		/// <summary>
		/// 독 저항력
		/// </summary>
		[SerializeField] private float _PoisonDefense;

		/// <summary>
		/// 물약 소지 갯수
		/// </summary>
		[SerializeField] private float _PotionCount;

		/// <summary>
		/// 전리품 소지 용량
		/// </summary>
		[SerializeField] private float _HuntingBagSlot;

		/// <summary>
		/// 반사 시전율
		/// </summary>
		[SerializeField] private float _ReflectionRate;

		/// <summary>
		/// 반사 배율
		/// </summary>
		[SerializeField] private float _ReflectionScale;

		/// <summary>
		/// 물약 사용 방지
		/// </summary>
		[SerializeField] private float _Potionless;

		/// <summary>
		/// 스킬 증감계수
		/// </summary>
		[SerializeField] private float _SkillScale;

		/// <summary>
		/// 물리 증감계수
		/// </summary>
		[SerializeField] private float _PhysicalScale;

		/// <summary>
		/// Every property below has the same shape: the getter returns the serialized field, and
		/// the setter changes the field only through UpdateValue. Adding a stat needs a field, a
		/// property of this shape and a case in both GetValue and SetValue.
		/// </summary>
		[DataObservable]
		public float MoveSpeed
		{
			get { return this._MoveSpeed; }
			set { this.UpdateValue(ref _MoveSpeed, value); }
		}

		[DataObservable]
		public float SightRange
		{
			get { return this._SightRange; }
			set { this.UpdateValue(ref _SightRange, value); }
		}

		[DataObservable]
		public float ChaseRange
		{
			get { return this._ChaseRange; }
			set { this.UpdateValue(ref _ChaseRange, value); }
		}

		[DataObservable]
		public float Luck
		{
			get { return this._Luck; }
			set { this.UpdateValue(ref _Luck, value); }
		}

		[DataObservable]
		public float KillerEXP
		{
			get { return this._KillerEXP; }
			set { this.UpdateValue(ref _KillerEXP, value); }
		}

		[DataObservable]
		public float AttackRange
		{
			get { return this._AttackRange; }
			set { this.UpdateValue(ref _AttackRange, value); }
		}

		/// <summary>
		/// AttackSpeed starts at 1 rather than 0, as MinDamage does; a value serialized with the
		/// object replaces this initializer when Unity loads it.
		/// </summary>
		[DataObservable]
		public float AttackSpeed
		{
			get { return this._AttackSpeed; }
			set { this.UpdateValue(ref _AttackSpeed, value); }
		}

		[DataObservable]
		public float Accuracy
		{
			get { return this._Accuracy; }
			set { this.UpdateValue(ref _Accuracy, value); }
		}

		[DataObservable]
		public float Agility
		{
			get { return this._Agility; }
			set { this.UpdateValue(ref _Agility, value); }
		}

		[DataObservable]
		public float HitRate
		{
			get { return this._HitRate; }
			set { this.UpdateValue(ref _HitRate, value); }
		}

		[DataObservable]
		public float MinDamage
		{
			get { return this._MinDamage; }
			set { this.UpdateValue(ref _MinDamage, value); }
		}

		[DataObservable]
		public float CriticalRate
		{
			get { return this._CriticalRate; }
			set { this.UpdateValue(ref _CriticalRate, value); }
		}

		[DataObservable]
		public float CriticalHit
		{
			get { return this._CriticalHit; }
			set { this.UpdateValue(ref _CriticalHit, value); }
		}

		[DataObservable]
		public float DodgeScale
		{
			get { return this._DodgeScale; }
			set { this.UpdateValue(ref _DodgeScale, value); }
		}

		[DataObservable]
		public float DebuffDefense
		{
			get { return this._DebuffDefense; }
			set { this.UpdateValue(ref _DebuffDefense, value); }
		}

		[DataObservable]
		public float PhysicalDamage
		{
			get { return this._PhysicalDamage; }
			set { this.UpdateValue(ref _PhysicalDamage, value); }
		}

		[DataObservable]
		public float PhysicalDefense
		{
			get { return this._PhysicalDefense; }
			set { this.UpdateValue(ref _PhysicalDefense, value); }
		}

		[DataObservable]
		public float MagicalDamage
		{
			get { return this._MagicalDamage; }
			set { this.UpdateValue(ref _MagicalDamage, value); }
		}

		[DataObservable]
		public float MagicalDefense
		{
			get { return this._MagicalDefense; }
			set { this.UpdateValue(ref _MagicalDefense, value); }
		}

		[DataObservable]
		public float ParalysisRate
		{
			get { return this._ParalysisRate; }
			set { this.UpdateValue(ref _ParalysisRate, value); }
		}

		[DataObservable]
		public float ParalysisDefense
		{
			get { return this._ParalysisDefense; }
			set { this.UpdateValue(ref _ParalysisDefense, value); }
		}

		[DataObservable]
		public float PoisonDamage
		{
			get { return this._PoisonDamage; }
			set { this.UpdateValue(ref _PoisonDamage, value); }
		}

		[DataObservable]
		public float PoisonDefense
		{
			get { return this._PoisonDefense; }
			set { this.UpdateValue(ref _PoisonDefense, value); }
		}

		[DataObservable]
		public float PotionCount
		{
			get { return this._PotionCount; }
			set { this.UpdateValue(ref _PotionCount, value); }
		}

		[DataObservable]
		public float HuntingBagSlot
		{
			get { return this._HuntingBagSlot; }
			set { this.UpdateValue(ref _HuntingBagSlot, value); }
		}

		[DataObservable]
		public float ReflectionRate
		{
			get { return this._ReflectionRate; }
			set { this.UpdateValue(ref _ReflectionRate, value); }
		}

		[DataObservable]
		public float ReflectionScale
		{
			get { return this._ReflectionScale; }
			set { this.UpdateValue(ref _ReflectionScale, value); }
		}

		[DataObservable]
		public float Potionless
		{
			get { return this._Potionless; }
			set { this.UpdateValue(ref _Potionless, value); }
		}

		[DataObservable]
		public float SkillScale
		{
			get { return this._SkillScale; }
			set { this.UpdateValue(ref _SkillScale, value); }
		}

		[DataObservable]
		public float PhysicalScale
		{
			// SkillScale, PhysicalScale and most other fields start at 0; only AttackSpeed and
			// MinDamage have nonzero initializers.
			get { return this._PhysicalScale; }
			set { this.UpdateValue(ref _PhysicalScale, value); }
		}

		protected override void Awake()
		{
			// Base Awake runs first, so the inherited setup is finished before the owner
			// references are looked up.
			base.Awake();

			// Unity's object truth test treats both null and destroyed references as missing, so
			// an Actor assigned in the inspector is kept and only a missing one is searched for.
			if (!this.actor)
			{
				// GetComponentInParent checks this GameObject first and then its ancestors; if
				// none has an Actor, the field stays null.
				this.actor = this.GetComponentInParent<Actor>();
			}

			// This lookup is independent of the actor lookup, so the two may come from different
			// objects in the hierarchy, or one may be found without the other.
			if (!this.character)
			{
				this.character = this.GetComponentInParent<Character>();
			}
		}

		/// <summary>
		/// Runs the inherited application of the affector's values first, then clears the recorded
		/// attack affector, so after every apply it starts out empty again.
		/// </summary>
		public override void OnApplyValues(IValueContainerBase affector)
		{
			base.OnApplyValues(affector);

			// 공격 적용한 Affector 해제
			this.mAttackAppliedAffector = null;
		}

		/// <summary>
		/// Maps a Factor key to its property; for example, GetValue(Factor.Luck) returns the Luck
		/// property, which reads _Luck. Reads go through the properties rather than the fields, so
		/// changing a getter also changes what this returns.
		/// </summary>
		public override float GetValue(Factor enumValue)
		{
			switch (enumValue)
			{
				case Factor.MoveSpeed:
					return this.MoveSpeed;
				case Factor.SightRange:
					return this.SightRange;
				case Factor.ChaseRange:
					return this.ChaseRange;
				case Factor.Luck:
					return this.Luck;
				case Factor.KillerEXP:
					return this.KillerEXP;
				case Factor.AttackRange:
					return this.AttackRange;
				case Factor.AttackSpeed:
					return this.AttackSpeed;
				case Factor.MinDamage:
					return this.MinDamage;
				case Factor.Accuracy:
					return this.Accuracy;
				case Factor.Agility:
					return this.Agility;
				case Factor.HitRate:
					return this.HitRate;
				case Factor.CriticalRate:
					return this.CriticalRate;
				case Factor.CriticalHit:
					return this.CriticalHit;
				case Factor.DodgeScale:
					return this.DodgeScale;
				case Factor.DebuffDefense:
					return this.DebuffDefense;
				case Factor.PhysicalDamage:
					return this.PhysicalDamage;
				case Factor.PhysicalDefense:
					return this.PhysicalDefense;
				case Factor.MagicalDamage:
					return this.MagicalDamage;
				case Factor.MagicalDefense:
					return this.MagicalDefense;
				case Factor.ParalysisRate:
					return this.ParalysisRate;
				case Factor.ParalysisDefense:
					return this.ParalysisDefense;
				case Factor.PoisonDamage:
					return this.PoisonDamage;
				case Factor.PoisonDefense:
					return this.PoisonDefense;
				case Factor.PotionCount:
					return this.PotionCount;
				case Factor.HuntingBagSlot:
					return this.HuntingBagSlot;
				case Factor.ReflectionRate:
					return this.ReflectionRate;
				case Factor.ReflectionScale:
					return this.ReflectionScale;
				case Factor.Potionless:
					return this.Potionless;
				case Factor.SkillScale:
					return this.SkillScale;
				case Factor.PhysicalScale:
					return this.PhysicalScale;
			}

			// This line is reached only when the key matches no case above, such as a Factor
			// member with no matching property, and the logged message names that key.
			LogMon.LogError("FactorContainer.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
			// Zero is a fallback, so a caller cannot tell from the result alone whether a stat is
			// missing or its value is 0.
			return 0;
		}

		/// <summary>
		/// Writes by key through the matching property setter, so SetValue(Factor.MoveSpeed, 3.5f)
		/// reaches UpdateValue exactly as MoveSpeed = 3.5f would.
		/// </summary>
		public override void SetValue(Factor enumValue, float value)
		{
			switch (enumValue)
			{
				case Factor.MoveSpeed:
					this.MoveSpeed = value;
					break;
				case Factor.SightRange:
					this.SightRange = value;
					break;
				case Factor.ChaseRange:
					this.ChaseRange = value;
					break;
				case Factor.Luck:
					this.Luck = value;
					break;
				case Factor.KillerEXP:
					this.KillerEXP = value;
					break;
				case Factor.AttackRange:
					this.AttackRange = value;
					break;
				case Factor.AttackSpeed:
					this.AttackSpeed = value;
					break;
				case Factor.MinDamage:
					this.MinDamage = value;
					break;
				case Factor.Accuracy:
					this.Accuracy = value;
					break;
				case Factor.Agility:
					this.Agility = value;
					break;
				case Factor.HitRate:
					this.HitRate = value;
					break;
				case Factor.CriticalRate:
					this.CriticalRate = value;
					break;
				case Factor.CriticalHit:
					this.CriticalHit = value;
					break;
				case Factor.DodgeScale:
					this.DodgeScale = value;
					break;
				case Factor.DebuffDefense:
					this.DebuffDefense = value;
					break;
				case Factor.PhysicalDamage:
					this.PhysicalDamage = value;
					break;
				case Factor.PhysicalDefense:
					this.PhysicalDefense = value;
					break;
				case Factor.MagicalDamage:
					this.MagicalDamage = value;
					break;
				case Factor.MagicalDefense:
					this.MagicalDefense = value;
					break;
				case Factor.ParalysisRate:
					this.ParalysisRate = value;
					break;
				case Factor.ParalysisDefense:
					this.ParalysisDefense = value;
					break;
				case Factor.PoisonDamage:
					this.PoisonDamage = value;
					break;
				case Factor.PoisonDefense:
					this.PoisonDefense = value;
					break;
				case Factor.PotionCount:
					this.PotionCount = value;
					break;
				case Factor.HuntingBagSlot:
					this.HuntingBagSlot = value;
					break;
				case Factor.ReflectionRate:
					this.ReflectionRate = value;
					break;
				case Factor.ReflectionScale:
					this.ReflectionScale = value;
					break;
				case Factor.Potionless:
					this.Potionless = value;
					break;
				case Factor.SkillScale:
					this.SkillScale = value;
					break;
				case Factor.PhysicalScale:
					// Each case ends with break, so a call sets exactly one property.
					this.PhysicalScale = value;
					break;
				// An unmapped key changes no field and never reaches UpdateValue; only the error
				// log records the attempt.
				default:
					LogMon.LogError("FactorContainer.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
					break;
			}
		}
	}
}
