/*
 * Game-specific player settings layered over the NorneFen option base. Each setting property
 * reports its change through UpdateData or CheckUpdateData and calls SaveOptions, and JsonProperty
 * marks what is serialized. savePower overrides three other settings: while it is on, qualityValue
 * reads 1 and useLight and showGameEffect read false, whatever is stored. The OnChange methods
 * apply the effective values to Unity quality settings, shader keywords and FX, then raise the
 * static events. Volumes are held in SoundManager's sound types, not in this class.
 */
using UnityEngine;
using NorneFen;
using NorneFen.FX;
using Newtonsoft.Json;

namespace TORRILIO
{
    public class OptionManager : NorneFen.OptionManager
    {
        /// <summary>
        /// A downcast of the shared base singleton; it is null if that singleton is not this
        /// subclass.
        /// </summary>
        public static new OptionManager instance => ManagerBase<NorneFen.OptionManager>.instance as OptionManager;

        private bool mShowConsole = false;
        [JsonProperty]
        [DataObservable]
        public bool showConsole
        {
            get { return mShowConsole; }
            set
            {
                // Saves only when CheckUpdateData reports a change, so reassigning the same value
                // writes nothing.
                if (this.CheckUpdateData(nameof(showConsole), ref mShowConsole, value))
                    SaveOptions();
            }
        }

        [DataObservable]
        [JsonProperty]
        public float uiCenterBar
        {
            // Backed by a static on UIMainLayout; setting it neither notifies nor saves.
            get { return UIMainLayout.savedTargetPosition; }
            set { UIMainLayout.savedTargetPosition = value; }
        }

        private bool mHideDollTowerDescription = false;
        [JsonProperty]
        [DataObservable]
        public bool hideDollTowerDescription
        {
            get { return mHideDollTowerDescription; }
            set
            {
                if (this.CheckUpdateData(nameof(hideDollTowerDescription), ref mHideDollTowerDescription, value))
                    SaveOptions();
            }
        }

        public override void OnPostAwake()
        {
            // Set before base.OnPostAwake so that any qualityValue assignment during it clamps
            // against the real number of Unity quality levels instead of 0.
            mMaxQualityValue = QualitySettings.names.Length;
            base.OnPostAwake();
            // Applies the stored quality after start-up; OnLoadedOptions repeats this because
            // loading can change the field without going through the setter.
            OnChangeQualitySettings();
        }

        protected override void OnLoadedOptions()
        {
            base.OnLoadedOptions();
            OnChangeQualitySettings();
        }

        public void ToggleConsole()
        {
            // Goes through instance rather than this, so it flips the singleton's flag.
            instance.showConsole = !instance.showConsole;
        }

        bool mVibration = true;
        [DataObservable]
        [JsonProperty]
        public bool vibration
        {
            get { return mVibration; }
            set
            {
                if (this.CheckUpdateData(nameof(vibration), ref mVibration, value))
                    SaveOptions();
            }
        }

        [JsonProperty]
        [DataObservable]
        public string language
        {
            get { return LocalizationManager.instance ? LocalizationManager.instance._currentLanguage : string.Empty; }
            set
            {
                // A non-singleton copy forwards the value to the singleton and keeps none of its
                // own.
                if (instance && instance != this)
                {
                    instance.language = value;
                    return;
                }

                // Without a LocalizationManager the value is dropped, and the getter then reads
                // empty.
                if (!LocalizationManager.instance)
                    return;

                if (LocalizationManager.instance._currentLanguage == value)
                    return;
                LocalizationManager.instance._currentLanguage = value;

                OnChangeLanguage();

                SaveOptions();
            }
        }

        /// <summary>
        /// Hook for subclasses, called after the language changes and before saving.
        /// </summary>
        protected virtual void OnChangeLanguage()
        {
        }

        bool mPushAlarm = true;
        [DataObservable]
        [JsonProperty]
        public bool pushAlarm
        {
            get { return mPushAlarm; }
            set
            {
                if (this.CheckUpdateData(nameof(pushAlarm), ref mPushAlarm, value))
                    SaveOptions();
            }
        }

        bool mSavePower;
        [DataObservable]
        [JsonProperty]
        public bool savePower
        {
            get { return mSavePower; }
            set
            {
                mIsChangingSavePower = true;
                if (this.CheckUpdateData(nameof(savePower), ref mSavePower, value))
                {
                    // The effective values of quality, light and effects depend on savePower, so
                    // all three are applied again.
                    OnChangeSavePower();
                    SaveOptions();
                }
                mIsChangingSavePower = false;
            }
        }

        bool mIsChangingSavePower = false;

