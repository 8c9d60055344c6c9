/*
 * Models a pet character tied to an owner through its ItemPet, tracking generation, level,
 * experience, a hunger value and an optional incubator. Each change goes through CheckUpdateData,
 * MakeDirty and UpdateData so that observers and network data see it. The hunger value drains over
 * time, from LateUpdate while the pet is equipped or from UpdateIncubator while it is incubated.
 * Once the value is at FEED_HUNGER or below, UpdateHunger may call Feed, which refills it to 1 and
 * grants experience through AddExp. AddExp climbs levels using the per-generation rows of
 * petExpTable, and Evolve rolls against petEvolutionTable to move up a generation, fixing the
 * generation on failure.
 */
using System.Collections.Generic;
using NorneFen;
using NorneFen.Network;
using UnityEngine;
using NorneFen.UI;
using NorneFen.GDK;

namespace TORRILIO
{
	/// <summary>
	/// 펫 클래스
	/// </summary>
	public class Pet : Character, ISignal
	{
		/// <summary>
		/// 펫(Pet) 네트워크 데이터 유형
		/// </summary>
		public enum NetworkData
		{
			/// <summary>진화 단계</summary>
			PetGeneration = 131,

			/// <summary>레벨</summary>
			PetLevel = 132,

			/// <summary>경험치</summary>
			PetEXP = 133,

			/// <summary>배고픔</summary>
			PetHunger = 134,

			/// <summary>스킬</summary>
			PetSkill = 135,

			/// <summary>배고픔 유형</summary>
			PetHungerType = 136,

			/// <summary>진화 고정 여부</summary>
			GenerationFixed = 137,

			/// <summary>인큐베이터 아이디</summary>
			IncubatorId = 138,

			/// <summary>인큐베이팅 갱신 시간</summary>
			IncubatorUpdateTime = 139,
		}

		/// <summary>
		/// 펫(Pet) 배고픔 유형
		/// </summary>
		public enum PetHungerType
		{
			/// <summary>None</summary>
			None,

			/// <summary>Double EXP</summary>
			DoubleExp,
		}

		/// <summary>
		/// 배가 고프다고 판단하는 정도
		/// </summary>
		public const	float		FEED_HUNGER		= 0.1f;

		/// <summary>
		/// 경험치 표 단위 정보
		/// </summary>
		[System.Serializable]
		public class LevelExp
		{
			/// <summary>레벨별 필요 경험치 수치 목록</summary>
			public List<int> exps = new List<int>();
		}

		/// <summary>
		/// 진화 데이터
		/// </summary>
		[System.Serializable]
		public class EvolutionData
		{
			/// <summary>확률</summary>
			public float rate;

			/// <summary>개수</summary>
			public int itemCount;
		}

		/// <summary>
		/// 먹을 수 있는 상태(canFeed)가 바뀌거나 경험치가 가득 찼을 때 발생하는 이벤트
		/// </summary>
		public static	EventDelegates1<Pet>	onChangeHungry		= new EventDelegates1<Pet>();

		/// <summary>
		/// Falls back to the owner's pet food when the pet has none of its own. The setter stores
		/// only the pet's own value.
		/// </summary>
		public override System.Guid petFoodId
		{
			get
			{
				if (base.petFoodId == System.Guid.Empty && owner)
					return owner.petFoodId;

				return base.petFoodId;
			}
			set
			{
				base.petFoodId = value;
			}
		}

		/// <summary>
		/// 소유자가 있을 경우 소유자의 Login user를 반환한다.
		/// </summary>
		public override LoginUser loginUser
		{
			get
			{
				return owner ? owner.loginUser : null;
			}
		}

		/// <summary>
		/// 소유자가 있을 경우 소유자의 아이디를 반환한다.
		/// </summary>
		public override System.Guid userId
		{
			get
			{
				// Reads come only from the owner. A value written through the setter goes to the
				// base property and is not returned by this getter.
				return owner ? owner.userId : System.Guid.Empty;
			}
			set
			{
				base.userId = value;
			}
		}

		/// <summary>
		/// 진화등급, 레벨 등이 반영된 이름
		/// </summary>
		public override string characterName
		{
			get
			{
				// Built fresh on each read from a localization format, switching to the MaxLevel
				// format once isMaxLevel holds. The arguments are the template name, generation
				// and level. The setter discards the value, so the name cannot be overwritten.
				return LocalizationManager.instance.FormatLocalized((isMaxLevel ? "Format/MagicDollName(MaxLevel)" : "Format/MagicDollName"), templateName, petGeneration, petLevel);
			}
			set
			{

			}
		}

		public override string debugInfo
		{
			get
			{
				// Appends experience as current/needed and the raw hunger value to the base text.
				return base.debugInfo + ", Exp (" + petExpDisplay + "), Hunger (" + petHunger + ")";
			}
		}

		public override bool isPet
		{
			// Ignores the stored base value and always reports true.
			get
			{
				return true;
			}
			set
			{
				base.isPet = value;
			}
		}

		/// <summary>
		/// The signal type is set in the inspector and read through signalType. The signal
		/// container list is per instance and is not serialized.
		/// </summary>
		[SerializeField]
		private		string				_signalType				= string.Empty;
		[System.NonSerialized]
		private		List<Signals>		mSignalContainers		= new List<Signals>();
		/// <summary>
		/// ISignal members: the signal is always displayed, uses the pet's sprite and has no timer.
		/// Its text is empty unless a subclass overrides signalText.
		/// </summary>
		public		bool				displaySignal			{ get { return true; } }
		public virtual string			signalText				{ get { return string.Empty; } }
		public		string				signalType				{ get { return _signalType; } }
		public		Sprite				signalSprite			{ get { return sprite; } }
		public		Timer				signalTimer				{ get { return null; } }
		public		bool				inverseSignalTimer		{ get { return false; } }
		public		List<Signals>		signalContainers		{ get { return mSignalContainers; } }

