/*
 * Binds one named item of a DataContainer to whatever Unity UI controls sit on the same object. At
 * runtime Awake registers the component as an observer, so OnUpdateData receives each new value;
 * RefreshData pulls the value again on a timer or after a language change. OnUpdateData unwraps
 * the value (dictionary entry, DataStorageValue, Vector3 length), turns numbers into text and into
 * a normalized slider or gauge position, applies the display type, prefixes, postfixes, hide value
 * and localization, and then writes the label, toggle, sprite or texture. A null value either
 * hides the controls or restores the states captured in Awake. OnChangeSliderValue and
 * OnToggleValue write control changes back through DataManager, and mIsUpdating stops them from
 * echoing values that OnUpdateData just pushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using NorneFen.FX;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI
{
	/// <summary>
	/// Also runs in the editor, but each Unity callback checks Application.isPlaying, so in edit
	/// mode Awake only fills in the control references.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("NorneFen/NorneFen.UI.DataDisplayer")]
	public class DataDisplayer : MonoBehaviour, IDataObserver
	{
		/// <summary>
		/// Chooses how a value whose text parses as a number is reformatted in OnUpdateData.
		/// VectorLength, TextureWithURL, Localized and DataStorageValue are handled inside
		/// OnUpdateData itself, and the static formatter treats them like Normal.
		/// </summary>
		public enum DisplayType
		{   
			Normal,
			Distance,
            DistanceWithUnit,
            DistanceWithSignUnit,
            NumericWithSign,
            Speed,
            Ordinal,
            Par,
            VectorLength,
            TextureWithURL,
            DictionaryValue,
			Localized,
            DataStorageValue,
            // please define New DisplayType before this line
			Max
		}

		/// <summary>
		/// Static unit switches read by every distance format; isYard is checked first, and
		/// useMeterOnly matters only when isYard is off.
		/// </summary>
		public static bool isYard = false;
        public static bool useMeterOnly = true;

		public bool _debug = false;
        /// <summary>
        /// Logging for this component happens only when the application-wide debug mode is also on.
        /// </summary>
        public bool debug
        {
            get
            {
                return _debug && AppManager.debugMode;
            }
        }

        /// <summary>
        /// Any subset of these controls may be assigned; each update writes to every one that is
        /// present.
        /// </summary>
        public UnityEngine.UI.Text      uiText = null;
        public Slider                   uiSlider = null;
		public SliderController			uiSliderController = null;
		public ImageGauge				uiGauge = null;
		public ImagePages				uiPages = null;
		public Image			        uiImage = null;
		public RawImage			        uiRawImage = null;
		public Toggle			        uiToggle = null;
		public FXSet			        updateFXPrefab = null;
		public Transform		        fxParent = null;

		[SerializeField]
		private float					_updateTime = -1f;
		/// <summary>
		/// A negative value turns periodic refresh off; zero or more makes ProcessUpdateTime call
		/// RefreshData every updateTime seconds.
		/// </summary>
		public float					updateTime
		{
			get
			{
				return _updateTime;
			}
			// Setting the property at runtime starts or stops the coroutine by name, which is the
			// form StopCoroutine(string) needs to find it.
			set
			{
				if( _updateTime == value )
					return;
				
				_updateTime = value;
				
				if( updateTime < 0f )
				{
					StopCoroutine( "ProcessUpdateTime" );
				}
				else
				{
					StartCoroutine( "ProcessUpdateTime" );
				}
			}
		}
		/// <summary>
		/// Data range that maps onto the 0..1 slider and gauge positions, and back again when a
		/// slider is moved; with a range of (0, 200), a value of 50 gives 0.25.
		/// </summary>
		public Vector2 sliderRange = new Vector2(0f, 1f);

		[LocalizationAttribute]
		public string defaultString = string.Empty;
        [LocalizationAttribute]
        public string localizedFormat = string.Empty;
		/// <summary>
		/// Format passed to ToString for numeric data and then to the display-type formatters.
		/// </summary>
		public string numericFormat = "G";
		/// <summary>
		/// When the final formatted text equals this exactly, the label is disabled instead of
		/// updated.
		/// </summary>
		public string hideValue = string.Empty;
        public bool hideIfNull = true;    // if true, data container or dataContainer data is null then hide component else show default value, default is true
		public List<string> prefixes = new List<string>();
		public List<string> postfixes = new List<string>();
		/// <summary>
		/// For toggles, the toggle is on when the value's text equals this. OnToggleValue parses it
		/// as the bool, or the 0/non-zero int, that the on state stands for.
		/// </summary>
		public string targetValue = string.Empty;
		/// <summary>
		/// Added to numeric values before display, after being cast to the value's type, so integer
		/// data drops any fraction of the offset.
		/// </summary>
		public double numericOffset = 0f;
	    /// <summary>
	    /// When set, the observed value must be an IDictionary, and this key picks the entry to
	    /// display.
	    /// </summary>
	    public string dictionaryKey = null;

		[DataContainerAttribute]
		public DataContainer	dataContainer = null;
		public DisplayType		displayType = DisplayType.Normal;
        [TimeDisplayFormatAttribute]
		public string			timeSpanFormat = null;
		[DataContainerItemAttribute]
		public string			dataName;

		/// <summary>
		/// Control states captured in Awake; ResetData restores them when a null arrives and
		/// hideIfNull is off.
		/// </summary>
		protected string		mInitLabelData = null;
		protected float			mInitSliderData = 0f;
		protected float			mInitGaugeData = 0f;
		protected int			mInitPagesData = 0;
		protected Sprite		mInitSpriteData = null;
		protected Texture		mInitTextureData = null;
        protected bool          mInitToggleData = false;

		/// <summary>
		/// True while OnUpdateData writes into controls; the slider and toggle handlers return
		/// early during that time, so programmatic changes are not written back as user input.
		/// </summary>
		private bool            mIsUpdating = false;
		public bool				isUpdating
		{
			get
			{
				return mIsUpdating;
			}
		}

        /// <summary>
        /// Builds the localized text of every prefix key on each read. It uses a static builder
        /// shared by all displayers, so the result is taken before any other formatting runs.
        /// </summary>
        public string allPrefix
        {
            get
            {
                sbPrefix.Length = 0;
                for (int i = 0; i < prefixes.Count; ++i)
                {
                    sbPrefix.Append(LocalizationManager.instance.Get(prefixes[i]));
                }

                return sbPrefix.ToString_GC();
            }
        }
        public string allPostfix
        {
            get
            {
                sbPostfix.Length = 0;
                for (int i = 0; i < postfixes.Count; ++i)
                {
                    sbPostfix.Append(LocalizationManager.instance.Get(postfixes[i]));
                }

                return sbPostfix.ToString_GC();
            }
        }

        /// <summary>
        /// Last parsed number, starting at 0, so the first numeric update raises
        /// onChangeNumericValue unless the value is 0.
        /// </summary>
        private double mPrevValue = 0f;

        /// <summary>
        /// Raised with the previous and new parsed numbers whenever they differ; DataDisplayerFX
        /// subscribes to it.
        /// </summary>
        public EventDelegates3<DataDisplayer, double, double> onChangeNumericValue = new EventDelegates3<DataDisplayer, double, double>();

        [EditorButtonAttribute("SetupDisplayer")]
        public bool setupDisplayer = false;
        /// <summary>
        /// Fills empty control references from components on the same GameObject; Awake calls it in
        /// edit mode, and the editor button calls it too.
        /// </summary>
        public void SetupDisplayer()
        {
            if (!uiText)
                uiText = GetComponent<UnityEngine.UI.Text>();

            if (!uiSliderController)
                uiSliderController = GetComponent<SliderController>();

            // A plain Slider is looked up only when no SliderController and no Slider are already
            // present.
            if (!uiSliderController && !uiSlider)
                uiSlider = GetComponent<Slider>();

            if (!uiGauge)
                uiGauge = GetComponent<ImageGauge>();

            if (!uiPages)
                uiPages = GetComponent<ImagePages>();

            if (!uiImage)
            {
                uiImage = GetComponent<Image>();

                // A filled Image next to a SliderController is not kept as uiImage.
                if (uiImage && uiImage.type == Image.Type.Filled && uiSliderController)
                {
                    uiImage = null;
                }
            }

            if (!uiRawImage)
                uiRawImage = GetComponent<RawImage>();

            if (!uiToggle)
                uiToggle = GetComponent<Toggle>();
        }

        [EditorButtonAttribute("RefreshData")]
        public bool refreshData = false;
        /// <summary>
        /// Sends the container's current value through the same path as a pushed update. The
        /// refresh coroutine and language changes both use this.
        /// </summary>
        public void RefreshData()
        {
            if (dataContainer && !string.IsNullOrEmpty(dataName))
            {
                object dataValue = dataContainer.GetValue(dataName);
             
                OnUpdateData(dataContainer, dataName, dataValue, dataValue == null ? null : dataValue.GetType());
            }
        }

        // Helpers
        private static System.Text.StringBuilder sb = new System.Text.StringBuilder();
        /// <summary>
        /// All displayers share these static builders, so each use clears the builder first and
        /// turns it into a string before another formatting call can reuse it.
        /// </summary>
        private static System.Text.StringBuilder sbPrefix = new System.Text.StringBuilder();
        private static System.Text.StringBuilder sbPostfix = new System.Text.StringBuilder();
        /// <summary>
        /// Formats a distance and appends a unit label. With isYard on, the value is rescaled and
        /// labelled yd. Otherwise, if useMeterOnly is off, magnitudes under 0.01 show as mm and
        /// under 0.1 as cm; for example, 0.05 with format "0.#" gives "5 cm".
        /// </summary>
        public static string GetDistanceWithUnit(double distance, string format)
        {
            sb.Length = 0;

            string metric = " m";

			if (isYard)
			{
				metric = " yd";
				distance *= 1.0936130285263062d;
			}
			else if (!useMeterOnly)
			{
				if (Mathf.Abs((float)distance) < 0.01f)
				{
					metric = " mm";
					distance *= 1000d;
				}
				else if (Mathf.Abs((float)distance) < 0.1f)
				{
					metric = " cm";
					distance *= 100d;
				}
			}
			sb.Append(distance.ToString(format));
			sb.Append(metric);

			return sb.ToString_GC();
        }
        /// <summary>
        /// Builds a custom format string that keeps about digitLength significant digits, then
        /// formats the value through the display-type overload. For 123.456, with digitLength 4 and
        /// fixedLength 3, currLength is 3 and scale is 10, so the value becomes 123.5, fixedLength
        /// becomes min(3, 1) = 1, and the format ".0" yields "123.5".
        /// </summary>
        public static string ToString(double val, DisplayType display, int digitLength, int fixedLength)
        {
            sb.Length = 0;

            // Integer digit count from log10: log10(123.456) ≈ 2.09, truncated to 2, plus one
            // gives 3.
            int currLength = (int)Mathf.Log10(Mathf.Abs((float)val)) + 1;
            float scale = Mathf.Pow(10f, digitLength - currLength);

            if (Mathf.Abs((float)val) >= 1f)
            {
                // Rounding happens only for magnitudes of 1 or more; smaller values keep their
                // digits, and fixedLength is left unchanged for them.
                val = Mathf.RoundToInt((float)val * scale) / scale;
                fixedLength = Mathf.Min(fixedLength, digitLength - currLength);
            }
            else
            {
                // A format without integer placeholders prints 0.25 as ".25", so a leading 0 is
                // added for values below 1 to get "0.25".
                sb.Append("0");
            }
            
            if (fixedLength > 0)
            {
                sb.Append(".");
                for (int i = 0; i < fixedLength; ++i)
                {
                    sb.Append("0");
                }
            }

            return DataDisplayer.ToString(val, display, sb.ToString_GC());
        }

        /// <summary>
        /// Applies one display type to a number; any type without a case here is formatted with
        /// val.ToString(format) alone.
        /// </summary>
        public static string ToString(double val, DisplayType display, string format)
        {
            switch (display)
            {
                case DisplayType.Distance:
                    {
                        // Only the yard setting rescales this plain distance; no unit label is
                        // added.
                        if (isYard)
                        {
                            val *= 1.0936130285263062d;
                        }

                        return val.ToString(format);
                    }
                case DisplayType.DistanceWithUnit:
                    return DataDisplayer.GetDistanceWithUnit(val, format);
                // The plus sign is added only for positive values. Negative values already carry a
                // minus sign from formatting, and zero gets no sign. The unit string is taken from
                // sb before sb is cleared here.
                case DisplayType.DistanceWithSignUnit:
                    string unit = DataDisplayer.GetDistanceWithUnit(val, format);
                    sb.Length = 0;
                    return sb.Append(val > 0 ? "+" : string.Empty).Append(unit).ToString_GC();
                case DisplayType.NumericWithSign:
                    string sign = val > 0 ? "+" : string.Empty;
                    sb.Length = 0;
                    return sb.Append(val > 0 ? "+" : string.Empty).Append(val.ToString(format)).ToString_GC();
                // Values 1, 2 and 3 return fixed strings that ignore format; every other value
                // gets "th", so 12 becomes "12th".
                case DisplayType.Ordinal:
                    sb.Length = 0;
                    if (val == 1)
                        return "1st";
                    else if (val == 2)
                        return "2nd";
                    else if (val == 3)
                        return "3rd";

                    return sb.Append(val.ToString(format)).Append("th").ToString_GC();
                case DisplayType.Speed:
                    sb.Length = 0;
                    return sb.Append(val.ToString(format)).Append("m/s").ToString_GC();
                case DisplayType.Par:
                    sb.Length = 0;
                    return sb.Append("Par").Append(val.ToString(format)).ToString_GC();
                default:
                    return val.ToString(format);
            }
        }

        // MonoBehaviour functions //
        protected virtual void Awake()
        {
            // In edit mode only the control references are wired up. Registration happens only at
            // runtime, which is also what OnDestroy expects.
            if( !Application.isPlaying )
            {
                SetupDisplayer();
                return;
            }

            bool foundController = false;
            // init data
            if (uiText)
            {
                foundController = true;

                // The starting label is the localized defaultString when one is set and
                // localization is available; otherwise it is the text already in the label.
                if (!string.IsNullOrEmpty(defaultString) && LocalizationManager.instance)
                {
                    mInitLabelData = LocalizationManager.instance.Get(defaultString);
                }
                else
                {
                    mInitLabelData = uiText.text;
                }
            }
            if (uiSliderController)
            {
                foundController = true;

                mInitSliderData = uiSliderController.value;
            }
            // When both a SliderController and a Slider are present, the Slider's value overwrites
            // the SliderController's as the starting slider value.
            if (uiSlider)
            {
                foundController = true;

                mInitSliderData = uiSlider.value;
            }
            if (uiGauge)
            {
                foundController = true;

                mInitGaugeData = uiGauge.value;
            }
			if( uiPages)
			{
				foundController = true;
				
				mInitPagesData = uiPages.value;
			}
			if( uiImage )
			{
				foundController = true;
				
				mInitSpriteData = uiImage.sprite;
			}
			if( uiRawImage )
			{
				foundController = true;
				
				mInitTextureData = uiRawImage.mainTexture;
			}
	        if (uiToggle)
	        {
		        foundController = true;
		
		        mInitToggleData = uiToggle.isOn;
	        }
			// The component still registers with no controls, so its value events and data
			// tracking keep working.
			if(!foundController)
			{
				LogMon.LogWarning(string.Format("DataDisplayer.Awake() warning: ({0}) has No UI Control !!!", UnityUtil.GetHierarchyPath(transform)));
			}

			RegisterObserver();

            if (LocalizationManager.instance)
            {
                LocalizationManager.instance.onChangeLanguage.Add(OnChangeLanguage);
            }
		}

		protected virtual void Start()
		{
        }

        /// <summary>
        /// Re-registers for data and language events when the object is reused, undoing what
        /// OnReturnToCache removed.
        /// </summary>
        protected virtual void InstantiateFromCache()
        {
            RegisterObserver();

            if (LocalizationManager.instance)
            {
                LocalizationManager.instance.onChangeLanguage.Add(OnChangeLanguage);
            }
        }

		/// <summary>
		/// Without a container or an item name, the component logs an error and disables itself. If
		/// registration throws, the exception is logged and the component stays enabled.
		/// </summary>
		protected void RegisterObserver()
		{
			if( dataContainer == null || string.IsNullOrEmpty(dataName) )
			{
                LogMon.LogError(string.Format("DataDisplayer.RegisterObserver () error : DataContainer ({0}) or DataName ({1}) is not valid !!!", dataContainer ? UnityUtil.GetHierarchyPath(dataContainer.transform) : "null", string.IsNullOrEmpty(dataName) ? "null" : dataName ), this);

				enabled = false;
				
				return;
			}
			
			try
			{
				if( debug )
				{
                    LogMon.Log(string.Format("DataDisplayer.RegisterObserver () : DataContainer ({0}) DataName ({1})", dataContainer ? UnityUtil.GetHierarchyPath(dataContainer.transform) : "null", string.IsNullOrEmpty(dataName) ? "null" : dataName), this);
				}
				
				dataContainer.RegisterObserver( dataName, this );
			}
			catch( System.Exception e )
			{
				LogMon.LogError( e.ToString(), this );
				LogMon.LogError( "DataDisplayer.RegisterObserver() error : can't register observer '" + UnityUtil.GetHierarchyPath( transform ) + "' !!!", this );
			}
		}

		/// <summary>
		/// Undoes runtime registrations: the data observer, the language callback and, for URL
		/// textures, any pending load. It is skipped in edit mode because nothing was registered
		/// there.
		/// </summary>
		protected virtual void OnDestroy()
		{
            if (!Application.isPlaying)
                return;

            if (ManagerBase<DataManager>.instance)
			    ManagerBase<DataManager>.instance.UnregisterObserver(this);

            if (LocalizationManager.instance)
            {
                LocalizationManager.instance.onChangeLanguage.Remove(OnChangeLanguage);
            }

            // CancelLoadTexture gets true here and false in OnReturnToCache.
            if (displayType == DisplayType.TextureWithURL && uiRawImage && ManagerBase<UIManager>.instance)
            {
                ManagerBase<UIManager>.instance.CancelLoadTexture(uiRawImage, null, true);
            }
		}

        protected virtual void OnReturnToCache()
        {
            if (ManagerBase<DataManager>.instance)
                ManagerBase<DataManager>.instance.UnregisterObserver(this);

            if (LocalizationManager.instance)
            {
                LocalizationManager.instance.onChangeLanguage.Remove(OnChangeLanguage);
            }

            if (displayType == DisplayType.TextureWithURL && uiRawImage && ManagerBase<UIManager>.instance)
            {
                ManagerBase<UIManager>.instance.CancelLoadTexture(uiRawImage, null, false);
            }
        }

		/// <summary>
		/// Restarts periodic refresh, because coroutines started on an object stop when that object
		/// is deactivated.
		/// </summary>
		protected virtual void OnEnable()
		{
            if( !Application.isPlaying )
                return;

			if( updateTime >= 0f )
			{
				StartCoroutine( "ProcessUpdateTime" );
			}
		}

        /// <summary>
        /// Re-running the update looks up localized prefixes, postfixes, formats and Localized
        /// values again in the new language.
        /// </summary>
        protected virtual void OnChangeLanguage()
        {
            if (debug)
            {
                TestDebug();
            }

			RefreshData();
        }

		/// <summary>
		/// updateTime is checked before each wait, so setting it negative ends the loop at the next
		/// cycle even if StopCoroutine is not reached.
		/// </summary>
		protected IEnumerator ProcessUpdateTime()
		{
			while( true )
			{
				if( updateTime < 0f )
					yield break;

				yield return new WaitForSeconds( updateTime );
								
				RefreshData();
			}
		}

        /// <summary>
        /// Each control is written only when it differs from its captured state, so unchanged
        /// controls are not touched.
        /// </summary>
        public void ResetData()
        {
            if (uiText && !uiText.text.Equals(mInitLabelData))
                uiText.text = mInitLabelData;
            if (uiSlider && !uiSlider.value.Equals(mInitSliderData))
                uiSlider.value = mInitSliderData;
            if (uiSliderController && !uiSliderController.value.Equals(mInitSliderData))
                uiSliderController.value = mInitSliderData;
            if (uiGauge && !uiGauge.value.Equals(mInitGaugeData))
                uiGauge.value = mInitGaugeData;
			if( uiPages && uiPages.value != mInitPagesData )
				uiPages.value = mInitPagesData;
			if( uiImage && uiImage.sprite != mInitSpriteData )
				uiImage.sprite = mInitSpriteData;
			if (uiRawImage && uiRawImage.texture != mInitTextureData)
				uiRawImage.texture = mInitTextureData;
            if (uiToggle && uiToggle.isOn != mInitToggleData)
                uiToggle.isOn = mInitToggleData;
        }

        /// <summary>
        /// A null value hides the controls with hideIfNull set, else shows their initial values.
        /// </summary>
        void ShowNull()
        {
            if (hideIfNull)
            {
                EnableControls(false);
            }
            else
            {
                ResetData();
            }
        }

		/// <summary>
		/// Enables or disables every assigned control together. A later non-null update calls this
		/// with true, so controls hidden by a null come back.
		/// </summary>
		public void EnableControls( bool enable )
		{
            if (uiText && uiText.enabled != enable)
                uiText.enabled = enable;
            if (uiSlider && uiSlider.enabled != enable)
                uiSlider.enabled = enable;
			if( uiSliderController && uiSliderController.enabled != enable )
				uiSliderController.enabled = enable;
            if( uiGauge && uiGauge.enabled != enable )
				uiGauge.enabled = enable;
			if( uiPages && uiPages.enabled != enable )
				uiPages.enabled = enable;
			if( uiImage && uiImage.enabled != enable)
				uiImage.enabled = enable;
			if( uiRawImage && uiRawImage.enabled != enable)
				uiRawImage.enabled = enable;
            if (uiToggle && uiToggle.enabled != enable)
                uiToggle.enabled = enable;
        }

        /// <summary>
        /// Maps the value from sliderRange onto 0..1 for sliders and gauges; with a range of (10,
        /// 20), the value 15 gives 0.5. Pages take the truncated raw value, so 2.7 selects page 2,
        /// and a filled Image takes the raw value as its fill amount.
        /// </summary>
        private void DisplayNumericValue(float value)
        {
            float normalized = (value - sliderRange.x) / (sliderRange.y - sliderRange.x);

            if (uiSlider)
            {
                if (!uiSlider.value.Equals(normalized))
                {
                    uiSlider.value = normalized;
                }
            }
            if (uiSliderController)
            {
                if (!uiSliderController.value.Equals(normalized))
                {
                    uiSliderController.value = normalized;
                }
            }
            if (uiGauge)
            {
                if (!uiGauge.value.Equals(normalized))
                {
                    uiGauge.value = normalized;
                }
            }
            if (uiPages && uiPages.value != (int)value)
            {
                uiPages.value = (int)value;
            }
            if (uiImage && uiImage.type == Image.Type.Filled)
            {
                if (!uiImage.fillAmount.Equals(value))
                {
                    uiImage.fillAmount = value;
                }
            }                  
        }

		/// <summary>
		/// Receives each value pushed by the container, and also RefreshData's pulls. All
		/// exceptions are caught and logged, and mIsUpdating is cleared on every exit path.
		/// </summary>
		public void OnUpdateData( IDataContainer container, string dataName, object dataValue, Type dataType )
		{
			try
			{
                // Only runs in play mode, so edit-mode changes never drive the controls.
                if (!Application.isPlaying)
                    return;

                // Stays true while the value is written to controls, so the slider and toggle
                // handlers ignore these writes.
                mIsUpdating = true;
                
                if (debug)
				{
					LogMon.Log( "DataDisplayer.OnUpdateData : '" + dataName + "' - '" + (dataValue == null ? "null" : dataValue.ToString()) + "'", this );
				}

                // check data valid
                if (dataValue is UnityEngine.Object && (dataValue as UnityEngine.Object) == false)
                {
                    ShowNull();
                    mIsUpdating = false;
                    return;
                }
                if (dataValue == null)
                {
                    ShowNull();
                    mIsUpdating = false;
                    return;
                }
                // Controls hidden by an earlier null are shown again before the new value is
                // written.
                EnableControls(true);

                // show FX
                if(updateFXPrefab)
                {
                    updateFXPrefab.PlayClone( fxParent ? fxParent : transform, true, Vector3.zero, Quaternion.identity );
                }

			    // check dictionary data
                if (!string.IsNullOrEmpty(dictionaryKey))
			    {
				    if( dataValue is IDictionary == false )
				    {
					    mIsUpdating = false;
					    LogMon.LogError( "DataDisplayer.OnUpdateData() error : '" + dataName + "' Data is not IDictionary !!!", this );
					    return;
				    }
				    if( ((IDictionary)dataValue).Contains( dictionaryKey ) == false )
				    {
					    mIsUpdating = false;
					    LogMon.LogWarning( "DataDisplayer.OnUpdateData() warning : '" + dataName + "' Dictionary has no key '" + dictionaryKey + "' !!!", this );
					    return;
				    }

				    dataValue = ((IDictionary)dataValue)[ dictionaryKey ];
				    // dataType is recomputed because the type passed in described the dictionary,
				    // not the entry.
				    dataType = dataValue.GetType();
			    }

                if (displayType == DisplayType.DataStorageValue)
                {
                    if (dataValue is DataStorageValue == false)
                    {
                        mIsUpdating = false;
                        LogMon.LogError("DataDisplayer.OnUpdateData() error : '" + dataName + "' Data is not IDictionary !!!", this);
                        return;
                    }

                    // The stored payload replaces the wrapper, and a null payload is treated like
                    // a null value.
                    dataValue = ((DataStorageValue)dataValue).dataValue;
                    if (dataValue == null)
                    {
                        ShowNull();
                        mIsUpdating = false;
                        return;
                    }
                    dataType = dataValue.GetType();
                }

                // Check whether we need conversion from Vector3 to float
                if( displayType == DisplayType.VectorLength )
                {
                    if (dataType != typeof(Vector3))
                    {
                        mIsUpdating = false;
                        LogMon.LogError("DataDisplayer.OnUpdateData() error : '" + dataName + "' Data is not Vector3 !!!", this);
                        return;
                    }

                    // The Vector3 becomes its float length, which then takes the float branch
                    // below.
                    dataValue = ((Vector3)dataValue).magnitude;
                    dataType = dataValue.GetType();
                }

				string	strData = string.Empty;
				// Cleared for DateTime and TimeSpan, whose text is already formatted, so
				// localizedFormat is not applied to it a second time later.
				bool	bApplyLocalizedFormat = true;
				if( dataType == typeof(int) )
				{
					// With an offset of 2.9, an int 7 shows as 9, because the offset is cast to
					// int (2) before it is added.
					strData = ((int)dataValue + (int)numericOffset).ToString( numericFormat );
                    DisplayNumericValue((int)dataValue + (int)numericOffset);
				}
				else if( dataType == typeof(uint) )
				{
					strData = ((uint)dataValue + (int)numericOffset).ToString( numericFormat );
                    DisplayNumericValue((uint)dataValue + (uint)numericOffset);
				}
				else if( dataType == typeof(long) )
				{
					strData = ((long)dataValue + (long)numericOffset).ToString( numericFormat );
                    DisplayNumericValue((long)dataValue + (long)numericOffset);
				}
				else if( dataType == typeof(ulong) )
				{
					strData = ((ulong)dataValue + (ulong)numericOffset).ToString( numericFormat );
                    DisplayNumericValue((ulong)dataValue + (ulong)numericOffset);
				}
				else if( dataType == typeof(float) )
				{
					strData = ((float)dataValue + (float)numericOffset).ToString( numericFormat );
                    DisplayNumericValue((float)dataValue + (float)numericOffset);
				}
				else if( dataType == typeof(double) )
				{
					strData = ((double)dataValue + numericOffset).ToString( numericFormat );
                    DisplayNumericValue((float)((double)dataValue + (float)numericOffset));
				}
                else if (dataType == typeof(Sprite) && uiImage)
                {                   
                    if (!uiImage.enabled)
                    {
                        uiImage.enabled = true;
                    }

                    if (uiImage.sprite != (Sprite)dataValue)
                    {
                        uiImage.sprite = (Sprite)dataValue;
                    }
                }
                else if (dataType == typeof(Texture) || dataType.IsSubclassOf(typeof(Texture)))
                {                    
                    if (uiRawImage && uiRawImage.texture != (Texture)dataValue)
                    {
                        uiRawImage.texture = (Texture)dataValue;
                    }
                }
				else if( dataType == typeof(DateTime) && !string.IsNullOrEmpty( localizedFormat ) )
				{
					bApplyLocalizedFormat = false;
					strData = ((DateTime)dataValue).ToString( LocalizationManager.instance.Get( localizedFormat ) );
				}
				else if( dataType == typeof(TimeSpan) )
                {                    
					bApplyLocalizedFormat = false;
                    // A TimeSpan is formatted by TimerManager using timeSpanFormat.
                    strData = TimerManager.instance.ToString( (TimeSpan)dataValue, timeSpanFormat );
                }
                else
                {
                    // Everything else, including bools and strings, uses its ToString text.
                    strData = dataValue.ToString();
                }

                // check toggle control
                if (uiToggle)
                {
                    bool isSameData = strData.Equals(targetValue, StringComparison.Ordinal);
                    if (!string.IsNullOrEmpty(targetValue))
                    {
                        if (uiToggle.isOn != isSameData)
                        {
                            uiToggle.isOn = isSameData;
                        }
                    }
                    else if (dataType == typeof(bool))
                    {
                        if (uiToggle.isOn != (bool)dataValue)
                        {
                            uiToggle.isOn = (bool)dataValue;
                        }
                    }
                    else
                    {
                        if (uiToggle.isOn != isSameData)
                        {
                            uiToggle.isOn = isSameData;
                        }
                    }
                }
             
                // if no text and image and texture then we don't need to format
                if (!uiText && !uiImage && !uiRawImage)
                {
                    mIsUpdating = false;
                    return;
                }

                // up to display type
                double val = 0;
                // Only text that parses as a double is reformatted by displayType. For example,
                // int 1500 with DistanceWithUnit and format "G" becomes "1500 m" under the default
                // unit settings.
                if (!string.IsNullOrEmpty(strData) && double.TryParse(strData, out val))
                {
                    if (displayType != DisplayType.Normal)
                    {
                        strData = DataDisplayer.ToString(val, displayType, numericFormat);
                    }
                }

                // call delegate
                if (!mPrevValue.Equals(val))
                {
                    onChangeNumericValue.Invoke(this, mPrevValue, val);
                    mPrevValue = val;
                }

                // apply hide value
				if( strData.Equals( hideValue, StringComparison.Ordinal ) )
				{
                    if( uiText )
					    uiText.enabled = false;
                    mIsUpdating = false;
					return;
				}

				// apply prefix and postfix
                sb.Length = 0;
				// Prefixes and postfixes are added before the Localized lookup, so the combined
				// string becomes the key. Literal backslash-n sequences become real line breaks.
				strData = sb.Append( allPrefix ).Append( strData ).Append( allPostfix ).ToString_GC().Replace("\\n", "\n");

				if( displayType == DisplayType.Localized )
				{
					strData = LocalizationManager.instance.Get( strData );
				}

				if( bApplyLocalizedFormat && !string.IsNullOrEmpty( localizedFormat ) )
				{
					// The assembled text is passed as the argument to the localizedFormat pattern.
					strData = LocalizationManager.instance.Format( localizedFormat, strData );
				}
				
				// update labels
				if( uiText )
				{
                    if( !uiText.text.Equals(strData) )
					    uiText.text = strData;
				}
				
				// update image
				if( uiRawImage && displayType == DisplayType.TextureWithURL )
				{
					// check and enable image control
					if( !uiRawImage.enabled )
					{
						uiRawImage.enabled = true;
					}

                    UIManager.instance.LoadTexture(strData, uiRawImage, null);
				}
			}
			catch( System.Exception e )
			{
				// After logging, control falls through to clear mIsUpdating.
				LogMon.LogError( e.ToString(), this );
				LogMon.LogError( "DataDisplayer.OnUpdateData() error : exception thrown '" + UnityUtil.GetHierarchyPath( transform ) + "' !!!", this );
			}

            mIsUpdating = false;
		}

        private void TestDebug()
        {
        }

		/// <summary>
		/// Coroutine that waits for a WWW download, assigns the downloaded texture when it differs,
		/// and disposes the request when the using block ends.
		/// </summary>
		public static IEnumerator LoadPicture( string pictureUrl, RawImage picture )
		{
			using (WWW www = new WWW(pictureUrl))
			{
				yield return www;

                if (picture.texture != www.texture)
			        picture.texture = www.texture;
			}
		}

        // update functions (controls -> datacontainer) //
        public void OnChangeSliderValue()
        {
            // Skips the change while OnUpdateData is moving the slider itself.
            if (mIsUpdating)
                return;

			if( !dataContainer || ( !uiSlider && ( !uiSliderController || !uiSliderController.slider ) ) )
                return;

            IDataContainer storage = dataContainer;
			DataManager.DataItem dataItem;
            // storage is passed by ref and may be replaced by the lookup, so the value is written
            // to whatever container the lookup returns.
            if (!DataManager.instance.GetDataItem(dataContainer.DataClass(), dataName, ref storage, out dataItem))
                return;

            float sliderValue = Mathf.Lerp( sliderRange.x, sliderRange.y, uiSliderController && uiSliderController.slider ? uiSliderController.slider.value : uiSlider.value );
			if( storage != null && dataItem != null )
            {
				dataItem.SetValue(storage, sliderValue);
            }
		}

        [DataFunctionAttribute]
        public void OnToggleValue()
        {
            if (mIsUpdating)
                return;

            if (!uiToggle)
                return;

            IDataContainer storage = dataContainer;
			DataManager.DataItem dataItem;
			if(!DataManager.instance.GetDataItem(dataContainer.DataClass(), dataName, ref storage, out dataItem))
                return;

            bool toggleValue = true;
            if (!string.IsNullOrEmpty(targetValue) && !bool.TryParse(targetValue, out toggleValue))
            {
                int value;
                if (!int.TryParse(targetValue, out value))
                {
                    LogMon.LogError("DataDisplayer.OnToggleSetValue() error : can't parse targetValue(" + targetValue + ") to bool !!!");
                    return;
                }

                toggleValue = value == 0 ? false : true;
            }

			if( storage != null && dataItem != null )
            {
                object value = dataItem.GetValue(storage);
                bool origToggle = value is bool ? (bool)value : false;
                bool chgToggle = ( uiToggle.isOn == toggleValue );
                // Writes only when the stored value is already a bool and actually changes.
                if( value is bool && chgToggle != origToggle )
					dataItem.SetValue( storage, chgToggle );
            }
        }
    }
}