        int mMaxQualityValue;

        [DataObservable]
        public int maxQualityValue
        {
            get { return mMaxQualityValue; }
        }

        [JsonProperty]
        int _qualityValue = 2;
        [DataObservable]
        public int qualityValue
        {
            // Example: a stored 3 with savePower on reads 1; turning savePower off reads 3 again.
            get { return savePower ? 1 : _qualityValue; }
            set
            {
                // The value is 1-based: with 4 Unity quality levels, 0 becomes 1 and 9 becomes 4.
                value = Mathf.Clamp(value, 1, maxQualityValue);
                if (_qualityValue != value)
                {
                    _qualityValue = value;
                    OnChangeQualitySettings();
                    SaveOptions();
                }
            }
        }

        [JsonProperty]
        bool _useLight = true;
        [DataObservable]
        public bool useLight
        {
            get { return !savePower && _useLight; }
            set
            {
                // Compares the stored preference, not the effective value: setting it while
                // savePower is on stores it, but the effective value still reports false.
                if (_useLight != value)
                {
                    _useLight = value;
                    OnChangeUseLight();
                    SaveOptions();
                }
            }
        }

        [JsonProperty]
        bool _showGameEffect = true;
        [DataObservable]
        public bool showGameEffect
        {
            get { return !savePower && _showGameEffect; }
            set
            {
                if (_showGameEffect != value)
                {
                    _showGameEffect = value;
                    OnChangeGameEffect();
                    SaveOptions();
                }
            }
        }

        /// <summary>
        /// These events are static, so subscriptions are shared and outlive any single
        /// OptionManager.
        /// </summary>
        public static EventDelegates0 onChangeQualitySettings = new EventDelegates0();
        public static EventDelegates0 onChangeUseLight = new EventDelegates0();
        public static EventDelegates0 onChangeSavePower = new EventDelegates0();
        public static EventDelegates0 onChangeShowGameEffect = new EventDelegates0();

        public void OnChangeSavePower()
        {
            OnChangeQualitySettings();
            OnChangeUseLight();
            OnChangeGameEffect();
            onChangeSavePower.Invoke();
        }

        public void OnChangeQualitySettings()
        {
            // Unity levels are 0-based, so qualityValue 1 selects level 0; below 2, the USE_NORMAL
            // keyword is also turned off globally.
            QualitySettings.SetQualityLevel(qualityValue - 1, false);
            this.UpdateData(nameof(qualityValue), qualityValue);
            onChangeQualitySettings.Invoke();
            if (qualityValue < 2)
                Shader.DisableKeyword("USE_NORMAL");
            else
                Shader.EnableKeyword("USE_NORMAL");
        }

        public void OnChangeUseLight()
        {
            this.UpdateData(nameof(useLight), useLight);
            onChangeUseLight.Invoke();
        }


        public void OnChangeGameEffect()
        {
            this.UpdateData(nameof(showGameEffect), showGameEffect);
            onChangeShowGameEffect.Invoke();
            // Turns the InGame Particles FX category on or off with the effective setting.
            ManagerBase<FXManager>.instance.ToggleFXType("InGame", "Particles", showGameEffect);
        }

        [DataObservable]
        [JsonProperty]
        public float volumeAll
        {
            get { return GetVolume("All"); }
            set { SetVolume("All", nameof(volumeAll), value); }
        }

        // BGM 볼륨
        [DataObservable]
        [JsonProperty]
        public float volumeBGM
        {
            get { return GetVolume("BGM"); }
            set { SetVolume("BGM", nameof(volumeBGM), value); }
        }

        // 게임 효과 볼륨
        [DataObservable]
        [JsonProperty]
        public float volumeEffect
        {
            get { return GetVolume("FX"); }
            set { SetVolume("FX", nameof(volumeEffect), value); }
        }

        public float GetVolume(string soundTypeName)
        {
            var sound = SoundManager.instance ? SoundManager.instance.GetSoundType(soundTypeName) : null;
            // Reads 0 when SoundManager or the sound type is missing.
            return sound == null ? 0 : sound.volumeScale;
        }

        public void SetVolume(string soundTypeName, string dataName, float volume)
        {
            var sound = SoundManager.instance ? SoundManager.instance.GetSoundType(soundTypeName) : null;
            // With no sound type, the new volume is dropped without notifying or saving.
            if (sound == null)
                return;

            // The exact comparison skips notify and save when the same value is set again.
            if (sound.volumeScale == volume)
                return;

            sound.volumeScale = volume;
            this.UpdateData(dataName, volume);
            SaveOptions();
        }
    }
}