		/// <summary>
		/// Reuses an open UIDlgMagicDoll if there is one, otherwise opens it by name. If no dialog
		/// comes back, no item is assigned.
		/// </summary>
		public void OnClickSignal()
		{
			UIDlgMagicDoll dlgMagicDoll = UIDlgMagicDoll.instance ? UIDlgMagicDoll.instance : DialogManager.instance.OpenDialog<UIDlgMagicDoll>("MagicDoll");
			if (dlgMagicDoll)
				dlgMagicDoll.petItem = petItem;
		}

		/// <summary>
		/// 펫 아이템
		/// </summary>
		public ItemPet petItem
		{
			get
			{
				return mPetItem;
			}
			set
			{
				// Only a real change calls OnChangePetItem. It receives the previous item so that
				// the old item's containers can be unlinked before the new item's are linked.
				if (mPetItem != value)
				{
					ItemPet oldItem	= mPetItem;
					mPetItem		= value;

					OnChangePetItem(oldItem);
				}
			}
		}

		private	ItemPet			mPetItem;

		/// <summary>
		/// 펫 등급
		/// </summary>
		public ItemGrade		petGrade;

		/// <summary>
		/// 착용한 캐릭터
		/// </summary>
		public Character owner
		{
			get
			{
				// The pet has no owner field; ownership comes from the pet item. While petItem is
				// null, every owner-based check fails.
				return petItem ? petItem.owner : null;
			}
		}

		/// <summary>
		/// 진화 등급별 레벨 경험치 목록
		/// </summary>
		public List<LevelExp> petExpTable = new List<LevelExp>();

		/// <summary>
		/// 진화 목록
		/// </summary>
		public List<EvolutionData> petEvolutionTable = new List<EvolutionData>();

		/// <summary>
		/// 초당 허기 감소량
		/// </summary>
		public float	hungerPerSec		= -0.001f;

		/// <summary>
		/// 경험치 2배가 될 확률
		/// </summary>
		public float	hungerDoubleExpRate	= 0.1f;

		/// <summary>
		/// 몬스터 아이템에 등록된 스킬항목에서 분류를 사용한다.
		/// 스킬 항목중 타입에 해당하는 스킬만 리스트로 보여준다.
		/// </summary>
		[PetSkillType]
		public string				petSkillType		= string.Empty;

		/// <summary>
		/// Indexed by the current generation: Evolve uses this row and then increments the
		/// generation, so row g holds the rate and item count for going from g to g+1. A generation
		/// of 0 or below, or one at or past Count, gives null, which makes Evolve and CanEvolve
		/// refuse. Example: with 4 rows, generation 3 returns row 3 and generation 4 returns null.
		/// </summary>
		public EvolutionData petEvolutionData
		{
			get
			{
				if (petGeneration <= 0 || petGeneration >= petEvolutionTable.Count)
					return null;

				return petEvolutionTable[petGeneration];
			}
		}

		/// <summary>
		/// 펫 최대 진화 등급
		/// </summary>
		public int petMaxGeneration
		{
			get
			{
				// Generations index petExpTable directly and start at 1, so the top generation is
				// Count-1. For example, 5 rows allow generations 1 to 4.
				return petExpTable.Count - 1;
			}
		}

		/// <summary>
		/// 진화등급(1~)
		/// </summary>
		[NetworkData((byte)NetworkData.PetGeneration)]
		[DataObservable]
		public int		petGeneration
		{
			get
			{
				return mPetGeneration;
			}
			set
			{
				// CheckUpdateData stores the value and reports whether it changed; only a change
				// runs the effect, skill setup and name refresh. The skill setup flag is false
				// while network data is loading.
				if (this.CheckUpdateData(nameof(petGeneration), ref mPetGeneration, value))
				{
					this.MakeDirty();

					if (actor.actorRes)
						actor.actorRes.PlayLevelFx(petGeneration);

					ManagerBase<FactorManager>.instance.SetupPetSkills(this, !this.IsLoadingNetworkData());

					// 이름은 값이 바뀌었다는 이벤트를 발생시키지 않으므로, 네트워크 게임의 경우 유실이 발생할 수도 있기 때문에 강제로 이벤트를 발생시켜 준다.
					this.UpdateData(nameof(characterName), characterName);
				}
			}
		}

		/// <summary>
		/// Generations start at 1, and OnReturnToCache resets to this value.
		/// </summary>
		private	int	mPetGeneration = 1;

		[DataObservable]
		[NetworkData((byte)NetworkData.GenerationFixed)]
		public bool generationFixed
		{
			get
			{
				return mGenerationFixed;
			}
			set
			{
				// A failed Evolve sets this to true. While it is true, canEvolve and canIncubate
				// both return false.
				if (this.CheckUpdateData(nameof(generationFixed), ref mGenerationFixed, value))
				{
					this.MakeDirty();

					// 아템매니저 DirtyList 에 포함되지 않기때문에 펫네트워크객체에서 더티화 시켜준다.
					if (petItem)
						petItem.UpdateData(nameof(ItemPet.isFixedEnchant));
				}
			}
		}
		private	bool	mGenerationFixed = false;

		/// <summary>
		/// 먹을 수 있는 상태인지 여부
		/// </summary>
		[DataObservable]
		public bool		canFeed
		{
			get
			{
				// Feeding becomes possible once the value has dropped to FEED_HUNGER or lower. For
				// example, 0.1 qualifies and 0.11 does not.
				return petHunger <= FEED_HUNGER;
			}
		}

		/// <summary>
		/// 진화할 수 있는 상태인지 여부
		/// </summary>
		[DataObservable]
		public bool		canEvolve
		{
			get
			{
				// Evolving needs a pet outside an incubator, not fixed by a failed attempt, at
				// full max level and below the top generation.
				if (incubator)
					return false;

				if (generationFixed)
					return false;

				if (!isMaxLevel)
					return false;

				if (petGeneration == petMaxGeneration)
					return false;

				return true;
			}
		}

		/// <summary>
		/// 인큐베이터에 장착할 수 있는 상태인지 여부
		/// </summary>
		[DataObservable]
		public bool		canIncubate
		{
			get
			{
				// Each check returns false on its own. The owner is checked before its slot counts
				// are read, so an ownerless pet never touches them.
				if (!petItem)
					return false;

				if (petItem.isEquipped)
					return false;

				if (!owner)
					return false;

				if (owner.incubatorSlots >= owner.maxIncubatorSlots)
					return false;

				if (incubator)
					return false;

				if (generationFixed)
					return false;

				if(isMaxLevel)
					return false;

				return true;
			}
		}

