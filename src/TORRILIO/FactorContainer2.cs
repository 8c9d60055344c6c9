using UnityEngine;
using System;
using NorneFen.GDK;

namespace TORRILIO
{
	// ICommonFactorContainer stands again, fuller, in FactorInterface.cs, which is built; this
	// empty copy is not.
#if EMPTY_FACTOR_INTERFACE_COPIES
	/// <summary>
	/// Empty marker interface. It declares no members, so implementing it adds no obligations.
	/// </summary>
	public interface ICommonFactorContainer
	{
	}
#endif

	/// <summary>
	/// Holds a character's adjustable stats as float values keyed by Factor. Each stat has a
	/// serialized backing field and an observable property that reports its changes. It can be read
	/// or written either by property or by kind through GetValue and SetValue. Count-like stats
	/// such as PotionCount, HuntingBagSlot and EntranceTicket are floats too, because the base
	/// container is typed on float.
	/// </summary>
	[System.Serializable]
	public class FactorContainer2 : NorneFen.GDK.ValueContainerEnum_NM<Factor>, ICommonFactorContainer, IFactorContainer
	{
		/// <summary>
		/// Parameterless, so the container can be created with no arguments. All stats start at
		/// their field initialisers: 0 except AttackSpeed and MinDamage.
		/// </summary>
		public FactorContainer2()
		{
		}

		/// <summary>
		/// Public references set from outside. Nothing in this class reads them or checks them for
		/// null.
		/// </summary>
		public Actor actor;
		public Character character;

		/// <summary>
		/// Hands the base class the shared static delegates instead of a per-instance set. All
		/// containers of this type therefore use the same delegate table.
		/// </summary>
		public override NorneFen.GDK.EnumDelegates<object, float, Factor> delegates
		{
			get {
				return _delegates;
			}
		}

		/// <summary>
		/// Static, so one FactorDelegates instance, built for this type, is shared by every
		/// container. It is created when the class is first used, and anything stored in it is
		/// common to all instances.
		/// </summary>
		public static FactorDelegates _delegates = new FactorDelegates( typeof(FactorContainer2) );

		NorneFen.GDK.IValueContainerBase mAttackAppliedAffector;

		/// <summary>
		/// Applies the affector's values through the base first and only then clears
		/// mAttackAppliedAffector. The clear runs after every base apply, so the field never
		/// carries over from one application to the next.
		/// </summary>
		public override void OnApplyValues( NorneFen.GDK.IValueContainerBase affector )
		{
			base.OnApplyValues( affector );
			mAttackAppliedAffector = null;
		}

		[NorneFen.DataObservable]
		public float MoveSpeed
		{
			get { return _MoveSpeed;}
			// The name passed to UpdateValue is the label observers see for this change. It must
			// be kept identical to the property name, and a renamed property needs this string
			// updated by hand. The same rule holds for every stat setter below.
			set { this.UpdateValue(ref _MoveSpeed, value, "MoveSpeed"); }
		}

		/// <summary>
		/// The value lives in this serialized private field so it is saved with the object and
		/// editable in the inspector. The public property is the path that reports changes, and a
		/// write straight to the field skips UpdateValue.
		/// </summary>
		[UnityEngine.SerializeField]
		private float _MoveSpeed;


		[NorneFen.DataObservable]
		public float SightRange
		{
			get { return _SightRange;}
			set { this.UpdateValue(ref _SightRange, value, "SightRange"); }
		}

		[UnityEngine.SerializeField]
		private float _SightRange;


		[NorneFen.DataObservable]
		public float ChaseRange
        {
			get { return _ChaseRange;}
			set { this.UpdateValue(ref _ChaseRange, value, "ChaseRange"); }
		}

		[UnityEngine.SerializeField]
		private float _ChaseRange;


		[NorneFen.DataObservable]
		public float Luck
        {
			get { return _Luck;}
			set { this.UpdateValue(ref _Luck, value, "Luck"); }
		}

		[UnityEngine.SerializeField]
		private float _Luck;


