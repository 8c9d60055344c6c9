/*
 * Tracks a character's level and experience, and applies per-level stat factors to this container.
 * Setting Level clamps it to the character's range, swaps the old level's LevelFactor for the new
 * one, copies MaxHP and MaxMP into the character's pointContainer, and raises onChangeLevel.
 * Setting EXP may raise Level through character.ExpToLevel, then queues timed EXPRate animation
 * segments, one per level crossed. Only Level and EXPRate are written to JSON, so EXP is rebuilt
 * from EXPRate on load and clamped in OnDeserialized.
 */
using System.ComponentModel;
using NorneFen;
using NorneFen.GDK;
using Newtonsoft.Json;
using UnityEngine;

namespace TORRILIO
{
	[JsonObject(MemberSerialization.OptIn)]
	public class LevelContainer : ValueContainerEnum_M<Factor>, IFactorContainer
	{
		/// <summary>
		/// Multiplied by a rate change to get a segment length. Since delays are measured against
		/// Time.time, a bar going from 0 to 1 takes 0.5 seconds.
		/// </summary>
		public const float EXPSpeed = 0.5f;
		public Character character;
		/// <summary>
		/// The LevelFactor for the current level. MaxEXP, EXPRate and EXPDisplay all read from it,
		/// and it is null until Level has been set successfully.
		/// </summary>
		LevelFactor mCurrFactor;
		public EventDelegates2<LevelContainer, int> onChangeLevel = new EventDelegates2<LevelContainer, int>();

		/// <summary>
		/// Passed to character.MakeDirty whenever EXP actually changes.
		/// </summary>
		public float expDirtyDelay = 60f;
        public static FactorDelegates _delegates = new FactorDelegates(typeof(LevelContainer));

        public override EnumDelegates<object, float, Factor> delegates
        {
            get { return _delegates; }
        }

		public int maxLevel
		{
			get
			{
				// The Unity object test makes a missing or destroyed character give 0.
				return character ? character.GetMaxLevel() : 0;
			}
		}

        [SerializeField]
        float _Level;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DataObservable]
        [System.ComponentModel.DefaultValueAttribute(0f)]
        public float Level
        {
            get { return _Level; }
            set
            {
                if (updating)
                    return;
                // The old level is truncated to an int before the change, so its factor can be
                // looked up and onChangeLevel can report it.
                int prevLevel = (int)_Level;

                // Keeps the level between 1 and maxLevel. For example, with maxLevel 50, setting
                // 60 stores 50 and setting 0 stores 1. If UpdateValue reports no change, the
                // factor swap and events below are skipped.
                value = Mathf.Clamp(value, 1, maxLevel);
                if (!this.UpdateValue(ref _Level, value, "Level"))
                    return;

                // The previous level's factor gets UnAffectsTo before the new one gets AffectsTo.
                // A null factor for either level skips that step.
                var prevLevelFactor = character.GetLevelFactor(prevLevel);
                if (prevLevelFactor != null)
                    prevLevelFactor.UnAffectsTo(this);

                mCurrFactor = character.GetLevelFactor((int)_Level);
                if (mCurrFactor != null)
                {
                    mCurrFactor.AffectsTo(this);
                    // After the new factor is applied, UpdateValues runs, and then the factor's
                    // MaxHP and MaxMP are copied into the character's pointContainer.
                    this.UpdateValues();
                    character.pointContainer.MaxHP = mCurrFactor.MaxHP;
                    character.pointContainer.MaxMP = mCurrFactor.MaxMP;
                }

                character.MakeDirty();

                onChangeLevel.Invoke(this, prevLevel);
            }
        }
        [DataObservable]
        public float MaxEXP
        {
            get
            {
                return mCurrFactor == null ? 0 : mCurrFactor.MaxEXP;
            }
            set
            {
                
            }
        }