		/// <summary>
		/// 인큐베이터에서 추출할 수 있는 상태인지 여부
		/// </summary>
		[DataObservable]
		public bool		canExtract
		{
			get
			{
				// Extraction only needs an unequipped pet item with an owner and an active
				// incubator.
				if (!petItem)
					return false;

				if (petItem.isEquipped)
					return false;

				if (!owner)
					return false;

				if (!incubator)
					return false;

				return true;
			}
		}

		/// <summary>
		/// 최대 레벨인지 여부
		/// </summary>
		public bool		isMaxLevel
		{
			get
			{
				// Needs both the last level of the generation's row and a full bar; reaching the
				// last level alone is not enough. Example: a row of 11 entries caps at level 10,
				// and the pet counts as maxed only when petExp equals exps[10]. AddExp clamps
				// experience to that value.
				return petLevel >= GetPetMaxLevel() && petExpRate == 1.0f;
			}
		}

		/// <summary>
		/// 현재 레벨 (1~100)
		/// </summary>
		[NetworkData((byte)NetworkData.PetLevel)]
		[DataObservable]
		public int		petLevel
		{
			get
			{
				return mPetLevel;
			}
			set
			{
				// Changing the level leaves experience untouched; AddExp is what carries the
				// surplus into the next level.
				if (this.CheckUpdateData(nameof(petLevel), ref mPetLevel, value))
				{
					ManagerBase<FactorManager>.instance.SetupPetSkills(this, false);

					// 이름은 값이 바뀌었다는 이벤트를 발생시키지 않으므로, 네트워크 게임의 경우 유실이 발생할 수도 있기 때문에 강제로 이벤트를 발생시켜 준다.
					this.UpdateData(nameof(characterName), characterName);

					this.MakeDirty();
				}
			}
		}

		private	int	mPetLevel = 1;

		/// <summary>
		/// 현재 경험치
		/// </summary>
		[NetworkData((byte)NetworkData.PetEXP)]
		[DataObservable]
		public int		petExp
		{
			get
			{
				return mPetExp;
			}
			set
			{
				// The rate, display text and evolve state are computed properties without setters,
				// so they are published here. onChangeHungry fires whenever the new value fills
				// the bar exactly.
				if (this.CheckUpdateData(nameof(petExp), ref mPetExp, value))
				{
					this.UpdateData(nameof(petExpRate), petExpRate);
					this.UpdateData(nameof(petExpDisplay), petExpDisplay);
					this.UpdateData(nameof(canEvolve), canEvolve);

					if (petExpRate == 1.0f)
						onChangeHungry.Invoke(this);
					
					this.MakeDirty();
				}
			}
		}

		private	int	mPetExp;

		/// <summary>
		/// 레벨 경험치 비율
		/// </summary>
		[DataObservable]
		public float	petExpRate
		{
			get
			{
				// GetPetMaxExp returns -1 for a missing table entry, and a zero requirement is
				// handled the same way: both return 0 instead of dividing. Example: 150 of 300
				// gives 0.5.
				int maxExp = GetPetMaxExp();
				if (maxExp <= 0)
					return 0.0f;

				return (float)petExp / maxExp;
			}
		}

		/// <summary>
		/// 레벨 경험치 표시
		/// </summary>
		[DataObservable]
		public string	petExpDisplay
		{
			get
			{
				// Both numbers use N0 grouping, for example 1,500/3,000. A missing table entry
				// shows as -1.
				return string.Format("{0}/{1}", petExp.ToString("N0"), GetPetMaxExp().ToString("N0"));
			}
		}

		/// <summary>
		/// 배고픔 상태(1:매우배고픔-0:매우포만감)
		/// </summary>
		[NetworkData((byte)NetworkData.PetHunger)]
		[DataObservable]
		public float	petHunger
		{
			get
			{
				return mPetHunger;
			}
			set
			{
				// Clamping first keeps an overshooting drain or refill inside 0..1.
				value = Mathf.Clamp01(value);

				var oldValue = mPetHunger;
				// canFeed is read before the store so that a crossing of FEED_HUNGER in either
				// direction can be detected after it.
				bool prevCanFeed = canFeed;

				if (this.CheckUpdateData(nameof(petHunger), ref mPetHunger, value))
				{
					bool currentCanFeed = canFeed;
					// On a crossing, the hunger type is re-rolled only outside network loading, so
					// a received petHungerType is kept. canFeed is derived, so its change is
					// published here, and onChangeHungry fires both on entering and on leaving the
					// feedable state.
					if (prevCanFeed != currentCanFeed)
					{
						
						// 상태값이 변하면 DoubleExp 등 타입 재할당
						if (!this.IsLoadingNetworkData())
							GenerateHungerType();
						
						this.UpdateData(nameof(canFeed), currentCanFeed);

						onChangeHungry.Invoke(this);
					}
					
					// Skills are set up again only when the value enters or leaves exactly 0;
					// other changes leave them as they are.
					if (oldValue == 0.0f || mPetHunger == 0.0f)
					{
						if (ManagerBase<FactorManager>.instance)
							ManagerBase<FactorManager>.instance.SetupPetSkills(this, false);
					}

					this.MakeDirty(60.0f);
				}
			}
		}

		private	float	mPetHunger = 1.0f;

		/// <summary>
		/// Seconds owed to the hunger drain, kept across UpdateHunger calls until at least 0.5 has
		/// built up.
		/// </summary>
		private	float	mPetHungerDeltaTime;

		/// <summary>
		/// 허기진정도에 따른 배고픔 타입
		/// </summary>
		[NetworkData((byte)NetworkData.PetHungerType)]
		public PetHungerType	petHungerType
		{
			get
			{
				return mPetHungerType;
			}
			set
			{
				if (this.CheckUpdateData(null, ref mPetHungerType, value))
					this.MakeDirty();
			}
		}

		private	PetHungerType	mPetHungerType;