		[NorneFen.DataObservable]
		public float KillerEXP
        {
			get { return _KillerEXP;}
			set { this.UpdateValue(ref _KillerEXP, value, "KillerEXP"); }
		}
        [UnityEngine.SerializeField]
        private float _KillerEXP;

        [NorneFen.DataObservable]
        public float EXPBonus
        {
            get { return _EXPBonus;}
            set { this.UpdateValue(ref _EXPBonus, value, "EXPBonus"); }
        }
        [UnityEngine.SerializeField]
        private float _EXPBonus;


		[NorneFen.DataObservable]
		public float MPDiscount
        {
			get { return _MPDiscount;}
			set { this.UpdateValue(ref _MPDiscount, value, "MPDiscount"); }
		}

		[UnityEngine.SerializeField]
		private float _MPDiscount;


		[NorneFen.DataObservable]
		public float AttackRange
        {
			get { return _AttackRange;}
			set { this.UpdateValue(ref _AttackRange, value, "AttackRange"); }
		}

		[UnityEngine.SerializeField]
		private float _AttackRange;


		[NorneFen.DataObservable]
		public float AttackSpeed
        {
			get { return _AttackSpeed;}
			set { this.UpdateValue(ref _AttackSpeed, value, "AttackSpeed"); }
		}
		[UnityEngine.SerializeField]
		private float _AttackSpeed = 1;

		[NorneFen.DataObservable]
		public float MinDamage
		{
			get { return _MinDamage;}
			set { this.UpdateValue(ref _MinDamage, value, "MinDamage"); }
		}
		[UnityEngine.SerializeField]
		private float _MinDamage = 1;

		[NorneFen.DataObservable]
		public float Accuracy
        {
			get { return _Accuracy;}
			set { this.UpdateValue(ref _Accuracy, value, "Accuracy"); }
		}

		[UnityEngine.SerializeField]
		private float _Accuracy;


		[NorneFen.DataObservable]
		public float Agility
        {
			get { return _Agility;}
			set { this.UpdateValue(ref _Agility, value, "Agility"); }
		}

		[UnityEngine.SerializeField]
		private float _Agility;


		[NorneFen.DataObservable]
		public float CriticalRate
        {
			get { return _CriticalRate;}
			set { this.UpdateValue(ref _CriticalRate, value, "CriticalRate"); }
		}

		[UnityEngine.SerializeField]
		private float _CriticalRate;

        [NorneFen.DataObservable]
        public float CriticalHit
        {
            get { return _CriticalHit;}
            set { this.UpdateValue(ref _CriticalHit, value, "CriticalHit"); }
        }
        [UnityEngine.SerializeField]
        private float _CriticalHit;


		[NorneFen.DataObservable]
		public float DodgeScale
        {
			get { return _DodgeScale;}
			set { this.UpdateValue(ref _DodgeScale, value, "DodgeScale"); }
		}

		[UnityEngine.SerializeField]
		private float _DodgeScale;


		[NorneFen.DataObservable]
		public float HitRate
        {
			get { return _HitRate;}
			set { this.UpdateValue(ref _HitRate, value, "HitRate"); }
		}

		[UnityEngine.SerializeField]
		private float _HitRate;


		[NorneFen.DataObservable]
		public float PKDamage
        {
			get { return _PKDamage;}
			set { this.UpdateValue(ref _PKDamage, value, "PKDamage"); }
		}

		[UnityEngine.SerializeField]
		private float _PKDamage;


		[NorneFen.DataObservable]
		public float MonsterSight
        {
			get { return _MonsterSight;}
			set { this.UpdateValue(ref _MonsterSight, value, "MonsterSight"); }
		}

		[UnityEngine.SerializeField]
		private float _MonsterSight;


		[NorneFen.DataObservable]
		public float DebuffDefense
        {
			get { return _DebuffDefense;}
			set { this.UpdateValue(ref _DebuffDefense, value, "DebuffDefense"); }
		}
        [UnityEngine.SerializeField]
        private float _DebuffDefense;