        [SerializeField]
        float _EXP;
        [DataObservable]
        public float EXP
        {
            get { return _EXP; }
            set
            {
                if (updating)
                    return;
                // At the cap, further EXP is discarded. If the bar shows any progress, EXP is
                // reset to the level's PrevMaxEXP, which makes EXPRate 0.
                if (Level == maxLevel)
                {
                    if (EXPRate > 0)
                        this.UpdateValue(ref _EXP, mCurrFactor.PrevMaxEXP, "EXP");
                    return;
                }

                float prevRate = Mathf.Max(0, EXPRate);
                float prevLevel = Level;
                bool update = this.UpdateValue(ref _EXP, value, "EXP");
                // A gain that reaches MaxEXP recomputes the level from the raw value. The stored
                // EXP is then capped at the new level's MaxEXP by writing the field directly,
                // without a notification.
                if (EXP >= MaxEXP)
                {
                    Level = character.ExpToLevel((int)value);
                    _EXP = Mathf.Min(_EXP, MaxEXP);
                }
                if (character && !character.IsLoadingNetworkData())
                {
                    this.UpdateData("EXPDisplay", EXPDisplay);
                    
                    // Any animation still running delays the new one, so successive gains queue up
                    // instead of overlapping.
                    float delay = Mathf.Max(mExpEndTime - Time.time, 0);
                    
                    // Emits one segment per level crossed. For example, going from level 3 at rate
                    // 0.6 to level 4 at rate 0.2 gives 0.6→1 over 0.2 seconds, then 0→0.2 over 0.1
                    // seconds starting 0.2 seconds later.
                    for (float level = prevLevel; level <= Level; level++)
                    {
                        float startRate = level == prevLevel ? prevRate : 0;
                        float endRate = level == Level ? EXPRate: 1;
                        float speed = (endRate - startRate) * EXPSpeed;
                        this.UpdateData("EXPRate", startRate, endRate, delay, speed);    
                        delay += speed;
                    }
                    
                    mExpEndTime = Time.time + delay;

                    // A level earned in play is shown to the player as the level-up popup event.
                    if (Level > prevLevel && character == D.selfCharacter)
                        EventManager.instance.ThrowPopupEvent<PopupEventLevelUp>("LevelUp", character);
                }
                else if (update)
                {
                    // While network data loads, or when there is no character, the new rate and
                    // text are published at once with no animation, and only if EXP actually
                    // changed.
                    this.UpdateData("EXPRate", EXPRate);
                    this.UpdateData("EXPDisplay", EXPDisplay);
                }

                if (update)
                    character.MakeDirty(expDirtyDelay);
            }
        }
        /// <summary>
        /// The Time.time at which the last queued EXPRate segment ends.
        /// </summary>
        float mExpEndTime;

        [JsonProperty]
        [DataObservable]
        public float EXPRate
        {
            get
            {
                if (mCurrFactor == null)
                    return 0;
                // Gives the progress through the current level. For example, with PrevMaxEXP 100,
                // MaxEXP 300 and EXP 250, the result is 150 / 200 = 0.75. It never goes below 0,
                // and it is 1 when the level spans no EXP.
                return Mathf.Max(0, mCurrFactor.DeltaMaxEXP == 0 ? 1 : (EXP - mCurrFactor.PrevMaxEXP) / mCurrFactor.DeltaMaxEXP);
            }
            set
            {
                if (updating)
                    return;
                // Mathf.Lerp clamps value to 0..1, so 0.75 on that level sets EXP to 250 through
                // the EXP setter. This setter is also how saved EXPRate becomes EXP on load.
                if (mCurrFactor != null)
                    EXP = Mathf.Lerp(mCurrFactor.PrevMaxEXP, MaxEXP, value);
                else
                    EXP = MaxEXP * value;
            }
        }

        [DataObservable]
        public string EXPDisplay
        {
            get
            {
                if (mCurrFactor != null)
                    return string.Format("{0:P1} ( {1:N0} / {2:N0} )", EXPRate, EXP - mCurrFactor.PrevMaxEXP, mCurrFactor.DeltaMaxEXP);
                return string.Format("{0:P1}", EXPRate);
            }
        }