		/// <summary>
		/// 인큐베이터
		/// </summary>
		public ItemIncubator	incubator
		{
			get
			{
				return mIncubator;
			}
			set
			{
				if (this.CheckUpdateData(string.Empty, ref mIncubator, value))
				{
					this.MakeDirty();

					// The owner's incubator slot count is refreshed after each attach or detach.
					// canIncubate and Incubate both read that count.
					if (owner)
						owner.RefreshIncubatorSlots();
				}
			}
		}

		[NetworkData((byte)NetworkData.IncubatorId)]
		public System.Guid 		incubatorId
		{
			get
			{
				// Only the incubator's template id travels as network data. On receive, the id is
				// resolved back through ItemManager, and a result that is not an ItemIncubator
				// detaches the incubator. Without an ItemManager the received id is ignored.
				return incubator ? incubator.templateId : System.Guid.Empty;
			}
			set
			{
				if (!ItemManager.instance)
					return;

				incubator = ItemManager.instance.GetTemplate(value) as ItemIncubator;
			}
		}

		private	ItemIncubator	mIncubator;

		/// <summary>
		/// 컨트롤러
		/// </summary>
		public PetController	petController	{ get { return controller as PetController; } }

		/// <summary>
		/// 인큐베이터 갱신 시간
		/// </summary>
		[NetworkData((byte)NetworkData.IncubatorUpdateTime)]
		public System.DateTime	incubatorUpdateTime { get; set; }

		/// <summary>
		/// 보너스 스킬 설명
		/// </summary>
		[DataObservable]
		public string			descBaseSkill
		{
			get { return FactorManager.GetDescription(baseSkillValueContainer); }
		}
		[DataObservable]
		public PetBaseSkillValueContainer baseSkillValueContainer = new PetBaseSkillValueContainer();

		/// <summary>
		/// 추가 스킬 설명
		/// </summary>
		[DataObservable]
		public string			descRareSkill
		{
			get	{ return FactorManager.GetDescription(rareSkillValueContainer); }
		}
		[DataObservable]
		[NetworkData((byte)NetworkData.PetSkill)]
		public PetRareSkillValueContainer rareSkillValueContainer = new PetRareSkillValueContainer();

		/// <summary>
		/// 전체 스킬 설명
		/// </summary>
		[DataObservable]
		public string			descOption
		{
			// Joins the two descriptions with a newline even when one of them is empty.
			get { return descBaseSkill + "\n" + descRareSkill; }
		}

		/// <summary>
		/// 허기 감소 가능한 조건인지?
		/// </summary>
		public bool	gettingHunger
		{
			get
			{
				// Hunger drains only while the actor is in a scene, the controller is playing and
				// the scene is not a town.
				return actor.scene && controller.isPlayingGame && !actor.scene.sceneOptions.isTown;
			}
		}

		/// <summary>
		/// 허기 감소 속도
		/// </summary>
		public float	hungerSpeed
		{
			get
			{
				// Starts at 1 plus the owner's PetHungerSpeed factor. An incubator multiplies that
				// by its own speed, while an unequipped pet outside an incubator gets 0. Example:
				// factor 0.2 with incubator speed 3 gives 1.2 * 3 = 3.6.
				if (!petItem)
					return 0.0f;

				float speed = 1.0f + (owner ? owner.factorContainer.PetHungerSpeed : 0.0f);

				if (incubator)
				{
					speed *= incubator.hungerSpeed;
				}
				else
				{
					if (!petItem.isEquipped)
						speed = 0.0f;
				}

				return speed;
			}
		}

		/// <summary>
		/// 밥 먹이기까지 시간(초)
		/// </summary>
		public float	remainTimeToFeed
		{
			get
			{
				// Seconds until the value reaches FEED_HUNGER; hungerPerSec is negative, so it is
				// negated. Example: hunger 0.6, rate -0.001, speed 1 gives 0.5 / 0.001 = 500 s. A
				// zero speed returns float.MaxValue.
				if (petHunger <= FEED_HUNGER)
					return 0.0f;

				var speed = hungerSpeed;

				if (speed == 0.0f)
					return float.MaxValue;

				return (petHunger - FEED_HUNGER) / (-hungerPerSec * speed);
			}
		}

		/// <summary>
		/// 진화까지 남은 시간(초)
		/// </summary>
		public float	remainTimeToEvolution
		{
			get
			{
				if (isMaxLevel)
					return 0.0f;

				var speed = hungerSpeed;

				if (speed == 0.0f)
					return float.MaxValue;

				// The formula treats each later level as one full drain from 1 to FEED_HUNGER, and
				// the current level as ending at the next feeding. Example: max level 10, level 7,
				// hunger 0.55, rate -0.001, speed 1 gives 450 s now plus 900 * 2 = 1800 s, so 2250
				// s in total.
				int remainLevel = GetPetMaxLevel() - petLevel - 1;

				float timeRemainCurrentLevel	= Mathf.Max(0.0f, petHunger - FEED_HUNGER) / (-hungerPerSec * speed);
				float timeRemainAllLevel		= (1.0f - FEED_HUNGER) / (-hungerPerSec * speed) * remainLevel;

				return timeRemainCurrentLevel + timeRemainAllLevel;
			}
		}

		/// <summary>
		/// 인큐베이팅 비율
		/// </summary>
		[DataObservable]
		public float	incubationRate
		{
			get
			{
				if (!incubator)
					return 0.0f;

				if (isMaxLevel)
					return 1.0f;

				// Adds finished levels to how far hunger has drained in the current level, then
				// divides by the number of level steps. Example: max level 10, level 4, hunger
				// 0.25 gives (3 + 0.75) / 9 ≈ 0.417.
				return (petLevel - 1 + (1.0f - petHunger)) / (GetPetMaxLevel() - 1);
			}
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			// Fields are reset directly rather than through the properties, so no events, dirty
			// marks or skill setup run while the pet returns to the cache. The skill containers
			// are cleared by Reset below rather than through OnChangePetItem.
			mPetItem = null;

			mPetGeneration = 1;
			mPetLevel = 1;
			mPetExp = 0;
			mPetHunger = 1.0f;
            mGenerationFixed = false;
            mPetHungerType = PetHungerType.None;

            baseSkillValueContainer.Reset();
			rareSkillValueContainer.Reset();
		}

