/*
 * Keeps float values keyed by an enum TEnum and links containers into a graph of affectors and
 * affectees. The plain serializable class and the Unity component pair, an abstract base plus an
 * enum-typed subclass, follow one pattern: typed access goes through a subclass's delegates set,
 * integer access maps a position to a TEnum through enumInfo, and setting dirty to true spreads to
 * every affectee. Dirty containers recompute through UpdateValues on Update in play mode, and
 * after deserialization values are first reset, then marked dirty and recomputed at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace NorneFen.GDK
{
	/// <summary>
	/// Not a Unity component, so Awake, Update and OnDestroy here run only when some owner calls
	/// them.
	/// </summary>
	[Serializable]
	public abstract class ValueContainerEnum_NM<TEnum> : IValueContainerEnum<TEnum> where TEnum : struct, IComparable, IConvertible, IFormattable
	{
		/// <summary>
		/// Logging also requires AppManager.debugMode, as combined in debug.
		/// </summary>
		public bool _debug;
		public Type objectType { get { return typeof(float); } }
		public Type enumType { get { return typeof(TEnum); } }
		public Array enumValues { get { return enumInfo.valueArray; } }
		public string[] enumNames { get { return enumInfo.nameArray; } }
		public Dictionary<string, int> enumNameIndexes { get { return enumInfo.nameToIndex; } }

		/// <summary>
		/// Static in a generic class, so shared by every container of the same TEnum.
		/// </summary>
		public static EnumTypeInfo<TEnum> enumInfo = new EnumTypeInfo<TEnum>();
		private List<IValueContainerBase> _affectees = new List<IValueContainerBase>();
		private List<IValueContainerBase> _affectors = new List<IValueContainerBase>();
		[SerializeField]
		private ValueOperator _valueOp = ValueOperator.Add;
		/// <summary>
		/// One ValueTimer per container key, exposed through timers.
		/// </summary>
		private Dictionary<IValueContainerBase, ValueTimer> mTimers = new Dictionary<IValueContainerBase, ValueTimer>();
		private bool mDirty, mUpdating;

		public abstract EnumDelegates<object, float, TEnum> delegates { get; }

		// ValueContainerBase<TEnum>
		public List<IValueContainerBase> affectees { get { return this._affectees; } }
		public List<IValueContainerBase> affectors { get { return this._affectors; } }

		public bool isAffectee { get; set; }
		public ValueOperator valueOp { get { return this._valueOp; } set { this._valueOp = value; } }
		public Dictionary<IValueContainerBase, ValueTimer> timers { get { return this.mTimers; } }
		public bool debug => this._debug && AppManager.debugMode;
		public string debugName => this.GetType().ToString();
		public virtual bool resetOnDeserializing { get { return true; } }

		public virtual bool dirty
		{
			get
			{
				return this.mDirty;
			}

			set
			{
				// The early return stops the spread when the flag already holds, which also ends
				// the walk when affectees link back in a cycle: A marks B, B marks A, and A
				// returns at once. Clearing dirty does not reach affectees.
				if (this.mDirty == value)
					return;
				if (this.debug) LogMon.Log($"<color=#00ff00>{this.debugName}.set_dirty : dirty ({value})</color>");
				this.mDirty = value;
				if (this.mDirty)
					for (int i = 0; i < this.affectees.Count; ++i)
						this.affectees[i].dirty = true;
			}
		}
		public IValueContainerBase applyingAffector { get; set; }
		public bool updating { get { return this.mUpdating; } set { this.mUpdating = value; } }

		public virtual float NewObject() { return 0; }
		public object GetObjectByIndex(int index)
		{
			return GetValue(index);
		}
		public void SetObjectByIndex(int index, object value)
		{
			this.SetValue(index, (float) value);
		}
		/// <summary>
		/// Runs on garbage collection as well as through OnDestroy, so the links are cleared on
		/// either path.
		/// </summary>
		~ValueContainerEnum_NM()
		{
			this.ClearAffectees();
			this.ClearAffectors();
		}
		public virtual void Awake() { }
		public virtual void Update()
		{
			// Values are recomputed only while the application is playing, and only after
			// something set dirty.
			if (Application.isPlaying && this.dirty)
				this.UpdateValues();
		}
		public virtual void OnDestroy()
		{
			this.ClearAffectees();
			this.ClearAffectors();
		}
		public virtual void Reset()
		{
			if (this.debug) LogMon.Log($"<color=#00ff00>{this.debugName}.Reset() : </color>");
			for (int i = 0; i < this.enumValues.Length; ++i)
			{
				// Only slots the delegates report as present are zeroed; NewObject is not
				// consulted.
				if (this.HasValue(i))
					SetValue(i, 0);
			}
		}
		public virtual void OnApplyValues(IValueContainerBase affector)
		{
		}
		public virtual bool HasValue(TEnum enumValue) { return this.delegates.HasValue(this, enumValue); }
		/// <summary>
		/// The int overloads map the position through enumInfo.indexToValue and call the virtual
		/// TEnum overloads, so a subclass override of the typed form also covers index access.
		/// </summary>
		public bool HasValue(int enumIndex) { return this.HasValue(enumInfo.indexToValue[enumIndex]); }
		public virtual float GetValue(TEnum enumValue) { return this.delegates.GetValue(this, enumValue); }
		public float GetValue(int enumIndex) { return this.GetValue(enumInfo.indexToValue[enumIndex]); }
		public virtual void SetValue(TEnum enumValue, float value) { this.delegates.SetValue(this, enumValue, value); }
		public void SetValue(int enumIndex, float value) { this.SetValue(enumInfo.indexToValue[enumIndex], value); }
		public float AddValue(TEnum enumValue, float delta)
		{
			// The result is read back after SetValue rather than taken from the sum, so any change
			// the setter makes to the stored value is what the caller sees.
			var currentValue = this.GetValue(enumValue) + delta;
			this.SetValue(enumValue, currentValue);
			return this.GetValue(enumValue);
		}
		public float AddValue(int enumIndex, float delta) { return this.AddValue(enumInfo.indexToValue[enumIndex], delta); }

		/// <summary>
		/// Serializers that honor OnDeserializing call this before fields are filled, so with the
		/// default resetOnDeserializing every present slot starts at 0 and stays 0 unless the data
		/// sets it.
		/// </summary>
		[OnDeserializing]
		private void Deserializing(StreamingContext context)
		{
			this.OnDeserializing();
		}
		public virtual void OnDeserializing()
		{
			if (this.resetOnDeserializing)
				this.Reset();
		}
		[OnDeserialized]
		private void Deserialized(StreamingContext context)
		{
			this.OnDeserialized();
		}
		public virtual void OnDeserialized()
		{
			// Setting dirty first also marks affectees, and UpdateValues then runs at once instead
			// of waiting for the next Update.
			this.dirty = true;
			this.UpdateValues();
		}
	}

	/// <summary>
	/// ExecuteInEditMode makes Unity call Update in the editor too, which is why Update checks
	/// Application.isPlaying.
	/// </summary>
	[ExecuteInEditMode]
	public abstract class ValueContainerBase_M : DataContainer, IValueContainerBase
	{
		public abstract Type enumType { get; }
		public abstract Array enumValues { get; }
		public abstract string[] enumNames { get; }
		public abstract Dictionary<string, int> enumNameIndexes { get; }

		public bool _debug;
		private List<IValueContainerBase> _affectees = new List<IValueContainerBase>();
		private List<IValueContainerBase> _affectors = new List<IValueContainerBase>();
		[SerializeField]
		private ValueOperator _valueOp = ValueOperator.Add;
		/// <summary>
		/// These bool fields are paired with EditorButton attributes naming CheckValidation and
		/// Reset; their values are not read in this code.
		/// </summary>
		[EditorButton("CheckValidation")]
		public bool checkValidation;
		[EditorButton("Reset")]
		public bool reset;
		private Dictionary<IValueContainerBase, ValueTimer> mTimers = new Dictionary<IValueContainerBase, ValueTimer>();
		private bool mDirty, mUpdating;

		// ValueContainerBase
		public List<IValueContainerBase> affectees { get { return this._affectees; } }
		public List<IValueContainerBase> affectors { get { return this._affectors; } }

		public bool isAffectee { get; set; }
		/// <summary>
		/// Read-only here, unlike the plain class; the value comes from the serialized _valueOp
		/// field.
		/// </summary>
		public ValueOperator valueOp { get { return this._valueOp; } }
		public Dictionary<IValueContainerBase, ValueTimer> timers { get { return this.mTimers; } }
		public bool debug => this._debug && AppManager.debugMode;
		/// <summary>
		/// Includes the Unity object name so log lines tell instances apart.
		/// </summary>
		public string debugName => this.GetType().ToString() + "(" + this.name + ")";
		public virtual bool resetOnDeserializing { get { return true; } }

		public virtual bool dirty
		{
			get
			{
				return this.mDirty;
			}

			set
			{
				if (this.mDirty == value)
					return;
				if (this.debug) LogMon.Log($"<color=#00ff00>{this.debugName}.set_dirty : dirty ({value})</color>");
				this.mDirty = value;
				if (this.mDirty)
					for (int i = 0; i < this.affectees.Count; ++i)
						this.affectees[i].dirty = true;
			}
		}
		public IValueContainerBase applyingAffector { get; set; }
		public bool updating { get { return this.mUpdating; } set { this.mUpdating = value; } }

		/// <summary>
		/// The enum-typed subclass implements these by mapping the position to a TEnum.
		/// </summary>
		public abstract bool HasValue(int enumIndex);
		public abstract float GetValue(int enumIndex);
		public abstract void SetValue(int enumIndex, float value);

		public Type objectType { get { return typeof(float); } }
		public virtual float NewObject() { return 0; }
		public object GetObjectByIndex(int index)
		{
			return GetValue(index);
		}
		public void SetObjectByIndex(int index, object value)
		{
			this.SetValue(index, (float) value);
		}
		protected virtual void Awake() { }
		protected virtual void Update()
		{
			if (Application.isPlaying && this.dirty)
				this.UpdateValues();
		}
		protected virtual void OnDestroy()
		{
			this.ClearAffectees();
			this.ClearAffectors();
		}

		public void CheckValidation()
		{
			ValueContainerExtension.CheckValidation(this);
		}
		public virtual void Reset()
		{
			if (this.debug) LogMon.Log($"<color=#00ff00>{this.debugName}.Reset() : </color>");
			for (int i = 0; i < this.enumValues.Length; ++i)
			{
				if (this.HasValue(i))
					SetValue(i, 0);
			}
		}
		public virtual void OnApplyValues(IValueContainerBase affector)
		{
		}

		[OnDeserializing]
		private void Deserializing(StreamingContext context)
		{
			this.OnDeserializing();
		}
		public virtual void OnDeserializing()
		{
			if (this.resetOnDeserializing)
				this.Reset();
		}
		[OnDeserialized]
		private void Deserialized(StreamingContext context)
		{
			this.OnDeserialized();
		}
		public virtual void OnDeserialized()
		{
			this.dirty = true;
			this.UpdateValues();
		}
	}

	public abstract class ValueContainerEnum_M<TEnum> : ValueContainerBase_M, IValueContainerEnum<TEnum> where TEnum : struct, IComparable, IConvertible, IFormattable
	{
		public override Type enumType { get { return typeof(TEnum); } }
		public override Array enumValues { get { return enumInfo.valueArray; } }
		public override string[] enumNames { get { return enumInfo.nameArray; } }
		public override Dictionary<string, int> enumNameIndexes { get { return enumInfo.nameToIndex; } }

		/// <summary>
		/// One copy per TEnum, shared by all components of that enum type.
		/// </summary>
		public static EnumTypeInfo<TEnum> enumInfo = new EnumTypeInfo<TEnum>();

		public abstract EnumDelegates<object, float, TEnum> delegates { get; }

		// IValueContainerEnum<TEnum>
		public virtual bool HasValue(TEnum enumValue) { return this.delegates.HasValue(this, enumValue); }
		/// <summary>
		/// Each index overload routes through the virtual TEnum overload, so overriding the typed
		/// member changes both paths.
		/// </summary>
		public override bool HasValue(int enumIndex) { return this.HasValue(enumInfo.indexToValue[enumIndex]); }
		public virtual float GetValue(TEnum enumValue) { return this.delegates.GetValue(this, enumValue); }
		public override float GetValue(int enumIndex) { return this.GetValue(enumInfo.indexToValue[enumIndex]); }
		public virtual void SetValue(TEnum enumValue, float value) { this.delegates.SetValue(this, enumValue, value); }
		public override void SetValue(int enumIndex, float value) { this.SetValue(enumInfo.indexToValue[enumIndex], value); }
		public float AddValue(TEnum enumValue, float delta)
		{
			var currentValue = this.GetValue(enumValue) + delta;
			this.SetValue(enumValue, currentValue);
			return this.GetValue(enumValue);
		}
		public float AddValue(int enumIndex, float delta) { return this.AddValue(enumInfo.indexToValue[enumIndex], delta); }
	}
}