        [NorneFen.DataObservable]
        public float PhysicalDamage
        {
            get { return _PhysicalDamage;}
            set { this.UpdateValue(ref _PhysicalDamage, value, "PhysicalDamage"); }
        }

        [UnityEngine.SerializeField]
        private float _PhysicalDamage;


        [NorneFen.DataObservable]
        public float PhysicalDefense
        {
            get { return _PhysicalDefense;}
            set { this.UpdateValue(ref _PhysicalDefense, value, "PhysicalDefense"); }
        }

        [UnityEngine.SerializeField]
        private float _PhysicalDefense;


        [NorneFen.DataObservable]
        public float MagicalDamage
        {
            get { return _MagicalDamage;}
            set { this.UpdateValue(ref _MagicalDamage, value, "MagicalDamage"); }
        }

        [UnityEngine.SerializeField]
        private float _MagicalDamage;


        [NorneFen.DataObservable]
        public float MagicalDefense
        {
            get { return _MagicalDefense;}
            set { this.UpdateValue(ref _MagicalDefense, value, "MagicalDefense"); }
        }

        [UnityEngine.SerializeField]
        private float _MagicalDefense;


        [NorneFen.DataObservable]
        public float ParalysisRate
        {
            get { return _ParalysisRate;}
            set { this.UpdateValue(ref _ParalysisRate, value, "ParalysisRate"); }
        }

        [UnityEngine.SerializeField]
        private float _ParalysisRate;


        [NorneFen.DataObservable]
        public float ParalysisDefense
        {
            get { return _ParalysisDefense;}
            set { this.UpdateValue(ref _ParalysisDefense, value, "ParalysisDefense"); }
        }

        [UnityEngine.SerializeField]
        private float _ParalysisDefense;


        [NorneFen.DataObservable]
        public float PoisonDamage
        {
            get { return _PoisonDamage;}
            set { this.UpdateValue(ref _PoisonDamage, value, "PoisonDamage"); }
        }

        [UnityEngine.SerializeField]
        private float _PoisonDamage;


        [NorneFen.DataObservable]
        public float PoisonDefense
        {
            get { return _PoisonDefense;}
            set { this.UpdateValue(ref _PoisonDefense, value, "PoisonDefense"); }
        }

        [UnityEngine.SerializeField]
        private float _PoisonDefense;



        /// <summary>
        /// Kept as a float like every other stat, so a whole-number count has to be rounded or
        /// truncated by the reader. Setting it goes through UpdateValue like the rest.
        /// </summary>
        [NorneFen.DataObservable]
        public float PotionCount
        {
            get { return _PotionCount;}
            set { this.UpdateValue(ref _PotionCount, value, "PotionCount"); }
        }
        [UnityEngine.SerializeField]
        private float _PotionCount;

        [NorneFen.DataObservable]
        public float PotionPoint
        {
            get { return _PotionPoint;}
            set { this.UpdateValue(ref _PotionPoint, value, "PotionPoint"); }
        }
        [UnityEngine.SerializeField]
        private float _PotionPoint;

        [NorneFen.DataObservable]
        public float PotionPointScale
        {
            get { return _PotionPointScale;}
            set { this.UpdateValue(ref _PotionPointScale, value, "PotionPointScale"); }
        }
        [UnityEngine.SerializeField]
        private float _PotionPointScale;

        [NorneFen.DataObservable]
        public float PotionPrice
        {
            get { return _PotionPrice;}
            set { this.UpdateValue(ref _PotionPrice, value, "PotionPrice"); }
        }
        [UnityEngine.SerializeField]
        private float _PotionPrice;


        [NorneFen.DataObservable]
        public float HuntingBagSlot
        {
            get { return _HuntingBagSlot;}
            set { this.UpdateValue(ref _HuntingBagSlot, value, "HuntingBagSlot"); }
        }
        [UnityEngine.SerializeField]
        private float _HuntingBagSlot;
        
        [NorneFen.DataObservable]
        public float EntranceTicket
        {
            get { return _EntranceTicket;}
            set { this.UpdateValue(ref _EntranceTicket, value, "EntranceTicket"); }
        }
        [UnityEngine.SerializeField]
        private float _EntranceTicket;