		public override void OnCreatedInstance()
		{
			base.OnCreatedInstance();

			// These assignments go through the setters, unlike OnReturnToCache, so any change
			// raises its events. Skills are set up again afterwards even when both values were
			// already 1.
			petGeneration = 1;
			petLevel = 1;

			if (ManagerBase<FactorManager>.instance)
				ManagerBase<FactorManager>.instance.SetupPetSkills(this, false);
		}

		protected override void InitSkills()
		{
			base.InitSkills();

			// Keeps the first skill instance that is a SkillPoint; a skillHeal that is already set
			// is left as it is.
			for (int i = 0; i < skillInstances.Count; i++)
			{
				if (!skillHeal)
					skillHeal = skillInstances[i] as SkillPoint;
			}
		}

		public SkillPoint	skillHeal;

		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// On a NORECORD answer, the error is logged with owner and item details and the pet is
			// marked dirty again.
			if (response.errorCode == NetworkErrorCode.NORECORD)
			{
				LogMon.LogError("Pet.OnPostReceive() error : Owner(" + (owner ? owner.debugInfo : string.Empty) + "), ItemPet(" + (petItem ? petItem.debugInfo : string.Empty) + "), PetId{" + instanceId + "), NORECORD !!!", this);
				
				this.MakeDirty();
			}
		}

