/*
 * Links value containers into a graph in which affectors feed numbers into affectees, and
 * recomputes affectees on demand. AffectsTo and UnAffectsTo keep both sides' lists in step and can
 * attach a ValueTimer that drops the links when it completes. Writes mark a container dirty.
 * UpdateValues resets a dirty container, pulls each affector up to date recursively and folds its
 * values in through ApplyValues and CalculateValue. ToJSON and FromJSON map values to and from
 * their enum names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen.Reflection;

namespace NorneFen.GDK
{
	public static class ValueContainerExtension
	{
		public static void DebugExist(this IValueContainerBase container)
		{
		}

		public static void DebugUpdateValues(this IValueContainerBase container)
		{
		}

		public static void DebugGet(this IValueContainerBase container)
		{
		}

		public static void DebugSet(this IValueContainerBase container)
		{
		}

		public static void DebugAddAffector(this IValueContainerBase container)
		{
		}

		public static void DebugRemoveAffector(this IValueContainerBase container)
		{
		}

		public static void DebugAddAffectee(this IValueContainerBase container)
		{
		}

		public static void DebugRemoveAffectee(this IValueContainerBase container)
		{
		}

		/// <summary>
		/// Combines one value pair. For example, AddMultiplied with 10 and 0.2 gives 10 * 1.2 = 12.
		/// Dividing by zero logs and yields 0. Any operator without a case, such as None, logs and
		/// returns value1 unchanged.
		/// </summary>
		public static float CalculateValue(float value1, ValueOperator op, float value2)
		{
			switch (op)
			{
				case (ValueOperator.Add):
					return value1 + value2;

				case (ValueOperator.Substract):
					return value1 - value2;

				case (ValueOperator.Multiply):
					return value1 * value2;

				case (ValueOperator.AddMultiplied):
					return value1 * (1f + value2);

				case (ValueOperator.Divide):
					if (value2 == 0f)
					{
						LogMon.LogError("ValueContainerExtension.CalucateValue() error : can't Divide by zero !!!");
						return 0f;
					}
					return value1 / value2;
			}

			LogMon.LogError("ValueContainerExtension.CalculateValue() error : operator is 'None' !!!");
			return value1;
		}

		/// <summary>
		/// When called from a property, dataName defaults to that member's name. It returns false,
		/// without marking dirty, when CheckUpdateData rejects the write.
		/// </summary>
		public static bool UpdateValue(this IValueContainerBase container, ref float variable, float value, [System.Runtime.CompilerServices.CallerMemberName] string dataName = "", bool makeDirty = true)
		{
			if (!container.CheckUpdateData(dataName, ref variable, value))
				return false;

			// Writes made while UpdateValues is recomputing this container don't re-mark it dirty,
			// which would otherwise force a second pass.
			if (makeDirty && !container.updating)
				container.dirty = true;

			return true;
		}

		public static void _AddAffector(this IValueContainerBase container, IValueContainerBase affector)
		{
			if (container.affectors.Contains(affector))
				return;

			if (container.debug)
				container.DebugAddAffector();

			container.affectors.Add(affector);
			// isAffectee is not cleared when affectors are removed, so UpdateValues still resets
			// the container once its last affector is gone.
			container.isAffectee = true;
		}

		public static void _RemoveAffector(this IValueContainerBase container, IValueContainerBase affector)
		{
			if (container.debug)
				container.DebugRemoveAffector();

			container.affectors.Remove(affector);
		}

		public static void _AddAffectee(this IValueContainerBase container, IValueContainerBase affectee)
		{
			if (container.affectees.Contains(affectee))
				return;

			if (container.debug)
				container.DebugAddAffectee();

			container.affectees.Add(affectee);
		}

		/// <summary>
		/// Any pending duration timer for this affectee is stopped and dropped from the map along
		/// with the link.
		/// </summary>
		public static void _RemoveAffectee(this IValueContainerBase container, IValueContainerBase affectee)
		{
			if (container.debug)
				container.DebugRemoveAffectee();

			ValueTimer oldTimer = null;
			container.timers.TryGetValue(affectee, out oldTimer);
			if (oldTimer != null && TimerManager.instance)
				TimerManager.instance.RemoveTimer(oldTimer);

			container.timers.Remove(affectee);
			container.affectees.Remove(affectee);
		}

		public static bool IsAffector(this IValueContainerBase affectee, IValueContainerBase affector)
		{
			return affectee != null && affectee.affectors != null && affectee.affectors.Contains(affector);
		}

		public static ValueTimer AffectsTo(this IValueContainerBase container, IValueContainerBase affectee)
		{
			return container.AffectsTo(affectee, 0f);
		}

		public static ValueTimer AffectsTo(this IValueContainerBase container, IValueContainerBase affectee, float duration)
		{
			return container.AffectsTo(affectee, duration, null);
		}

		/// <summary>
		/// Links both directions, replaces any earlier timer kept for the same affectee and marks
		/// the affectee dirty so its next UpdateValues recomputes. With duration &lt;= 0 no timer
		/// is started, and the passed timer, or null, is returned as is.
		/// </summary>
		public static ValueTimer AffectsTo(this IValueContainerBase container, IValueContainerBase affectee, float duration, ValueTimer timer)
		{
			if (container.debug)
				LogMon.Log($"<color=#00ff00>{container.debugName}.AffectsTo () : Cotnainer ({container.debugName}), Affectee ({affectee.debugName})</color>", container as UnityEngine.Object);

			if (affectee.debug)
				LogMon.Log($"<color=#00ff00>{container.debugName}.AffectsTo () : Affectee ({affectee.debugName}), Cotnainer ({container.debugName})</color>", affectee as UnityEngine.Object);

			container._AddAffectee(affectee);
			affectee._AddAffector(container);

			ValueTimer preTimer = null;
			container.timers.TryGetValue(affectee, out preTimer);
			if (preTimer != null)
			{
				TimerManager.instance.RemoveTimer(preTimer);
				container.timers.Remove(affectee);
			}
			
			// For example, duration 5 gives a timer starting at 5, ending at 0 and moving -1 per
			// second. When it completes, ValueTimer.OnComplete clears all of this container's
			// affectees, not only this one.
			if (duration > 0f)
			{
				if (timer == null)
					timer = new ValueTimer();

				if (string.IsNullOrEmpty(timer.timerName))
					timer.timerName = timer.GetType().ToString();

				timer.debug = true;

				timer.valueContainer = container;
				timer.startValue = duration;
				timer.endValue = 0;
				timer.valuePerSecond = -1;
				timer.timeScale = 1f;

				container.timers.Add(affectee, timer);
				timer.Play(true);
			}

			affectee.dirty = true;

			return timer;
		}

		/// <summary>
		/// Undoes AffectsTo: it stops that affectee's timer, removes both links and marks the
		/// affectee dirty so it recomputes without this container.
		/// </summary>
		public static void UnAffectsTo(this IValueContainerBase container, IValueContainerBase affectee)
		{
			if (container.debug)
				LogMon.Log($"<color=#00ff00>{container.debugName}.AffectsTo () : Cotnainer ({container.debugName}), Affectee ({affectee.debugName})</color>", container as UnityEngine.Object);

			if (affectee.debug)
				LogMon.Log($"<color=#00ff00>{container.debugName}.AffectsTo () : Affectee ({affectee.debugName}), Cotnainer ({container.debugName})</color>", affectee as UnityEngine.Object);

			container._RemoveAffectee(affectee);
			affectee._RemoveAffector(container);
			affectee.dirty = true;
		}

		/// <summary>
		/// Each affectee loses this container as an affector and is marked dirty. The list is
		/// emptied after the loop so the loop's indexes stay valid.
		/// </summary>
		public static void ClearAffectees(this IValueContainerBase container)
		{
			if (container.affectees.Count == 0)
				return;

			for (int i = 0; i < container.affectees.Count; i++)
			{
				var affectee = container.affectees[i];
				if (affectee == null)
					continue;

				affectee._RemoveAffector(container);
				affectee.dirty = true;
			}

			container.dirty = true;
			container.affectees.Clear();
		}

		/// <summary>
		/// _RemoveAffectee edits the affector's affectee list, not this container's affectors, so
		/// this loop can walk the list and clear it afterwards.
		/// </summary>
		public static void ClearAffectors(this IValueContainerBase container)
		{
			if (container.affectors.Count == 0)
				return;

			for (int i = 0; i < container.affectors.Count; i++)
			{
				var affector = container.affectors[i];
				if (affector == null)
					continue;

				affector._RemoveAffectee(container);
			}

			container.affectors.Clear();
		}

		public static void SetDirtyAffectees(this IValueContainerBase container)
		{
			for (int i = 0; i < container.affectees.Count; i++)
			{
				var child = container.affectees[i];
				if (child == null)
					continue;

				child.dirty = true;
			}
		}

		public static void UpdateAffectees(this IValueContainerBase container, bool force = false)
		{
			for (int i = 0; i < container.affectees.Count; i++)
			{
				var affectee = container.affectees[i];
				if (affectee == null)
					continue;

				affectee.UpdateValues(force);
			}
		}

		/// <summary>
		/// Affector order matters when operators are mixed. With a base of 10, an Add 5 affector
		/// followed by a Multiply 2 affector gives 30, while the reverse order gives 25.
		/// </summary>
		public static void UpdateValues(this IValueContainerBase container, bool force = false)
		{
			if (container.debug)
				container.DebugUpdateValues();

			container.updating = true;

			// A container with no affectors falls back to its reset state if it was ever an
			// affectee. Its affectees are then marked dirty and UpdateData runs only when the
			// value actually reverted, meaning it was dirty or forced.
			if (container.affectors.Count == 0)
			{
				bool reverted = container.isAffectee && (container.dirty || force);
				if (container.isAffectee)
					container.Reset();

				container.dirty = false;
				container.updating = false;
				if (reverted)
				{
					container.SetDirtyAffectees();
					container.UpdateData();
				}
				return;
			}

			if (container.dirty == false && force == false)
			{
				container.updating = false;
				return;
			}

			// dirty is cleared before the loop, and updating stays true until the loop ends, so
			// values written by ApplyValues don't mark this container dirty again.
			container.Reset();
			container.dirty = false;
			for (int i = 0; i < container.affectors.Count; i++)
			{
				var affector = container.affectors[i];
				if (affector == null)
					continue;

				// Each affector is brought up to date first, without passing force, so the chain
				// is evaluated from its sources down.
				affector.UpdateValues();
				container.ApplyValues(affector);
			}

			container.updating = false;
			container.UpdateData();
		}

		/// <summary>
		/// Walks depth-first, downward through affectees when reverse is true and upward through
		/// affectors otherwise. It logs and returns false as soon as parent is reached.
		/// </summary>
		public static bool CheckRecursion(this IValueContainerBase container, IValueContainerBase parent, bool reverse)
		{
			if (reverse)
			{
				for (int i = 0; i < container.affectees.Count; i++)
				{
					var affectee = container.affectees[i];
					if (affectee == null)
						continue;

					if (affectee == parent)
					{
						LogMon.LogException(new System.Exception($"IValueContainerBase.Update() exception : infinite recursion detected '{container.GetType().ToString()}', '{parent.GetType().ToString()}' !!!"));
						return false;
					}

					if (affectee.CheckRecursion(parent, reverse) == false)
						return false;
				}
			}
			else
			{
				for (int i = 0; i < container.affectors.Count; i++)
				{
					var affector = container.affectors[i];
					if (affector == null)
						continue;

					if (affector == parent)
					{
						LogMon.LogException(new System.Exception($"IValueContainerBase.Update() exception : infinite recursion detected '{container.GetType().ToString()}', '{parent.GetType().ToString()}' !!!"));
						return false;
					}

					if (affector.CheckRecursion(parent, reverse) == false)
						return false;
				}
			}
			
			return true;
		}

		public static void CheckValidation(IValueContainerBase container)
		{
		}

		public static System.Collections.Generic.Dictionary<string, object> ToJSON(this IValueContainerBase container)
		{
			var dict = new System.Collections.Generic.Dictionary<string, object>();

			// Only indexes that HasValue reports are written, keyed by their enum name.
			for (int i = 0; i < container.enumNames.Length; i++) 
			{
				if (container.HasValue(i))
					dict.Add(container.enumNames[i], container.GetValue(i));
			}

			return dict;
		}

		/// <summary>
		/// Unknown keys are skipped and make the result false, while the other keys are still set.
		/// Each value is converted to float, so numbers such as doubles or longs are accepted.
		/// </summary>
		public static bool FromJSON(this IValueContainerBase container, Dictionary<string, object> dict)
		{
			bool result = true;
			container.OnDeserializing();
			foreach (var pair in dict)
			{
				int intKey;
				if (container.enumNameIndexes.TryGetValue(pair.Key, out intKey) == false)
				{
					result = false;
					continue;
				}
				container.SetValue(intKey, (Single)Convert.ChangeType(pair.Value, typeof(Single)));
			}
			container.OnDeserialized();
			return result;
		}

		/// <summary>
		/// Nothing changes if the enum types differ. For each index both sides hold, the affector
		/// value is first scaled and shifted, so 4 with scale 0.5 and delta 1 becomes 3. That value
		/// either replaces the container's value or is combined using the affector's valueOp.
		/// </summary>
		public static void ApplyValues(this IValueContainerBase container, IValueContainerBase affector, bool replaceValue = false, float affectorScale = 1f, float affectorDelta = 0f)
		{
			if (affector.enumType != container.enumType)
			{
				LogMon.LogError($"{nameof(IValueContainerBase)}.{nameof(ApplyValues)}() error : affectee ({container.enumType}) / affector ({affector.enumType}) different types !!!");
				return;
			}

			// This only logs. The loop still runs, and CalculateValue then logs again and keeps
			// each container value.
			if (replaceValue == false && affector.valueOp == ValueOperator.None)
			{
				LogMon.LogError($"{nameof(IValueContainerBase)}.{nameof(ApplyValues)}() error : affectee ({container.GetType()}) / affector ({affector.GetType()}), affector.valueOp is None !!!");
			}

			if (container.debug)
				LogMon.Log($"<color=#00ff00>{container.debugName}.ApplyValues () : Cotnainer ({container.debugName}), Affectee ({affector.debugName})</color>", container as UnityEngine.Object);

			// Set only for the length of this call, so that SetValue or OnApplyValues can see
			// which affector is being applied.
			container.applyingAffector = affector;

			for (int i = 0; i < container.enumValues.Length; i++)
			{
				if (container.HasValue(i) == false || affector.HasValue(i) == false)
					continue;

				var affectorValue = affector.GetValue(i) * affectorScale + affectorDelta;

				if (replaceValue)
				{
					container.SetValue(i, affectorValue);
				}
				else
				{
					var containerValue = container.GetValue(i);
					container.SetValue(i, ValueContainerExtension.CalculateValue(containerValue, affector.valueOp, affectorValue));
				}
			}

			for (int i = 0; i < container.affectees.Count; i++)
			{
				var affectee = container.affectees[i];
				if (affectee == null)
					continue;

				affectee.dirty = true;
			}

			container.OnApplyValues(affector);
			container.applyingAffector = null;
		}

		/// <summary>
		/// Subtracts scaled values on shared indexes, so 10 minus 4 at scale 0.5 gives 8. Affectees
		/// are marked dirty, but OnApplyValues is not called.
		/// </summary>
		public static void SubtractValues(this IValueContainerBase container, IValueContainerBase subtract, float subtractScale = 1f)
		{
			if (subtract.enumType != container.enumType)
			{
				LogMon.LogException(new Exception($"IValueContainerBase.ApplyValues() exception : affectee '{container.enumType}' / subtract '{subtract.enumType}' different types !!!"));
				return;
			}

			for (int i = 0; i < container.enumValues.Length; i++)
			{
				if (container.HasValue(i) == false || subtract.HasValue(i) == false)
					continue;

				var c_Value = container.GetValue(i);
				container.SetValue(i, c_Value - subtract.GetValue(i) * subtractScale);
			}

			for (int i = 0; i < container.affectees.Count; i++)
			{
				var affectee = container.affectees[i];
				if (affectee == null)
					continue;

				affectee.dirty = true;
			}
		}

		/// <summary>
		/// Only indexes that HasValue reports are checked, and only an exact 0 counts as empty.
		/// </summary>
		public static bool HasAnyValues(this IValueContainerBase container)
		{
			for (int i = 0; i < container.enumValues.Length; i++)
			{
				if (container.HasValue(i) == false)
					continue;

				var value = container.GetValue(i);
				if (value != 0f)
					return true;
			}

			return false;
		}

		public static int CountNonZeroValues(this IValueContainerBase container)
		{
			var count = 0;
			for (int i = 0; i < container.enumValues.Length; i++)
			{
				if (container.HasValue(i) == false)
					continue;

				var value = container.GetValue(i);
				if (value != 0f)
					count++;
			}

			return count;
		}
	}

	[Serializable]
	public class ValueTimer : Timer
	{
		public IValueContainerBase valueContainer;
		public ISignal signal;

		public bool removeOnComplete = true;

		public ValueTimer() : base()
		{
		}

		/// <summary>
		/// Clears every affectee of the owning container, removes itself from TimerManager if
		/// removeOnComplete is set, then detaches its signal.
		/// </summary>
		protected override void OnComplete()
		{
			base.OnComplete();

			if (this.valueContainer != null)
				this.valueContainer.ClearAffectees();

			if (this.removeOnComplete && TimerManager.instance)
				TimerManager.instance.RemoveTimer(this);
			
			if (this.signal != null)
				this.signal.RemoveFromSignals();
		}
	}
}
