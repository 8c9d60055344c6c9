/*
 * Tracks a character's current and maximum HP and MP, along with derived rates and display
 * strings, and keeps them consistent when any one of them changes. While the base updating flag is
 * set, the maxima are stored straight into their fields and writes to the current values and rates
 * are ignored. Otherwise an accepted change pushes the dependent rate and display values by name
 * and calls character.MakeDirty with pointDirtyDelay. When the scene has setFullPoints, raising a
 * maximum also refills the matching current value. HP reaching 0 marks a CharacterActor dead.
 */
using System;
using NorneFen.GDK;
using UnityEngine;
using NorneFen;
using Newtonsoft.Json;

namespace TORRILIO
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PointContainer2 : ValueContainerEnum_NM<Factor>, IFactorContainer, IValueContainerBase, IObjectContainerEnumBase<float>, IObjectContainerBase, IDataContainer
    {
        public Actor actor;
        public Character character;

        [DataObservable]
        public float MaxHP
        {
            get { return _MaxHP; }
            set
            {
                // HP's setter returns at once while updating, so the refill writes _HP directly
                // instead of going through the property; this path sends no notifications.
                if (updating)
                {
                    _MaxHP = value;
                    if (actor && actor.scene && actor.scene.sceneOptions.setFullPoints)
                        _HP = _MaxHP;
                    return;
                }

                // Follow-up work runs only when UpdateValue reports a change. HP = MaxHP goes
                // through the HP setter, which pushes the rate and display text itself; otherwise
                // both are pushed here, because both depend on MaxHP.
                if (this.UpdateValue(ref _MaxHP, value))
                {
                    if (actor && actor.scene && actor.scene.sceneOptions.setFullPoints)
                        HP = MaxHP;
                    else
                    {
                        this.UpdateData("HPRate", HPRate);
                        this.UpdateData("displayHP", displayHP);
                    }
                }
            }
        }
        [SerializeField]
        private float _MaxHP;

        [DataObservable]
        public float MaxMP
        {
            get { return _MaxMP; }
            set
            {
                if(updating)
                {
                    _MaxMP = value;
                    if (actor && actor.scene && actor.scene.sceneOptions.setFullPoints)
                        _MP = _MaxMP;
                    return;
                }
                
                if (this.UpdateValue(ref _MaxMP, value))
                {
                    if (actor && actor.scene && actor.scene.sceneOptions.setFullPoints)
                        MP = MaxMP;
                    else
                    {
                        this.UpdateData("MPRate", MPRate);
                        this.UpdateData("displayMP", displayMP);
                    }
                }
            }
        }
        [SerializeField]
        private float _MaxMP;

        [DataObservable, JsonProperty]
        public float HP
        {
            get { return _HP; }
            set
            {
                if (updating)
                    return;

                // Clamping to [0, MaxHP] is skipped while network data is loading, so a loaded
                // value is kept even if it is above the current MaxHP.
                if (character && !character.IsLoadingNetworkData())
                    value = Mathf.Clamp(value, 0f, MaxHP);
                // Anything under 1 becomes 0, e.g. 0.6 is stored as 0, so a fractional remainder
                // counts as no HP.
                if (value < 1.0f)
                    value = 0.0f;

                // Without a character the value is stored raw, with no notifications, no death
                // check and no dirty marking.
                if (!character)
                    _HP = value;
                else if (this.UpdateValue(ref _HP, value))
                {
                    this.UpdateData("HPRate", HPRate);
                    this.UpdateData("displayHP", displayHP);

                    if(!updating && value == 0 && actor as CharacterActor)
                        (actor as CharacterActor).SetDead();

                    // Diagnostic only: logs when, inside a scene, HP is at or below 0 but the
                    // character's status is not Dead. It changes nothing.
                    if (character.actor.scene && value <= 0 && character.status != CharacterStatus.Dead)
                        LogMon.LogError("PointContainer2.set_HP : HP <= 0 and Not DEAD, Character(" + character.debugInfo + "), HP(" + _HP.ToString() + "), Updating(" + updating.ToString() + "), UnTargettable(" + character.actor.unTargettable.ToString() + "), Scene(" + character.actor.scene.templateName + ") !!!");

                    character.MakeDirty(pointDirtyDelay);
                }
            }
        }
        [SerializeField]
        private float _HP;

        [DataObservable]
        public float HPRate
        {
            // Returns 0 instead of dividing by zero when MaxHP is 0; e.g. HP 50 out of MaxHP 200
            // gives 0.25.
            get { return MaxHP == 0 ? 0 : HP / MaxHP; }
            set
            {
                if (updating)
                    return;
                // The rate is clamped to [0, 1] and then scaled, e.g. 0.25 with MaxHP 200 writes
                // HP 50; the HP setter then applies its own rules.
                value = Mathf.Clamp(value, 0f, 1f);
                HP = MaxHP * value;
            }
        }

        [DataObservable]
        public string displayHP
        {
            // N0 gives thousands separators and no decimals in the current culture, e.g. "1,235 /
            // 2,000".
            get { return HP.ToString("N0") + " / " + MaxHP.ToString("N0"); }
        }

        [DataObservable, JsonProperty]
        public float MP
        {
            get { return _MP; }
            set
            {
                if (updating)
                    return;

                if (character && !character.IsLoadingNetworkData())
                    value = Mathf.Clamp(value, 0f, MaxMP);
                
                if (!character)
                    _MP = value;
                else if (this.UpdateValue(ref _MP, value))
                {
                    this.UpdateData("MPRate", MPRate);
                    this.UpdateData("displayMP", displayMP);

                    character.MakeDirty(pointDirtyDelay);
                }
            }
        }
        [SerializeField]
        private float _MP;

        [DataObservable]
        public float MPRate
        {
            get { return MaxMP == 0 ? 0 : MP / MaxMP; }
            set
            {
                if (updating)
                    return;
                // Unlike HPRate, this setter does not clamp the rate; the MP setter clamps the
                // product when a character is present.
                MP = MaxMP * value;
            }
        }

        [DataObservable]
        public string displayMP
        {
            get { return MP.ToString("N0") + " / " + MaxMP.ToString("N0"); }
        }

        public void SetFull()
        {
            // Pending changes are applied first so that MaxHP and MaxMP are current before they
            // are copied into HP and MP.
            if (dirty)
                this.UpdateValues(false);
            if (MaxHP == 0)
                LogMon.LogError("PointContainer2.SetFull() error : Character(" + (character ? character.name : "NULL") + ") MaxHP is 0 !!!", character);

            HP = MaxHP;
            MP = MaxMP;
        }

        public override void Reset()
        {
            // Current points are captured before base.Reset and written back through the setters
            // afterwards, which clamp them to the possibly new maxima.
            float currentHP = HP, currentMP = MP;
            base.Reset();

            // With no affectors and a level container, the maxima are taken from the LevelFactor
            // for the character's current level.
            if (affectors.Count == 0 && character && character.levelContainer)
            {
                LevelFactor levelFactor = character.GetLevelFactor((int)character.levelContainer.Level);
                MaxHP = levelFactor.MaxHP;
                MaxMP = levelFactor.MaxMP;
            }

            HP = currentHP;
            MP = currentMP;
        }

        public static FactorDelegates _delegates = new FactorDelegates(typeof(PointContainer2));
        public override EnumDelegates<object, float, Factor> delegates { get { return _delegates; } }
        public override bool resetOnDeserializing { get { return false; } }

        public float pointDirtyDelay = 60.0f;

        public override float GetValue(Factor enumValue)
        {
            switch (enumValue)
            {
                case Factor.MaxHP: return MaxHP;
                case Factor.HP: return HP;
                case Factor.HPRate: return HPRate;
                case Factor.MaxMP: return MaxMP;
                case Factor.MP: return MP;
                case Factor.MPRate: return MPRate;
                default:
                    LogMon.LogError("PointContainer2.GetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    return 0;
            }
        }

        public override void SetValue(Factor enumValue, float value)
        {
            switch (enumValue)
            {
                case Factor.MaxHP: MaxHP = value; break;
                case Factor.HP: HP = value; break;
                case Factor.HPRate: HPRate = value; break;
                case Factor.MaxMP: MaxMP = value; break;
                case Factor.MP: MP = value; break;
                case Factor.MPRate: MPRate = value; break;
                default:
                    LogMon.LogError("PointContainer2.SetValue() error : has no value(" + enumValue.ToString() + ") !!!");
                    break;
            }
        }
    }
}