        [NorneFen.DataObservable]
        public float EntranceTicketDiscount
        {
            get { return _EntranceTicketDiscount;}
            set { this.UpdateValue(ref _EntranceTicketDiscount, value, "EntranceTicketDiscount"); }
        }
        [UnityEngine.SerializeField]
        private float _EntranceTicketDiscount;
        
        
        [NorneFen.DataObservable]
        public float GoldDrop
        {
            get { return _GoldDrop;}
            set{ this.UpdateValue(ref _GoldDrop, value, "GoldDrop"); }
        }
        [UnityEngine.SerializeField]
        private float _GoldDrop;

        [NorneFen.DataObservable]
        public float CoolTime
        {
            get { return _CoolTime;}
            set { this.UpdateValue(ref _CoolTime, value, "CoolTime"); }
        }
        [UnityEngine.SerializeField]
        private float _CoolTime;

        [NorneFen.DataObservable]
        public float CoolTimeDiscount
        {
            get { return _CoolTimeDiscount;}
            set{ this.UpdateValue(ref _CoolTimeDiscount, value, "CoolTimeDiscount"); }
        }
        [UnityEngine.SerializeField]
        private float _CoolTimeDiscount;


        [NorneFen.DataObservable]
        public float AutoSkill
        {
            get { return _AutoSkill;}
            set { this.UpdateValue(ref _AutoSkill, value, "AutoSkill"); }
        }
        [UnityEngine.SerializeField]
        private float _AutoSkill;


        [NorneFen.DataObservable]
        public float Stun
        {
            get { return _Stun;}
            set { this.UpdateValue(ref _Stun, value, "Stun"); }
        }
        [UnityEngine.SerializeField]
        private float _Stun;


        [NorneFen.DataObservable]
        public float PowerHit
        {
            get { return _PowerHit;}
            set { this.UpdateValue(ref _PowerHit, value, "PowerHit"); }
        }
        [UnityEngine.SerializeField]
        private float _PowerHit;


        [NorneFen.DataObservable]
        public float ReflectionRate
        {
            get { return _ReflectionRate;}
            set { this.UpdateValue(ref _ReflectionRate, value, "ReflectionRate"); }
        }
        [UnityEngine.SerializeField]
        private float _ReflectionRate;


        [NorneFen.DataObservable]
        public float ReflectionScale
        {
            get { return _ReflectionScale;}
            set { this.UpdateValue(ref _ReflectionScale, value, "ReflectionScale"); }
        }
        [UnityEngine.SerializeField]
        private float _ReflectionScale;


        [NorneFen.DataObservable]
        public float Potionless
        {
            get { return _Potionless;}
            set { this.UpdateValue(ref _Potionless, value, "Potionless"); }
        }
        [UnityEngine.SerializeField]
        private float _Potionless;


        [NorneFen.DataObservable]
        public float SkillScale
        {
            get { return _SkillScale;}
            set { this.UpdateValue(ref _SkillScale, value, "SkillScale"); }
        }
        [UnityEngine.SerializeField]
        private float _SkillScale;


        [NorneFen.DataObservable]
        public float PhysicalScale
        {
            get { return _PhysicalScale;}
            set { this.UpdateValue(ref _PhysicalScale, value, "PhysicalScale"); }
        }
        [UnityEngine.SerializeField]
        private float _PhysicalScale;


        [NorneFen.DataObservable]
        public float StunDefense
        {
            get { return _StunDefense;}
            set { this.UpdateValue(ref _StunDefense, value, "StunDefense"); }
        }
        [UnityEngine.SerializeField]
        private float _StunDefense;
        
        [NorneFen.DataObservable]
        public float PetHungerSpeed
        {
            get { return _PetHungerSpeed;}
            set { this.UpdateValue(ref _PetHungerSpeed, value, "PetHungerSpeed"); }
        }
        [UnityEngine.SerializeField]
        private float _PetHungerSpeed;
        