        /// <summary>
        /// Level, EXP and EXPRate read through their properties. The stat factors read plain
        /// fields.
        /// </summary>
        public override float GetValue( Factor enumValue )
		{
            switch (enumValue)
            {
                    case Factor.MoveSpeed:
                    return MoveSpeed;
                    case Factor.Level:
                    return Level;
                    case Factor.MaxEXP:
                    return MaxEXP;
                    case Factor.EXP:
                    return EXP;
                    case Factor.EXPRate:
                    return EXPRate;
                    case Factor.MaxHP:
                    return MaxHP;
                    case Factor.MaxMP:
                    return MaxMP;
                    case Factor.Accuracy:
                    return Accuracy;
                    case Factor.HitRate:
                    return HitRate;
                    case Factor.CriticalRate:
                    return CriticalRate;
                    case Factor.CriticalHit:
                    return CriticalHit;
                    case Factor.PhysicalDamage:
                    return PhysicalDamage;
                    case Factor.PhysicalDefense:
                    return PhysicalDefense;
                    case Factor.MagicalDamage:
                    return MagicalDamage;
                    case Factor.MagicalDefense:
                    return MagicalDefense;
                default :
                    LogMon.LogError("LevelContainer.GetValue() error : has no value("+enumValue.ToString()+") !!!");
                    return 0;
            }
		}

		public override void SetValue( Factor enumValue , float value )
		{
            switch (enumValue)
            {
                    case Factor.MoveSpeed:
                    MoveSpeed = value;
                    break;
                    case Factor.Level:
                    // Goes through the Level setter, so clamping, the factor swap and the
                    // onChangeLevel event all happen here too.
                    Level = value;
                    break;
                    case Factor.MaxEXP:
                    // MaxEXP has an empty setter, so this case accepts the value and changes
                    // nothing.
                    MaxEXP = value;
                    break;
                    case Factor.EXP:
                    EXP = value;
                    break;
                    case Factor.EXPRate:
                    EXPRate = value;
                    break;
                    case Factor.MaxHP:
                    MaxHP = value;
                    break;
                    case Factor.MaxMP:
                    MaxMP = value;
                    break;
                    case Factor.Accuracy:
                    Accuracy = value;
                    break;
                    case Factor.HitRate:
                    HitRate = value;
                    break;
                    case Factor.CriticalRate:
                    CriticalRate = value;
                    break;
                    case Factor.CriticalHit:
                    CriticalHit = value;
                    break;
                    case Factor.PhysicalDamage:
                    PhysicalDamage = value;
                    break;
                    case Factor.PhysicalDefense:
                    PhysicalDefense = value;
                    break;
                    case Factor.MagicalDamage:
                    MagicalDamage = value;
                    break;
                    case Factor.MagicalDefense:
                    MagicalDefense = value;
                    break;
                default:
                    LogMon.LogError("LevelContainer.SetValue() error : has no value("+enumValue.ToString()+") !!!");
                    break;
            }
		}

        /// <summary>
        /// Plain public fields with no change notification. They are not JsonProperty, so OptIn
        /// leaves them out of the JSON.
        /// </summary>
        public float MaxHP;
        public float MaxMP;
        public float PhysicalDamage;
        public float PhysicalDefense;
        public float MagicalDamage;
        public float MagicalDefense;
        public float Accuracy;
        public float HitRate;
        public float CriticalRate;
        public float CriticalHit;

        public float MoveSpeed;

        public override void OnDeserialized()
        {
            base.OnDeserialized();
            if (mCurrFactor != null)
            {
                // Pulls EXP into the current level's range. For example, with PrevMaxEXP 100 and
                // MaxEXP 300, an EXP of 50 becomes 100 and an EXP of 320 becomes 299.
                if (mCurrFactor.PrevMaxEXP > EXP)
                    EXP = mCurrFactor.PrevMaxEXP;
                else if (mCurrFactor.MaxEXP < EXP)
                    EXP = mCurrFactor.MaxEXP - 1;
            }
        }

    }

}
