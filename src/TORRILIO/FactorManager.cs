using NorneFen;
using NorneFen.GDK;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// FactorContainer with enum Factor
	/// </summary>
	[Serializable]
	public	class	FactorContainerAll	:	ValueContainerEnum_NM<Factor>, IFactorContainer
	{
	//	Fields
		public	float	MoveSpeed;
		public	float	SightRange;
		public	float	ChaseRange;
		public	float	Luck;
		public	float	MaxLevel;
		public	float	Level;
		public	float	MaxEXP;
		public	float	EXP;
		public	float	EXPRate;
		public	float	KillerEXP;
		public	float	EXPBonus;
		public	float	MaxHP;
		public	float	HP;
		public	float	HPRate;
		public	float	MaxMP;
		public	float	MP;
		public	float	MPRate;
		public	float	MPDiscount;
		public	float	AttackRange;
		public	float	AttackSpeed;
		public	float	MinDamage;
		public	float	Accuracy;
		public	float	Agility;
		public	float	CriticalHit;
		public	float	DamageScale;
		public	float	DodgeScale;
		public	float	CriticalRate;
		public	float	HitRate;
		public	float	PKDamage;
		public	float	MonsterSight;
		public	float	DebuffDefense;
		public	float	PhysicalDamage;
		public	float	PhysicalDefense;
		public	float	MagicalDamage;
		public	float	MagicalDefense;
		public	float	ParalysisRate;
		public	float	ParalysisDefense;
		public	float	PoisonDamage;
		public	float	PoisonDefense;
		public	float	PotionCount;
		public	float	PotionPoint;
		public	float	PotionPointScale;
		public	float	PotionPrice;
		public	float	HuntingBagSlot;
		public	float	EntranceTicket;
		public	float	EntranceTicketDiscount;
		public	float	GoldDrop;
		public	float	SkillDuration;
		public	float	CoolTime;
		public	float	CoolTimeDiscount;
		public	float	AutoSkill;
		public	float	Stun;
		public	float	StunDefense;
		public	float	PowerHit;
		public	float	ReflectionRate;
		public	float	ReflectionScale;
		public	float	Potionless;
		public	float	SkillScale;
		public	float	PhysicalScale;
		public	float	HPDrain;
		public	float	PetHungerSpeed;
		public	float	MaxPKRate;
		public	float	HotTimeBonus;

	//	Components
	public static	FactorDelegates	_delegates	=	new FactorDelegates (typeof(FactorContainerAll));

		public override	EnumDelegates<object, float, Factor> delegates
		{
			get { return _delegates; }
		}

	//	Operations
		public  override	float	GetValue (Factor enumValue)
		{
			switch (enumValue)
			{
				case Factor.MoveSpeed    : return MoveSpeed;
				case Factor.SightRange   : return SightRange;
				case Factor.ChaseRange   : return ChaseRange;
				case Factor.Luck         : return Luck;		// 행운 수치
				case Factor.MaxLevel     : return MaxLevel;
				case Factor.Level        : return Level;
				case Factor.MaxEXP       : return MaxEXP;
				case Factor.EXP          : return EXP;
				case Factor.EXPRate      : return EXPRate;
				case Factor.KillerEXP    : return KillerEXP;
				case Factor.EXPBonus     : return EXPBonus;
				case Factor.MaxHP        : return MaxHP;
				case Factor.HP           : return HP;
				case Factor.HPRate       : return HPRate;
				case Factor.MaxMP        : return MaxMP;
				case Factor.MP           : return MP;
				case Factor.MPRate       : return MPRate;
				case Factor.MPDiscount   : return MPDiscount;
				case Factor.AttackRange  : return AttackRange;
				case Factor.AttackSpeed  : return AttackSpeed;
				case Factor.MinDamage    : return MinDamage;
				case Factor.Accuracy     : return Accuracy;
				case Factor.Agility      : return Agility;
				case Factor.CriticalHit  : return CriticalHit;
				case Factor.DamageScale  : return DamageScale;
				case Factor.DodgeScale   : return DodgeScale;
				case Factor.CriticalRate : return CriticalRate;
				case Factor.HitRate      : return HitRate;
				case Factor.PKDamage     : return PKDamage;
				case Factor.MonsterSight : return MonsterSight;
				case Factor.DebuffDefense   	: return DebuffDefense; // 디버프 저항
				case Factor.PhysicalDamage		: return PhysicalDamage;
				case Factor.PhysicalDefense		: return PhysicalDefense;    // 물리방어력
				case Factor.MagicalDamage		: return MagicalDamage;
				case Factor.MagicalDefense		: return MagicalDefense;     // 마법방어력
				case Factor.ParalysisRate    	: return ParalysisRate;      // 마비당할 확률
				case Factor.ParalysisDefense 	: return ParalysisDefense;    // 마비 내성
				case Factor.PoisonDamage	  	: return PoisonDamage;
				case Factor.PoisonDefense    	: return PoisonDefense;        // 독 내성
				case Factor.PotionCount : return PotionCount;
				case Factor.PotionPoint : return PotionPoint;
				case Factor.PotionPointScale: return PotionPointScale;
				case Factor.PotionPrice : return PotionPrice;
				case Factor.HuntingBagSlot           	: return HuntingBagSlot;
				case Factor.EntranceTicket           	: return EntranceTicket;          // 출입권
				case Factor.EntranceTicketDiscount   : return EntranceTicketDiscount;  // 출입권 할인률
				case Factor.GoldDrop                	: return GoldDrop;                 // 골드 드랍률
				case Factor.SkillDuration     : return SkillDuration;         // 스킬 지속시간
				case Factor.CoolTime          : return CoolTime;         // 쿨타임
				case Factor.CoolTimeDiscount  : return CoolTimeDiscount;         // 쿨타임
				case Factor.AutoSkill           : return AutoSkill;                    // 장비 참가시 자동 스킬 사용
				case Factor.Stun             : return Stun;                     // 무력화
				case Factor.PowerHit         : return PowerHit;                     // 강력일격
				case Factor.ReflectionRate   : return ReflectionRate;         // 반사공격 확률
				case Factor.ReflectionScale  : return ReflectionScale;     // 반사공격 데미지 비율
				case Factor.Potionless       : return Potionless;               // 포션 인상
				case Factor.SkillScale       : return SkillScale;               // 스킬뎀 추가
				case Factor.PhysicalScale    : return PhysicalScale;         // 물리뎀 추가
				case Factor.HPDrain          : return HPDrain;                   // HP 드레인
				case Factor.StunDefense      : return StunDefense;         // 무력화 내성
				case Factor.PetHungerSpeed   : return PetHungerSpeed;
				case Factor.MaxPKRate        : return MaxPKRate;            // max PK 확률
				case Factor.HotTimeBonus		: return HotTimeBonus;		// 버프 핫타임 보너스
				default  :
					LogMon.LogError ("FactorContainerAll.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
					return 0;
			}
		}

		public  override	void	SetValue (Factor enumValue, float value)
		{
			switch (enumValue)
			{
				case Factor.MoveSpeed    : MoveSpeed    = value;	break;
				case Factor.SightRange   : SightRange   = value;	break;
				case Factor.ChaseRange   : ChaseRange   = value;	break;
				case Factor.Luck         : Luck         = value;	break;
				case Factor.MaxLevel     : MaxLevel     = value;	break;
				case Factor.Level        : Level        = value;	break;
				case Factor.MaxEXP       : MaxEXP       = value;	break;
				case Factor.EXP          : EXP          = value;	break;
				case Factor.EXPRate      : EXPRate      = value;	break;
				case Factor.KillerEXP    : KillerEXP    = value;	break;
				case Factor.EXPBonus     : EXPBonus     = value;	break;
				case Factor.MaxHP        : MaxHP        = value;	break;
				case Factor.HP           : HP           = value;	break;
				case Factor.HPRate       : HPRate       = value;	break;
				case Factor.MaxMP        : MaxMP        = value;	break;
				case Factor.MP           : MP           = value;	break;
				case Factor.MPRate       : MPRate       = value;	break;
				case Factor.MPDiscount   : MPDiscount   = value;	break;
				case Factor.AttackRange  : AttackRange  = value;	break;
				case Factor.AttackSpeed  : AttackSpeed  = value;	break;
				case Factor.MinDamage    : MinDamage    = value;	break;
				case Factor.Accuracy     : Accuracy     = value;	break;
				case Factor.Agility      : Agility      = value;	break;
				case Factor.CriticalHit  : CriticalHit  = value;	break;
				case Factor.DamageScale  : DamageScale  = value;	break;
				case Factor.DodgeScale   : DodgeScale   = value;	break;
				case Factor.CriticalRate : CriticalRate = value;	break;
				case Factor.HitRate      : HitRate      = value;	break;
				case Factor.PKDamage     : PKDamage     = value;	break;
				case Factor.MonsterSight : MonsterSight = value;	break;
				case Factor.DebuffDefense   	  : DebuffDefense = value;	break; // 디버프 저항
				case Factor.PhysicalDamage		  : PhysicalDamage = value;	break;
				case Factor.PhysicalDefense		  : PhysicalDefense = value;	break;    // 물리방어력
				case Factor.MagicalDamage		  : MagicalDamage = value;	break;
				case Factor.MagicalDefense		  : MagicalDefense = value;	break;     // 마법방어력
				case Factor.ParalysisRate    	  : ParalysisRate = value;	break;      // 마비당할 확률
				case Factor.ParalysisDefense 	  : ParalysisDefense = value;	break;    // 마비 내성
				case Factor.PoisonDamage	  	  : PoisonDamage = value;	break;
				case Factor.PoisonDefense    	  : PoisonDefense = value;	break;        // 독 내성
				case Factor.PotionCount : PotionCount = value;	break;
				case Factor.PotionPoint : PotionPoint = value;	break;
				case Factor.PotionPointScale : PotionPointScale = value;	break;
				case Factor.PotionPrice : PotionPrice = value;	break;
				case Factor.HuntingBagSlot           	  : HuntingBagSlot = value;	break;
				case Factor.EntranceTicket           	  : EntranceTicket = value;	break;          // 출입권
				case Factor.EntranceTicketDiscount   : EntranceTicketDiscount = value;	break;  // 출입권 할인률
				case Factor.GoldDrop                	  : GoldDrop = value;	break;                 // 골드 드랍률
				case Factor.SkillDuration     : SkillDuration = value;	break;         // 스킬 지속시간
				case Factor.CoolTime          : CoolTime = value;	break;         // 쿨타임
				case Factor.CoolTimeDiscount  : CoolTimeDiscount = value;	break;         // 쿨타임
				case Factor.AutoSkill           : AutoSkill = value;	break;                     // 장비 참가시 자동 스킬 사용
				case Factor.Stun             : Stun = value;	break;                     // 무력화
				case Factor.PowerHit         : PowerHit = value;	break;                     // 강력일격
				case Factor.ReflectionRate   : ReflectionRate = value;	break;         // 반사공격 확률
				case Factor.ReflectionScale  : ReflectionScale = value;	break;      // 반사공격 데미지 비율
				case Factor.Potionless       : Potionless = value;	break;                     // 포션 인상
				case Factor.SkillScale       : SkillScale = value;	break;                     // 스킬뎀 추가
				case Factor.PhysicalScale    : PhysicalScale = value;	break;                  // 물리뎀 추가
				case Factor.HPDrain          : HPDrain = value;	break;                           // HP 드레인
				case Factor.StunDefense      : StunDefense = value;	break;                  // 무력화 내성
				case Factor.PetHungerSpeed   : PetHungerSpeed = value;	break;
				case Factor.MaxPKRate        : MaxPKRate = value;	break;                   // max PK 확률
				case Factor.HotTimeBonus		: HotTimeBonus = value; break;		// 버프 핫타임 보너스
				default  :
					LogMon.LogError ("FactorContainerAll.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
					break;
			}
		}
	}

	[Serializable]
	public class PetRareSkillSpawnRate
	{
		public float	spawnRate;
	}

	[Serializable]
	public class PetRareSkillSpawnRates
	{
		[PetSkillType]
		public	string	petSkillType	=	string.Empty;
		public	List<PetRareSkillSpawnRate>	rates	= new List<PetRareSkillSpawnRate>();
	}

	[Serializable]
	public class PetRareSkillRate : ObjectSpawnDataBase
	{
		public	Factor	skillFactor;
	}

	[Serializable]
	public class PetRareSkillRates : ObjectSpawnerGeneric_NM<PetRareSkillRate>
	{
		public	int	petGeneration;
	}


	[Serializable]
	public class PetSkillValue : ObjectSpawnDataBase
	{
		public float factorValue;
	}


	[Serializable]
	public class PetSkillValues : ObjectSpawnerGeneric_NM<PetSkillValue>
	{
		public	List<Factor>	factors	= new List<Factor>();
		
		public	bool	IsProper (Factor factor)
		{
			return factors.Contains (factor);
		}
	}

	public class FactorManager : ManagerBase<FactorManager>
	{
		#region Constants
		static StringBuilder sb = new StringBuilder();
		#endregion

		#region Properties
		[EditorButton("SetupFactors")]
		public bool setupFactors;
		public Color itemOptionColor = new Color32(0xbf, 0x92, 0x19, 0xff);
		public Color itemSceneOptionHeaderColor = new Color32(0x96, 0xc0, 0xe9, 0xff);
		public string format_AddSub = "0.##"+";"+"-0.##";
		public string format_MulDiv = "0.##"+"%";
		public string format_AddMul = "0.##"+"%"+";"+"-0##"+"%";
		public string diff_AddSub = "+0.##"+";"+"-0.##";
		public string diff_MulDiv = "+0.##"+"%";
		public string diff_AddMul = "+0.##"+"%"+";"+"-0##"+"%";
		#endregion

		#region Pet
		public List<string> petSkillTypes = new List<string>();
		public	PetFactors	petBaseFactors	= new PetFactors();

		[HideInInspector]
		public	List<PetBaseSkillValueList>		petBaseSkillValues		= new List<PetBaseSkillValueList>();

		[AdvancedList]
		public	List<PetRareSkillSpawnRates>	petRareSkillSpawnRates	= new List<PetRareSkillSpawnRates>();

		[AdvancedList]
		public	List<PetRareSkillRates>			petRareSkillRates		= new List<PetRareSkillRates>();

		[AdvancedList]
		public	List<PetSkillValues>			petRareSkillValues		= new List<PetSkillValues>();
		#endregion

		#region Private Data
		private	List<PetRareSkillRate>		mPetRareSkillRateList	= new List<PetRareSkillRate>();
		private	List<PetSkillValue>			mPetRareSkillValueList	= new List<PetSkillValue>();
		#endregion

	//	Operations
		#region Public Methods
		public	void	SetupFactors ()
		{
			petBaseSkillValues.Add (new PetBaseSkillValueList());
			
			AddPetBaseSkill (Factor.MaxHP        , 10.0f);
			AddPetBaseSkill (Factor.PhysicalDefense,  0.5f);
			AddPetBaseSkill (Factor.PhysicalDamage,  0.5f);
			AddPetBaseSkill (Factor.AttackSpeed,  0.01f);
			AddPetBaseSkill (Factor.PKDamage,  0.5f);
		}

		public static List<string> GetPetSkillTypes ()
		{
			var instance = FactorManager.instance;
			return instance ? instance.petSkillTypes : null;
		}

		public	int		GetPetSkillTypeIndex (string petSkillType)
		{
			for (int i=0; i<petSkillTypes.Count; i++)
			{
				if (petSkillTypes[i].Equals (petSkillType, StringComparison.Ordinal))
					return i;
			}
			return -1;
		}

		public	void	SetupPetSkills (Pet pet, bool includeRare)
		{
			if (debug)
				LogMon.Log ("FactorManager.SetupPetSkills() : includeRare (" + includeRare.ToString() + "), Pet (" + pet.debugInfo + ")");

			petBaseFactors.ApplyFactor (pet);
			pet.baseSkillValueContainer.dirty = true;

			if (includeRare)
				DicePetRareSkill (pet);

			pet.UpdateSkillData();
		}

		public	void	DicePetRareSkill (Pet pet)
		{
			if (!DicePetRareSkillSpawn (pet))
				return;

			Factor	skillFactor	= DicePetRareSkillFactor (pet, true);
			float	skillValue	= DicePetRareSkillValue (skillFactor);
			pet.rareSkillValueContainer.SetValue (skillFactor, skillValue);
		}
		#endregion

		#region Private Methods
		private	void	AddPetBaseSkill (Factor factor, float valueScale)
		{
			PetBaseSkillValueList list		= new PetBaseSkillValueList();
			PetBaseSkillValueList prevList	= petBaseSkillValues.Count>0 ? petBaseSkillValues[petBaseSkillValues.Count-1] : null;
			PetBaseSkillValueContainer
			prevContainer					= prevList!=null && prevList.levels.Count>0 ? prevList.levels[prevList.levels.Count-1] : null;

			for (int i=0; i<10; i++)
			{
				PetBaseSkillValueContainer	container	= new PetBaseSkillValueContainer();
				if (prevContainer != null)
					container.ApplyValues (prevContainer);
				container.SetValue (factor, i*valueScale);
				if (factor == Factor.PhysicalDefense)
					container.AutoSkill = 1;
				list.levels.Add (container);
			}

			petBaseSkillValues.Add (list);
		}

		private	bool	DicePetRareSkillSpawn (Pet pet)
		{
			if (!pet.petItem)
				return false;

			PetRareSkillSpawnRates spawnRates = null;
			for (int i=0; i<petRareSkillSpawnRates.Count; i++)
			{
				if (petRareSkillSpawnRates[i].petSkillType.Equals (pet.petSkillType, StringComparison.Ordinal))
				{
					spawnRates = petRareSkillSpawnRates[i];
					break;
				}
			}

			if (spawnRates == null)
			{
				LogMon.LogError ("FactorManager.DicePetRareSkillSpawn() error : PetGrade(" + pet.petSkillType + ")'s skill spawn rate not exist !!!");
				return false;
			}

			if (pet.petGeneration >= spawnRates.rates.Count)
			{
				LogMon.LogError ("FactorManager.DicePetRareSkillSpawn() error : Generation(" + pet.petGeneration + ")'s skill spawn rate is not valid !!!");
				return false;
			}

			float randomValue = UnityEngine.Random.Range (0f, 1f);
			return randomValue <= spawnRates.rates[pet.petGeneration].spawnRate;
		}

		private	Factor	DicePetRareSkillFactor (Pet pet, bool reset = true)
		{
			PetRareSkillRates skillRates = null;
			for (int i=0; i<petRareSkillRates.Count; i++)
			{
				if (petRareSkillRates[i].petGeneration == pet.petGeneration)
				{
					skillRates = petRareSkillRates[i];
					break;
				}
			}

			if (skillRates == null)
			{
				LogMon.LogError ("FactorManager.DicePetRareSkillFactor() error : Generation(" + pet.petGeneration + ")'s skill rate not exist !!!");
				return Factor.None;
			}

			if (reset)
			{
				for (int i=0; i<skillRates.spawnDataCount; i++)
					pet.rareSkillValueContainer.SetValue (skillRates.spawnDataList[i].skillFactor, 0f);
			}

			skillRates.DiceCount (mPetRareSkillRateList, 1);
			if (mPetRareSkillRateList.Count == 0)
			{
				LogMon.LogError ("FactorManager.DicePetRareSkillFactor() error : Generation(" + pet.petGeneration + ")'s skill rate DiceCount() failed !!!");
				return Factor.None;
			}

			return mPetRareSkillRateList[0].skillFactor;
		}

		private	float	DicePetRareSkillValue (Factor skillFactor)
		{
			PetSkillValues skillValues = null;
			for (int i=0; i<petRareSkillValues.Count; i++)
			{
				if (petRareSkillValues[i].IsProper (skillFactor))
				{
					skillValues = petRareSkillValues[i];
					break;
				}
			}

			if (skillValues == null)
			{
				LogMon.LogError ("FactorManager.DicePetRareSkillValue() error : Skill(" + skillFactor + ")'s skill value not exist !!!");
				return 0f;
			}

			skillValues.DiceCount (mPetRareSkillValueList, 1);
			if (mPetRareSkillValueList.Count == 0)
			{
				LogMon.LogError ("FactorManager.DicePetRareSkillValue() error : Skill(" + skillFactor + ")'s skill value is not valid !!!");
				return 0f;
			}

			return mPetRareSkillValueList[0].factorValue;
		}
		#endregion

		#region Extension Methods
		public static string GetDescription (IValueContainerEnum<Factor> container)
		{
			return GetDescription (container, false);
		}
		public static void GetFactorValue (StringBuilder sb, Factor factor, ValueOperator valueOp, float factorValue, bool diff = false)
		{
			switch (valueOp)
			{
				case ValueOperator.Add          :
					if (diff)
						sb.Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.diff_AddSub : "+0.##"+";"+"-0.##"));
					else
						sb.Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.format_AddSub : "0.##"+";"+"-0.##"));
					break;
				case ValueOperator.Substract :
					if (diff)
						sb.Append ((-factorValue).ToString (FactorManager.instance ? FactorManager.instance.diff_AddSub : "+0.##"+";"+"-0.##"));
					else
						sb.Append ((-factorValue).ToString (FactorManager.instance ? FactorManager.instance.format_AddSub : "0.##"+";"+"-0.##"));
					break;
				case ValueOperator.Multiply     :
					if (diff)
						sb.Append ("X ").Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.diff_MulDiv : "+0.##"+"%"));
					else
						sb.Append ("X ").Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.format_MulDiv : "0.##"+"%"));
					break;
				case ValueOperator.Divide       :
					if (diff)
						sb.Append ("/ ").Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.diff_MulDiv : "+0.##"+"%"));
					else
						sb.Append ("/ ").Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.format_MulDiv : "0.##"+"%"));
					break;
				case ValueOperator.AddMultiplied :
					if (diff)
						sb.Append ("+").Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.diff_AddMul : "+0.##"+"%"+";"+"-0##"+"%"));
					else
						sb.Append ("+").Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.format_AddMul : "0.##"+"%"+";"+"-0##"+"%"));
					break;
			}
		}
		public static string GetFactorValue (Factor factor, ValueOperator valueOp, float factorValue, bool diff = false)
		{
			var sb = ObjectPoolManager.New<StringBuilder> (int.MaxValue);
			sb.Length = 0;
			GetFactorValue (sb, factor, valueOp, factorValue, diff);
			string result = sb.ToString();
			sb.Length = 0;
			ObjectPoolManager.Return (sb);
			return result;
		}
		public static void GetFactorValue (StringBuilder sb, Factor factor, float factorValue, bool diff = false)
		{
			switch (factor)
			{
				case Factor.AutoSkill :
				case Factor.Potionless :
					sb.Append (" ");
					break;
				case Factor.Agility    :
				case Factor.CriticalHit   :
				case Factor.DamageScale   :
				case Factor.DodgeScale    :
				case Factor.CriticalRate  :
				case Factor.HitRate       :
				case Factor.MonsterSight  :
				case Factor.PetHungerSpeed :
				case Factor.MaxPKRate     :
				case Factor.HotTimeBonus	:
                case Factor.ParalysisRate     :     // 마비당할 확률
			    case Factor.ParalysisDefense  :		// 마비 내성
				case Factor.EXPRate      :
				case Factor.HPRate       :
				case Factor.MPRate       :
				case Factor.StunDefense	:		// 무력화 내성
					if (diff)
						sb.Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.diff_MulDiv : "+0.##%;-0.##%"));
					else
						sb.Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.format_MulDiv : "0.##%"));
					break;
				default                :
					if (diff)
						sb.Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.diff_AddSub : "+0.##"+";"+"-0.##"));
					else
						sb.Append (factorValue.ToString (FactorManager.instance ? FactorManager.instance.format_AddSub : "0.##"));
					break;
			}
		}
		public static string GetFactorValue (Factor factor, float factorValue, bool diff = false)
		{
			var sb = ObjectPoolManager.New<StringBuilder> (int.MaxValue);
			sb.Length = 0;
			GetFactorValue (sb, factor, factorValue, diff);
			string result = sb.ToString();
			sb.Length = 0;
			ObjectPoolManager.Return (sb);
			return result;
		}
		public static string GetDescription (IValueContainerEnum<Factor> container, bool isItemOption)
		{
			sb.Length = 0;

			var info	= EnumInfo.GetEnumInfo (typeof(Factor));
			bool first	= true;
			for (int i=0; i<container.enumValues.Length; i++)
			{
				if (container.HasValue (i) == false)
					continue;
					
				float factorValue = container.GetValue (i);
				if (factorValue == 0)
					continue;
				
				Factor factor	= (Factor)info.indexToValue[i];
				if (first)
					first = false;
				else
					sb.Append ("\n");
				sb.Append (LocalizationManager.instance.Get ("Stats/" + container.enumNames[i]));
				sb.Append ("   ");
				GetFactorValue (sb, factor, factorValue, false);
			}

			if (!first && FactorManager.instance && isItemOption)
			{
				sb.Insert (0, "<color=#" + ColorUtility.ToHtmlStringRGB (FactorManager.instance.itemOptionColor) + ">");
				sb.Append ("</color>");
			}
			
			return sb.ToString();
		}
		#endregion
	}

	[Serializable]
	public class FactorCountRate
	{
		public	int		count;
		public	float	rate;
	}

	[Serializable]
	public class FactorCount : ObjectSpawnDataBase
	{
		[NonSerialized]
		private	float		mTotalRate;

		public	float	totalRate
		{
			get
			{
				if (mTotalRate == 0)
					for (int i=0; i<countRates.Count; i++)
						mTotalRate	+=	countRates[i].rate;

				return mTotalRate;
			}
		}
		public	List<FactorCountRate>	countRates	=	new List<FactorCountRate>();

		public	int		factorCount
		{
			get
			{
				float totalRate		= this.totalRate;
				float randomValue	= UnityEngine.Random.Range (0f, totalRate);
				           totalRate	= 0.0f;

				for (int i=0; i<countRates.Count; i++)
				{
					totalRate	+=	countRates[i].rate;
					if (randomValue <= totalRate)
						return countRates[i].count;
				}
				
				#if UNITY_EDITOR
					if (countRates.Count == 0)
					{
						LogMon.LogWarning ("FactorCount.factorCount warning : countRates is empty !!!");
						return 0;
					}
					else if (totalRate == 0)
					{
						LogMon.LogWarning ("FactorCount.factorCount warning : totalRate is zero !!!");
						return countRates[0].count;
					}
				#endif
				
				return countRates[countRates.Count-1].count;
			}
		}
	}

	[Serializable]
	public	class	FactorCounts : ObjectSpawnerGeneric_NM<FactorCount>
	{
		public	ItemGrade	grade;
		public	int			level;

		[NonSerialized]
		private	List<FactorCount>	mFactorCounts	= new List<FactorCount>();

		public	int	factorCount
		{
			get
			{
				mFactorCounts.Clear();
				DiceCount (mFactorCounts, 1);
				return mFactorCounts[0].factorCount;
			}
		}

		public	bool	IsProper (ItemGrade grade, int level)
		{
			if (this.grade != ItemGrade.None && grade != ItemGrade.None && this.grade != grade)
				return false;

			if (this.level != 0 && level != 0 && this.level != level)
				return false;

			return true;
		}
	}

	[Serializable]
	public class FactorRate : ObjectSpawnDataBase
	{
		public	Factor	factor;
	}

	[Serializable]
	public class FactorRates : ObjectSpawnerGeneric_NM<FactorRate>
	{
		public	ItemGrade	grade;
		public	int			level;
		
		[NonSerialized]
		private	List<FactorRate>	mFactorRates	= new List<FactorRate>();

		public	bool	IsProper (ItemGrade grade, int level)
		{
			if (this.grade != ItemGrade.None && grade != ItemGrade.None && this.grade != grade)
				return false;

			if (this.level != 0 && level != 0 && this.level != level)
				return false;

			return true;
		}
		
		public	void	GetFactors (int count, List<Factor> factorList)
		{
			mFactorRates.Clear();
			DiceCountAndRemove (mFactorRates, count);
			for (int i=0; i<mFactorRates.Count; i++)
				factorList.Add (mFactorRates[i].factor);
		}
	}

	[Serializable]
	public class FactorValue : ObjectSpawnDataBase
	{
		public float factorValue;
	}
}