        [NorneFen.DataObservable]
		public float MaxPKRate
		{
			get { return _MaxPKRate;}
			set { this.UpdateValue(ref _MaxPKRate, value, "MaxPKRate"); }
		}
		[UnityEngine.SerializeField]
		private float _MaxPKRate;

		[NorneFen.DataObservable]
		public float HotTimeBonus
		{
			get { return _HotTimeBonus;}
			set { this.UpdateValue(ref _HotTimeBonus, value, "HotTimeBonus"); }
		}
		[UnityEngine.SerializeField]
		private float _HotTimeBonus;

		/// <summary>
		/// Returns the stat for the given kind. Every Factor member that should be readable needs a
		/// case here, and SetValue needs the matching case. A kind with no case logs an error and
		/// reads as 0, which callers cannot tell apart from a stat that really is 0.
		/// </summary>
		public override float GetValue( Factor enumValue )
		{
			switch (enumValue)
			{
			// Reads go through the property getters, which return the backing field with no
			// conversion or scaling.
			case Factor.MoveSpeed: return MoveSpeed;
			case Factor.SightRange: return SightRange;
			case Factor.ChaseRange: return ChaseRange;
			case Factor.Luck: return Luck;
			case Factor.KillerEXP: return KillerEXP;
			case Factor.EXPBonus: return EXPBonus;
			case Factor.MPDiscount: return MPDiscount;
			case Factor.AttackRange: return AttackRange;
			case Factor.AttackSpeed: return AttackSpeed;
			case Factor.MinDamage: return MinDamage;
			case Factor.Accuracy: return Accuracy;
			case Factor.Agility: return Agility;
			case Factor.CriticalRate: return CriticalRate;
			case Factor.CriticalHit: return CriticalHit;
			case Factor.DodgeScale: return DodgeScale;
			case Factor.HitRate : return HitRate;
			case Factor.PKDamage : return PKDamage;
			case Factor.MonsterSight : return MonsterSight;
			case Factor.DebuffDefense : return DebuffDefense;
			case Factor.PhysicalDamage: return PhysicalDamage;
			case Factor.PhysicalDefense: return PhysicalDefense;
			case Factor.MagicalDamage: return MagicalDamage;
			case Factor.MagicalDefense: return MagicalDefense;
			case Factor.ParalysisRate: return ParalysisRate;
			case Factor.ParalysisDefense: return ParalysisDefense;
			case Factor.PoisonDamage: return PoisonDamage;
			case Factor.PoisonDefense: return PoisonDefense;
			case Factor.PotionCount: return PotionCount;
			case Factor.PotionPoint: return PotionPoint;
			case Factor.PotionPointScale: return PotionPointScale;
			case Factor.PotionPrice: return PotionPrice;
			case Factor.HuntingBagSlot: return HuntingBagSlot;
			case Factor.EntranceTicket: return EntranceTicket;
			case Factor.EntranceTicketDiscount: return EntranceTicketDiscount;
			case Factor.GoldDrop: return GoldDrop;
			case Factor.CoolTime: return CoolTime;
			case Factor.CoolTimeDiscount: return CoolTimeDiscount;
			case Factor.AutoSkill: return AutoSkill;
			case Factor.Stun: return Stun;
			case Factor.PowerHit: return PowerHit;
			case Factor.ReflectionRate: return ReflectionRate;
			case Factor.ReflectionScale: return ReflectionScale;
			case Factor.Potionless: return Potionless;
			case Factor.SkillScale: return SkillScale;
			case Factor.PhysicalScale: return PhysicalScale;
			case Factor.StunDefense: return StunDefense;
			case Factor.PetHungerSpeed: return PetHungerSpeed;
			case Factor.MaxPKRate : return MaxPKRate;
			case Factor.HotTimeBonus: return HotTimeBonus;
			default:
				// The returned 0 is the same value an unset stat has, so this log line is the only
				// sign that a kind has no case.
				NorneFen.LogMon.LogError("FactorContainer2.GetValue() error : has no value("+enumValue.ToString()+") !!!");
				return 0;
			}
		}

