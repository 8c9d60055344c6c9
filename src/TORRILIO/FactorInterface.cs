/*
 * Stat containers: IFactorContainer reads and writes float values keyed by a Factor code, and
 * ICommonFactorContainer adds named float properties whose names match Factor members. Both also
 * take on the NorneFen container and data interfaces listed on IFactorContainer.
 */
using NorneFen;

namespace TORRILIO
{
	/// <summary>
	/// The float type argument on IObjectContainerEnumBase matches the float values used by
	/// GetValue and SetValue.
	/// </summary>
	public interface IFactorContainer : NorneFen.GDK.IValueContainerBase, NorneFen.GDK.IObjectContainerEnumBase<float>, NorneFen.GDK.IObjectContainerBase, NorneFen.IDataContainer
	{
		float GetValue(Factor enumValue);
		void SetValue(Factor enumValue, float value);
	}

	/// <summary>
	/// Property names match Factor members, such as MoveSpeed for Factor.MoveSpeed (100); not every
	/// Factor has a property here, e.g. HP and Level.
	/// </summary>
	public interface ICommonFactorContainer : IFactorContainer
	{
		/// <summary>
		/// Each property in this interface carries DataObservable.
		/// </summary>
		[DataObservable]
		float MoveSpeed { get; set; }
		[DataObservable]
		float SightRange { get; set; }
		[DataObservable]
		float ChaseRange { get; set; }
		[DataObservable]
		float Luck { get; set; }
		[DataObservable]
		float KillerEXP { get; set; }
		[DataObservable]
		float AttackRange { get; set; }
		[DataObservable]
		float AttackSpeed { get; set; }

		[DataObservable]
		float Accuracy { get; set; }
		[DataObservable]
		float Agility { get; set; }
		[DataObservable]
		float MinDamage { get; set; }
		[DataObservable]
		float HitRate { get; set; }
		[DataObservable]
		float CriticalRate { get; set; }
		[DataObservable]
		float CriticalHit { get; set; }
		[DataObservable]
		float DodgeScale { get; set; }
		[DataObservable]
		float DebuffDefense { get; set; }

		/// <summary>
		/// These pairs mirror Factor's 400 to 431 blocks: Physical, Magical, Paralysis and Poison
		/// damage and defense.
		/// </summary>
		[DataObservable]
		float PhysicalDamage { get; set; }
		[DataObservable]
		float PhysicalDefense { get; set; }

		[DataObservable]
		float MagicalDamage { get; set; }
		[DataObservable]
		float MagicalDefense { get; set; }

		[DataObservable]
		float ParalysisRate { get; set; }
		[DataObservable]
		float ParalysisDefense { get; set; }

		[DataObservable]
		float PoisonDamage { get; set; }
		[DataObservable]
		float PoisonDefense { get; set; }

		[DataObservable]
		float PotionCount { get; set; }
		[DataObservable]
		float HuntingBagSlot { get; set; }

		// skill factors
		[DataObservable]
		float ReflectionRate { get; set; }
		[DataObservable]
		float ReflectionScale { get; set; }
		[DataObservable]
		float Potionless { get; set; }
		[DataObservable]
		float SkillScale { get; set; }
		[DataObservable]
		float PhysicalScale { get; set; }
	}
}