		protected virtual void OnChangePetItem(ItemPet oldItem)
		{
			// Unlinks the old item's factor container and options from the base and rare skill
			// containers, then links the new item's. IsAffector prevents a second link when the
			// same source is already attached.
			if (oldItem)
			{
				if (oldItem.itemFactorContainer)
					UnAffectsTo(baseSkillValueContainer, oldItem.itemFactorContainer);

				if (oldItem.itemOptions != null)
					UnAffectsTo(rareSkillValueContainer, oldItem.itemOptions);
			}

			if (petItem)
			{
				if (petItem.itemFactorContainer && !IsAffector(petItem.itemFactorContainer, baseSkillValueContainer))
					AffectsTo(baseSkillValueContainer, petItem.itemFactorContainer);

				if (petItem.itemOptions != null && !IsAffector(petItem.itemOptions, rareSkillValueContainer))
					AffectsTo(rareSkillValueContainer, petItem.itemOptions);
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			// Rare skill values are refreshed every frame. An equipped pet drains hunger on
			// unscaled time, so timeScale does not slow it, and asks the controller to cast the
			// heal at its target each frame while Heal is positive. An unequipped pet in an
			// incubator catches up by wall-clock time instead.
			rareSkillValueContainer.UpdateValues();

			if (petItem && petItem.isEquipped)
			{
				// 허기가 있을 수 있는 조건이 갖추어져 있다면 허기를 갱신
				if (gettingHunger)
					UpdateHunger(Time.unscaledDeltaTime, false);

				if (skillHeal && rareSkillValueContainer.Heal > 0.0f)
					controller.CastSkill(controller.targetActor, skillHeal, true, false);
			}
			else if (incubator)
				UpdateIncubator();
		}

		/// <summary>
		/// 업데이트 인큐베이터
		/// </summary>
		public void UpdateIncubator()
		{
			if (!incubator)
				return;

			// Uses the UTC gap since the last stamp and then moves the stamp to now. A long
			// absence, such as 3600 s, arrives as one large UpdateHunger call that may feed
			// several times.
			var now = Clock.UtcNow;
			var delta = (float)(now - incubatorUpdateTime).TotalSeconds;

			incubatorUpdateTime = now;

			UpdateHunger(delta, false);
		}

		/// <summary>
		/// 허기 업데이트
		/// </summary>
		/// <param name="deltaTime">경과 시간(초)</param>
		/// <param name="returnOnFeed">밥먹이기가 발생하면 함수를 종료할지 여부</param>
		/// <returns>밥먹이기후 남은 업데이트 시간</returns>
		public float UpdateHunger(float deltaTime, bool returnOnFeed)
		{
			// At max level the value is held at 1 and the accumulator is left untouched.
			if (isMaxLevel)
			{
				petHunger = 1.0f;

				return 0.0f;
			}

			// Short frames are batched until at least 0.5 s is owed.
			mPetHungerDeltaTime += deltaTime;
			if (mPetHungerDeltaTime < 0.5f)
				return 0.0f;

			var speed = hungerSpeed;
			// With no drain speed, the owed time is discarded rather than kept for later.
			if (speed == 0.0f)
			{
				mPetHungerDeltaTime = 0.0f;
				return 0.0f;
			}

			// Each pass drains only up to the moment the value reaches FEED_HUNGER, so a feeding
			// happens at that point and the leftover time continues from the refilled value.
			// Example: with 700 s owed and 500 s to the threshold, 500 s are drained, the pet
			// feeds, and 200 s carry into the next pass.
			while (mPetHungerDeltaTime >= 0.5f)
			{
				bool feed = false;

				float remainTimeToHungry = remainTimeToFeed;
				if (mPetHungerDeltaTime > remainTimeToHungry)
				{
					deltaTime = remainTimeToHungry;
					mPetHungerDeltaTime -= deltaTime;
				}
				else
				{
					deltaTime = mPetHungerDeltaTime;
					mPetHungerDeltaTime = 0.0f;
				}

				petHunger += hungerPerSec * deltaTime * speed;

				// Incubated pets eat any set pet food; other pets eat only food marked autoFeed.
				if (canFeed)
				{
					if (petFood)
					{
						if (incubator)
						{
							feed = true;
						}
						else
						{
							if (petFood.autoFeed)
								feed = true;
						}

						if (feed)
							feed = Feed(petFood, out var doubleExp, out var levelUp);

						// With returnOnFeed, the loop stops right after a successful feeding and
						// returns the seconds still owed to the caller.
						if (returnOnFeed && feed)
						{
							deltaTime = mPetHungerDeltaTime;
							mPetHungerDeltaTime = 0.0f;

							return deltaTime;
						}
					}

					// A feedable pet that did not eat drops the rest of the owed time, so the
					// value waits near the threshold instead of draining further.
					if (!feed)
					{
						mPetHungerDeltaTime = 0.0f;

						return 0.0f;
					}
				}
			}

			return 0.0f;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Replays the generation effect once resources are loaded, as the petGeneration setter
			// does on a change.
			if (actor.actorRes)
				actor.actorRes.PlayLevelFx(petGeneration);
		}
		#region 경험치, 레벨
		/// <summary>
		/// 해당 레벨이 되기 위한 필요 경험치
		/// </summary>
		/// <returns></returns>
		public int	GetPetMaxExp()
		{
			return GetPetMaxExp(petGeneration, petLevel);
		}

		public int GetPetMaxExp(int generation, int level)
		{
			// Rows are generations and entries are levels, so exps[level] is what that level needs
			// before the next one. Indices past the end return -1, which AddExp treats as no
			// further leveling.
			if (generation >= petExpTable.Count)
				return -1;

			var currentGenerationTable = petExpTable[generation];
			if (level >= currentGenerationTable.exps.Count)
				return -1;

			return currentGenerationTable.exps[level];
		}

		public int GetPetMaxLevel(int generation = 0)
		{
			// A generation of 0 means the current one. The max level is the row's last index, so
			// 11 entries cap at level 10 and an empty row gives -1.
			if (generation == 0)
				generation = petGeneration;

			if (generation >= petExpTable.Count)
				return -1;

			var currentGenerationTable = petExpTable[generation];

			return currentGenerationTable.exps.Count - 1;
		}
		#endregion

		/// <summary>
		/// 밥먹음
		///		2배혜택 가능
		///     레벨업 가능
		/// </summary>
		/// <param name="foodItem"></param>
		/// <param name="doubleExp">경험치 2배 여부</param>
		/// <param name="levelUp">레벨업 여부</param>
		/// <returns>밥먹기 성공 여부</returns>
		public bool	Feed(ItemPetFood foodItem, out bool doubleExp, out bool levelUp)
		{
			levelUp		= false;
			doubleExp	= false;

			// All checks run before anything is consumed. Food without an instance id is checked
			// through the inventory by template, while an instance is checked by its own count.
			if (!canFeed)
				return false;

			// 아이템 교환시 안먹히는 버그 수정.
			if (!owner || !owner.itemInventory)
				return false;

			ItemBag itemInventory = owner.itemInventory;

			if (foodItem)
			{
				if (foodItem.instanceId == System.Guid.Empty)
				{
					if (!itemInventory.CanDecreaseItemCount(foodItem.templateId, 1))
						return false;
				}
				else
				{
					if (foodItem.itemCount == 0)
						return false;
				}
			}

			if (petHungerType == PetHungerType.DoubleExp)
				doubleExp = true;

			// 타입이 가능하면 항상 2배
			if (!doubleExp)
			{
				// The base chance reuses FEED_HUNGER. For example, Luck 50 gives 0.1 + 0.05, a 15%
				// chance.
				float rate = FEED_HUNGER;

				// 타입이 불가능하면 luck에 따라 배고픔의 0.1%씩 경험치 획득 확률 증가
				if (owner)
					rate += owner.factorContainer.Luck * .001f;

				float value = UnityEngine.Random.Range(0f, 1f);
				if (value <= rate)
					doubleExp = true;
			}

			if (foodItem)
			{
				// One food item is removed from the owner's inventory by template id, and an
				// emptied stack is flagged Consumed.
				itemInventory.DecreaseItemCount(foodItem.templateId, 1, (NorneFen.GDK.Item consumed, int oldCount, int newCount) =>
				{
					Item cacheConsumed = consumed as Item;
					if (cacheConsumed && newCount <= 0)
						cacheConsumed.itemStatus = ItemStatus.Consumed;
				}, "Pet.Feed.Food");
			}

			// The value is refilled before experience is added, so the canFeed change and its
			// event fire first.
			petHunger = 1.0f;

			// Without a food item, 100 points are used. The bonus doubles either amount, so food
			// worth 150 yields 300.
			int addPoint = foodItem ? foodItem.petExp : 100;

			if (doubleExp)
				addPoint *= 2;

			int oldExp		= petExp;
			int oldLevel	= petLevel;

			levelUp = AddExp(addPoint);

			// An owner with system logging records the old values together with this pet's log
			// values; otherwise the pet logs old and new experience itself.
			if (owner && owner.useSystemLog)
			{
				owner.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Feed", string.Empty, new string[] { "category", "Pet", "OldExp", oldExp.ToString(), "OldLevel", oldLevel.ToString() })
					.AddLogValues(this, "Pet");
			}
			else if (useSystemLog)
			{
				this.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Feed", string.Empty, new string[] { "category", "Pet", "OldExp", oldExp.ToString(), "NewExp", petExp.ToString(), "levelUp", levelUp.ToString() });
			}

			return true;
		}

		/// <summary>
		/// 경험치 추가
		///		레벨업 가능
		/// </summary>
		/// <param name="delta"></param>
		/// <returns></returns>
		public bool	AddExp(int delta)
		{
			bool levelUp = false;

			// Experience is added first and then carried level by level: each pass subtracts the
			// current requirement and advances. Example: needs of 100, 150 and 200, with 40 + 300
			// = 340, give 240 at level 2, then 90 at level 3, where the loop stops. At the last
			// level the surplus is cut down to the requirement. A negative delta only lowers
			// experience; levels never go down here.
			petExp += delta;

			while (true)
			{
				int maxExp = GetPetMaxExp();
				if (maxExp < 0)
					break;

				if (petExp < maxExp)
					break;

				int maxLevel = GetPetMaxLevel();
				if (petLevel == maxLevel)
				{
					petExp = maxExp;
					break;
				}

				levelUp		= true;
				petExp		-= maxExp;
				petLevel	+= 1;
			}

			return levelUp;
		}

		/// <summary>
		/// 인큐베이션 장착
		/// </summary>
		/// <param name="incubatorItem"></param>
		/// <returns></returns>
		public bool Incubate(ItemIncubator incubatorItem)
		{
			// Needs a pet item, an owner with a free slot and an incubator item. If the removal
			// from the inventory fails, the pet is left unchanged.
			if (!petItem)
			{
				LogMon.LogError("Character.IncubatePet() error : Pet (" + debugInfo + "), petItem is null !!!");
				return false;
			}

			if (!owner || owner.incubatorSlots >= owner.maxIncubatorSlots)
			{
				LogMon.LogError("Character.IncubatePet() error : Pet (" + debugInfo + "), PetItem (" + petItem.debugInfo + "), IncubatorSlots (" + (owner ? owner.incubatorSlots.ToString() : string.Empty) + "/" + (owner ? owner.maxIncubatorSlots.ToString() : string.Empty) + ") has no enough incubator slot!!!");
				return false;
			}

			var itemInventory = owner.itemInventory;
			if (!incubatorItem)
			{
				LogMon.LogError("Character.IncubatePet() error : Pet (" + debugInfo + "), PetItem (" + petItem.debugInfo + "), No incubator item !!!");
				return false;
			}


			if (!itemInventory.DecreaseItemCount(incubatorItem.templateId, 1, (NorneFen.GDK.Item consumed, int oldCount, int newCount) =>
			{
				Item item = consumed as Item;
				if (item && newCount <= 0)
					item.itemStatus = ItemStatus.Consumed;

				consumed.MakeDirty(0.0f, false, "Count");
			}, "Pet.Incubate.Incubator"))
			{
				return false;
			}

			// Stores the item's template when it has one, as incubatorId does for received ids.
			// The stamp starts now so that UpdateIncubator counts from this moment.
			incubator = incubatorItem.template ? incubatorItem.template as ItemIncubator : incubatorItem;
			incubatorUpdateTime = Clock.UtcNow;

			if (owner && owner.useSystemLog)
			{
				owner.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Incubate", string.Empty)
					.AddLogValues(this, "Pet");
			}
			else if (useSystemLog)
			{
				this.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Incubate", string.Empty);
			}

			return true;
		}

		/// <summary>
		/// 인큐베이터에서 꺼내기
		/// </summary>
		/// <returns></returns>
		public bool Extract()
		{
			// Logs the incubator before clearing it, because it can no longer be read after the
			// assignment.
			if (!incubator)
				return false;

			if (owner && owner.useSystemLog)
			{
				owner.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Extract", string.Empty)
					.AddLogValues(this, "Pet").AddLogValues(incubator, "Incubator");
			}
			else if (useSystemLog)
			{
				this.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Extract", string.Empty)
					.AddLogValues(incubator, "Incubator");
			}

			incubator = null;

			return true;
		}

		/// <summary>
		/// 진화(승급)을 시도하다
		/// </summary>
		/// <param name="evolutionItem"></param>
		/// <param name="success">진화(승급) 성공 여부</param>
		/// <param name="isTest"></param>
		/// <returns>진화(승급) 시도 여부</returns>
		public bool Evolve(Item evolutionItem, out bool success, bool isTest = false)
		{
			success = false;

			// A test run may pass no item and then consumes nothing. Otherwise, a missing
			// evolution row, a missing owner inventory or a failed removal stops the attempt
			// before the roll.
			if (!canEvolve)
				return false;

			if (!isTest)
			{
				// 대화창 비교를 위한 진화테스트는 인벤토리 아이템 갯수체크를 지나서 실행되므로 테스트일 경우 체크하지 않는다.
				if (!evolutionItem)
				{
					return false;
				}
			}

			var evolution = petEvolutionData;
			if (evolution == null)
				return false;

			if (!owner || !owner.itemInventory)
				return false;

			ItemBag itemInventory = owner.itemInventory;

			if (evolutionItem)
			{
				if (!itemInventory.DecreaseItemCount(evolutionItem.templateId, evolution.itemCount, (NorneFen.GDK.Item consumed, int oldCount, int newCount) =>
				{
					Item item = consumed as Item;   // Hack itemStatus 이 변경되어야 이 아이템이 아이템리스트에서 빠짐.
					if (item && newCount <= 0)
						item.itemStatus = ItemStatus.Consumed;

					consumed.MakeDirty(0.0f, false, "Count");
				}, "Pet.Evmove.Scroll"))
				{
					return false;
				}
			}

			float rate = UnityEngine.Random.Range(0f, 1f);
			// The attempt succeeds when the roll is at or below the row's rate; rate 0.3 succeeds
			// on 0.25 and fails on 0.31. A failure still returns true as an attempt, keeps the
			// items consumed and fixes the generation.
			if (rate > evolution.rate)	// 진화 실패
			{
				generationFixed = true;

				if (owner && owner.useSystemLog)
				{
					owner.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Evolve.Failure", string.Empty).AddLogValues(this, "Pet");
				}
				else if (useSystemLog)
				{
					this.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Evolve.Failure", string.Empty, new string[] { "Generation", (petGeneration - 1).ToString() });
				}

				return true;
			}

			// 진화 성공
			success = true;

			// Success moves to the next generation and restarts at level 1 with no experience and
			// the value at 1. Each setter raises its own events.
			petGeneration += 1;
			petLevel = 1;
			petExp = 0;
			petHunger = 1.0f;

			if (owner && owner.useSystemLog)
			{
				owner.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Evolve.Success", string.Empty).AddLogValues(this, "Pet");
			}
			else if (useSystemLog)
			{
				this.AddSystemLog(NetworkSystemLogLevel.Information, "Pet.Evolve.Success", string.Empty, new string[] { "OldGeneration", (petGeneration - 1).ToString(), "NewGeneration", petGeneration.ToString() });
			}

			return true;
		}

		public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
		{
			base.AddSystemLogValue(systemLog, key);

			// Values are added under the key prefix, so a key of "Pet" yields "Pet.PetLevel".
			systemLog.AddLogValue(key + ".PetGeneration"	, petGeneration.ToString());
			systemLog.AddLogValue(key + ".PetLevel"			, petLevel.ToString());
			systemLog.AddLogValue(key + ".PetExp"			, petExp.ToString());
			systemLog.AddLogValue(key + ".PetHunger"		, petHunger.ToString());
		}

		#region 배고픔
		/// <summary>
		/// 허기 상태 갱신
		/// </summary>
		public void GenerateHungerType()
		{
			// 부화기중이면 무조건 None
			if (incubator)
				petHungerType = PetHungerType.None;
			else
			{
				// 먹을수 없는 상태면 None
				if (!canFeed)
					petHungerType = PetHungerType.None;
				else
				{
					// Rolls DoubleExp with chance hungerDoubleExpRate, which is 0.1 by default.
					bool doubleExp = (UnityEngine.Random.Range(0.0f, 1.0f) <= hungerDoubleExpRate);
					petHungerType = doubleExp ? PetHungerType.DoubleExp : PetHungerType.None;
				}
			}
			
			LogMon.Log(string.Format("Pet.GenerateHungerType() : Pet({0}), HungerType({1})", debugInfo, petHungerType));
		}
		#endregion
		/// <summary>
		/// 체크 밥먹을 수 있는지 체크
		/// </summary>
		/// <param name="foodITem"></param>
		/// <returns></returns>
		public bool CanFeed(Item foodITem)
		{
			// Checks Feed's preconditions without consuming anything. Every food item is checked
			// by template whatever its instance id, and the check passes when no item is given.
			if (!canFeed)
				return false;

			if (foodITem)
			{
				// 아이템 교환시 안먹히는 버그 수정.
				if (!owner || !owner.itemInventory)
					return false;

				ItemBag itemInventory = owner.itemInventory;
				if (!itemInventory.CanDecreaseItemCount(foodITem.templateId, 1))
					return false;
			}

			return true;
		}

		/// <summary>
		/// 진화를 할 수 있는지 체크
		/// </summary>
		/// <param name="evolutionItem"></param>
		/// <returns></returns>
		public bool CanEvolve(Item evolutionItem)
		{
			// Checks Evolve's preconditions without consuming anything. With no item, only
			// canEvolve is tested, so a missing evolution row or owner passes here.
			if (!canEvolve)
				return false;

			if (evolutionItem)
			{
				// 아이템 교환시 안먹히는 버그 수정.
				if (!owner || !owner.itemInventory)
					return false;

				var evolution = petEvolutionData;
				if (evolution == null)
					return false;

				ItemBag itemInventory = owner.itemInventory;
				if (!itemInventory.CanDecreaseItemCount(evolutionItem.templateId, evolution.itemCount))
					return false;
			}

			return true;
		}

		/// <summary>
		/// 스킬들의 데이터
		/// </summary>
		public void UpdateSkillData()
		{
			// Publishes both skill containers and their descriptions, then refreshes the pet
			// item's containers and republishes its factor container.
			this.UpdateData(nameof(baseSkillValueContainer), baseSkillValueContainer);
			this.UpdateData(nameof(descBaseSkill)         , descBaseSkill);
			this.UpdateData(nameof(rareSkillValueContainer), rareSkillValueContainer);
			this.UpdateData(nameof(descRareSkill)         , descRareSkill);

			if (petItem)
			{
				petItem.itemFactorContainer.UpdateValues();
				petItem.itemOptions.UpdateValues();
				petItem.UpdateData(nameof(petItem.itemFactorContainer), petItem.itemFactorContainer);
			}
		}

		/// <summary>
		/// 펫은 공격할 수 없다.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="checkStatus"></param>
		/// <param name="checkRange"></param>
		/// <param name="checkVisibility"></param>
		/// <returns></returns>
		public override bool IsAttackable(Actor target, bool checkStatus = true, bool checkRange = true, bool checkVisibility = true)
		{
			return false;
		}

		/// <summary>
		/// 펫 클릭시 기본 동작
		/// 1) 밥 먹일 수 있는 상태면, 밥 먹인다.
		/// 2) 그 외에는 매직돌 창을 연다.
		/// </summary>
		[DataFunction]
		public void OnClickPet()
		{
			// Feeding is only tried while the pet cannot evolve, so an evolvable pet always opens
			// the dialog. A skipped or failed feeding opens it as well.
			bool openUI = true;

			// 밥먹이기 (1)
			if (!canEvolve && canFeed)
			{
				if (petFood)
				{
					if (Feed(petFood, out var doubleExp, out var levelUp))
						openUI = false;
				}
			}
			
			if (openUI)
			{
				// Always opens the dialog by name, unlike OnClickSignal, which reuses an open one.
				var dialog = DialogManager.instance.OpenDialog<UIDlgMagicDoll>("MagicDoll");
				dialog.petItem = petItem;
			}
		}

		/// <summary>
		/// Each flag carries an EditorButton attribute naming the method of the same name below.
		/// </summary>
		[EditorButton("MakeHungry", "", "", false, 0f, true, true)]
		public bool makeHungry;
		[EditorButton("LevelUp", "", "", false, 0f, true, true)]
		public bool levelUp;
		[EditorButton("LevelDown", "", "", false, 0f, true, true)]
		public bool levelDown;
		[EditorButton("GenerationUp", "", "", false, 0f, true, true)]
		public bool generationUp;
		[EditorButton("GenerationDown", "", "", false, 0f, true, true)]
		public bool generationDown;

		public void MakeHungry()
		{
			// Sets the value exactly to FEED_HUNGER, the highest value at which canFeed holds.
			petHunger = FEED_HUNGER;
		}

		public void LevelUp()
		{
			// Adds exactly the current requirement, so existing progress carries over into the
			// next level.
			AddExp(GetPetMaxExp());
		}

		public void LevelDown()
		{
			// At level 1 it steps back a generation and lands on that generation's max level;
			// experience is left as it is.
			if (petLevel <= 1)
			{
				if (petGeneration <= 1)
					return;

				petGeneration--;
				petLevel = GetPetMaxLevel();
			}
			else
			{
				petLevel--;
			}
		}

		public void GenerationUp()
		{
			// Kept within 1 and petMaxGeneration. The change goes through the setter, so effects
			// and skills update.
			if (petGeneration < petMaxGeneration)
				petGeneration++;
		}

		public void GenerationDown()
		{
			if (petGeneration > 1)
				petGeneration--;
		}
	}
}
