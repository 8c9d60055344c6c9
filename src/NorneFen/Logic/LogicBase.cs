using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;

namespace NorneFen.Logic
{
	// -----------------------------------
	// LogicBase
	// -----------------------------------
	/// <summary>
	/// A logic that is entered and left as a whole. A parent status logic enters its sub-logics
	/// when it enters their status and leaves them when it leaves it; while a logic is processing
	/// its parent waits for it.
	/// </summary>
	public abstract class LogicBase : DataContainer
	{
		#region Static

		/// <summary>
		/// When set, every enter and leave keeps the call stack that caused it (enteredFrom,
		/// leavedFrom).
		/// </summary>
		public static bool debugTrace;

		/// <summary>
		/// Raised by every status logic on each status change, with the names of the old and new
		/// status.
		/// </summary>
		public static EventDelegates3<LogicBase, string, string> onChangeAllStatus = new EventDelegates3<LogicBase, string, string>();

		/// <summary>
		/// Shared builder for the debug logs; logics run on the main thread only.
		/// </summary>
		protected static StringBuilder sb = new StringBuilder();

		static Dictionary<Type, Dictionary<string, MethodInfo>> sMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		#endregion

		#region Properties

		public bool debug;

		/// <summary>
		/// The logic that runs in place of this one; enter and leave are forwarded to it.
		/// </summary>
		[NonSerialized]
		public LogicBase replacement;

		/// <summary>
		/// The status logic that registered this one as a sub-logic.
		/// </summary>
		[NonSerialized]
		public LogicBase parentLogic;

		public EventDelegates1<LogicBase> onEnterLogic = new EventDelegates1<LogicBase>();
		public EventDelegates1<LogicBase> onLeaveLogic = new EventDelegates1<LogicBase>();

		/// <summary>
		/// Set between EnterLogic and LeaveLogic; a parent status logic clears it when it registers
		/// the logic as a sub-logic.
		/// </summary>
		[NonSerialized]
		internal bool mActive;

		public bool isActive
		{
			get { return mActive; }
		}

		/// <summary>
		/// A plain logic keeps its parent waiting for as long as it is active.
		/// </summary>
		public virtual bool isProcessing
		{
			get { return mActive; }
		}

		/// <summary>
		/// Call stack of the last enter, kept only while debugTrace is on.
		/// </summary>
		public StackFrame[] enteredFrom { get; private set; }

		/// <summary>
		/// Call stack of the last leave, kept only while debugTrace is on.
		/// </summary>
		public StackFrame[] leavedFrom { get; private set; }

		#endregion

		#region MonoBehaviour

		protected virtual void Awake()
		{
			mActive = false;
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		#endregion

		#region Methods

		public virtual void EnterLogic()
		{
			if (replacement)
			{
				replacement.EnterLogic();
				return;
			}

			if (mActive)
				return;

			if (debugTrace)
				enteredFrom = new StackTrace(1, true).GetFrames();

			if (debug)
			{
				sb.Length = 0;
				LogMon.Log(sb.Append("EnterLogic (").Append(GetType().Name).Append(")").ToString(), this);
			}

			mActive = true;
			OnEnterLogic();
			onEnterLogic.Invoke(this);
		}

		public virtual void LeaveLogic()
		{
			if (replacement)
			{
				replacement.LeaveLogic();
				return;
			}

			if (!mActive)
				return;

			if (debugTrace)
				leavedFrom = new StackTrace(1, true).GetFrames();

			if (debug)
			{
				sb.Length = 0;
				LogMon.Log(sb.Append("LeaveLogic (").Append(GetType().Name).Append(")").ToString(), this);
			}

			mActive = false;
			OnLeaveLogic();
			onLeaveLogic.Invoke(this);
		}

		/// <summary>
		/// Called on a sub-logic after its parent left the status it belongs to; it stays inactive
		/// until the parent enters that status again.
		/// </summary>
		public virtual void LeaveParentStatus()
		{
			mActive = false;
		}

		public virtual void OnEnterLogic()
		{
		}

		public virtual void OnLeaveLogic()
		{
		}

		public virtual void SetReplacement(LogicBase replacement)
		{
			this.replacement = replacement;
		}

		/// <summary>
		/// Calls the target's method of that name that takes no arguments, private or inherited
		/// ones too, and returns what it returns; null when there is no such method. An exception
		/// thrown by the method reaches the caller as it would from a direct call.
		/// </summary>
		protected static object InvokeMethod(object target, string methodName)
		{
			if (target == null || string.IsNullOrEmpty(methodName))
				return null;

			var method = FindMethod(target.GetType(), methodName);
			if (method == null)
				return null;

			try
			{
				return method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				return null;
			}
		}

		protected static void InvokeChageAllStatus(LogicBase logic, string prevStatus, string nextStatus)
		{
			onChangeAllStatus.Invoke(logic, prevStatus, nextStatus);
		}

		static MethodInfo FindMethod(Type type, string methodName)
		{
			Dictionary<string, MethodInfo> methods;
			if (!sMethods.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo>();
				sMethods.Add(type, methods);
			}

			MethodInfo method;
			if (methods.TryGetValue(methodName, out method))
				return method;

			// The most derived declaration wins; an override is invoked through the virtual call
			// anyway.
			for (var t = type; method == null && t != null; t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == methodName && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
					{
						method = m;
						break;
					}
				}
			}

			methods.Add(methodName, method);
			return method;
		}

		#endregion
	}
}