		/// <summary>
		/// Writes route through the properties rather than the fields, so a change made by kind
		/// still goes through UpdateValue and reaches observers the same way a direct property
		/// assignment does. An unknown kind is logged and the value is dropped: nothing is stored
		/// and nothing is reported.
		/// </summary>
		public override void SetValue( Factor enumValue, float value )
		{
			switch (enumValue)
			{
			// The order of these cases has no effect. Each kind maps to exactly one property, and
			// a new Factor member needs a line here and in GetValue or it falls into the default
			// branch.
			case Factor.MoveSpeed: MoveSpeed = value; break;
			case Factor.SightRange: SightRange = value; break;
			case Factor.ChaseRange: ChaseRange = value; break;
			case Factor.Luck: Luck = value; break;
			case Factor.KillerEXP: KillerEXP = value; break;
			case Factor.EXPBonus: EXPBonus = value; break;
			case Factor.MPDiscount: MPDiscount = value; break;
			case Factor.AttackRange: AttackRange = value; break;
			case Factor.AttackSpeed: AttackSpeed = value; break;
			case Factor.MinDamage: MinDamage = value; break;
			case Factor.Accuracy: Accuracy = value; break;
			case Factor.Agility: Agility = value; break;
			case Factor.CriticalRate: CriticalRate = value; break;
			case Factor.CriticalHit: CriticalHit = value; break;
			case Factor.DodgeScale: DodgeScale = value; break;
			case Factor.HitRate : HitRate = value; break;
			case Factor.PKDamage : PKDamage = value; break;
			case Factor.MonsterSight : MonsterSight = value; break;
			case Factor.DebuffDefense : DebuffDefense = value; break;
			case Factor.PhysicalDamage: PhysicalDamage = value; break;
			case Factor.PhysicalDefense: PhysicalDefense = value; break;
			case Factor.MagicalDamage: MagicalDamage = value; break;
			case Factor.MagicalDefense: MagicalDefense = value; break;
			case Factor.ParalysisRate: ParalysisRate = value; break;
			case Factor.ParalysisDefense: ParalysisDefense = value; break;
			case Factor.PoisonDamage: PoisonDamage = value; break;
			case Factor.PoisonDefense: PoisonDefense = value; break;
			case Factor.PotionCount: PotionCount = value; break;
			case Factor.PotionPoint: PotionPoint = value; break;
			case Factor.PotionPointScale: PotionPointScale = value; break;
			case Factor.PotionPrice: PotionPrice = value; break;
			case Factor.HuntingBagSlot: HuntingBagSlot = value; break;
			case Factor.EntranceTicket: EntranceTicket = value; break;
			case Factor.EntranceTicketDiscount: EntranceTicketDiscount = value; break;
			case Factor.GoldDrop: GoldDrop = value; break;
			case Factor.CoolTime: CoolTime = value; break;
			case Factor.CoolTimeDiscount: CoolTimeDiscount = value; break;
			case Factor.AutoSkill: AutoSkill = value; break;
			case Factor.Stun: Stun = value; break;
			case Factor.PowerHit: PowerHit = value; break;
			case Factor.ReflectionRate: ReflectionRate = value; break;
			case Factor.ReflectionScale: ReflectionScale = value; break;
			case Factor.Potionless: Potionless = value; break;
			case Factor.SkillScale: SkillScale = value; break;
			case Factor.PhysicalScale: PhysicalScale = value; break;
			case Factor.StunDefense: StunDefense = value; break;
			case Factor.PetHungerSpeed: PetHungerSpeed = value; break;
			case Factor.MaxPKRate : MaxPKRate = value; break;
			case Factor.HotTimeBonus: HotTimeBonus = value; break;
			default:
				// Unlike GetValue, nothing is returned here. A write to an unmapped kind is lost
				// except for this log line.
				NorneFen.LogMon.LogError("FactorContainer2.SetValue() error : has no value("+enumValue.ToString()+") !!!");
				break;
			}
		}
	}
}
