/*
 * Stat identifiers with explicit numbers grouped by hundreds, for example 1xx movement and sight,
 * 3xx attack figures, 4xx damage and defense, 5xx potions and bags, 6xx skills. Gaps inside blocks
 * are deliberate numbering, so a new member should take a free number in its block rather than
 * shift others.
 */
namespace TORRILIO
{
	public enum Factor
	{
		None = 0,
		MoveSpeed = 100,
		SightRange = 101,
		ChaseRange = 102,
		Luck = 103,

		/// <summary>
		/// Tens split this block: 20x level, 21x experience, 22x HP, 23x MP.
		/// </summary>
		MaxLevel = 200,
		Level = 201,
		MaxEXP = 210,
		EXP = 211,
		EXPRate = 212,
		KillerEXP = 213,
		EXPBonus = 214,

		MaxHP = 220,
		HP = 221,
		HPRate = 222,
		MaxMP = 230,
		MP = 231,
		MPRate = 232,
		MPDiscount = 233,

		AttackRange = 300,
		AttackSpeed = 302,
		MinDamage = 303,
		Accuracy = 304,
		Agility = 305,
		CriticalHit = 306,
		DamageScale = 307,
		DodgeScale = 308,
		CriticalRate = 309,
		HitRate = 310,
		PKDamage = 311,
		MonsterSight = 312,

		DebuffDefense = 350,

		/// <summary>
		/// Each damage kind has its own tens step, with damage ending in 0 and its defense in 1,
		/// e.g. Magical 410 and 411.
		/// </summary>
		PhysicalDamage = 400,
		PhysicalDefense = 401,

		MagicalDamage = 410,
		MagicalDefense = 411,

		ParalysisRate = 420,
		ParalysisDefense = 421,

		PoisonDamage = 430,
		PoisonDefense = 431,

		PotionCount = 500,
		PotionPoint = 501,
		PotionPrice = 502,
		PotionPointScale = 503,
		HuntingBagSlot = 510,
		EntranceTicket = 511,
		GoldDrop = 512,
		EntranceTicketDiscount = 513,

		SkillDuration = 600,
		CoolTime = 601,
		AutoSkill = 602,
		CoolTimeDiscount = 603,

		Stun = 650,
		PowerHit = 651,
		ReflectionRate = 652,
		ReflectionScale = 653,
		Potionless = 654,
		SkillScale = 655,
		PhysicalScale = 656,
		HPDrain = 657,
		Heal = 658,
		StunDefense = 659,
	
		PetHungerSpeed = 700,
		MaxPKRate = 701,
		HotTimeBonus = 702,
	}
}
