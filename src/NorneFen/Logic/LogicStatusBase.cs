/*
 * Turns an enum type T into a state machine on top of StatusLogic. Each enum value is a status;
 * entering or leaving it runs reflected OnEnter{Name}, OnLeave{Name} and Process{Name} methods,
 * stops or starts the sub-logics registered for it, and notifies its subscribers. EnterStatus
 * drives a transition, and CheckStatus, once nothing in the current status is still processing,
 * either advances in enum order through GoNextStatus or ends with LeaveLogic back to the first
 * value, which Awake requires to be named None. When replacement is set, the registration and
 * transition methods forward to it. A static list per closed type T holds enabled instances,
 * newest last.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace NorneFen.Logic
{
    // -----------------------------------
    // LogicStatusBase
    // -----------------------------------
	public abstract class LogicStatusBase<T> : StatusLogic where T : struct, IComparable, IConvertible, IFormattable
	{
		
		protected LogicStatusBase()
		{
			
		}
		
		// -----------------------------------------------
		//
		//
		// Properties
		//
		//
		// -----------------------------------------------
		public static List<LogicStatusBase<T>> instances
		{
			get { return mInstances; }
		}
		/// <summary>
		/// Returns the most recently added instance, or null when none is registered.
		/// </summary>
		public static LogicStatusBase<T> instance
		{
			get
			{
				if (mInstances.Count > 0)
					return mInstances[mInstances.Count - 1];
				else
					return null;
				
			}
		}
		
		public override string[] statusNames
		{
			get { return enumInfo.nameArray; }
		}
		public override int		statusIndex
		{
			get{ return mStatusIndex; }
		}
		public T				status
		{
			get{ return mStatus; }
			set
			{
				// Assigning the current value is a no-op, so no change events fire.
				if(IsSameStatus(mStatus, value))
					return;
				
				var prevStatus = mStatus;
				mStatus = value;
				mStatusIndex = GetStatusIndex(mStatus);
                // The subscriber list is swapped here, so Update sends OnUpdateStatus only to
                // subscribers of the new status.
                mCurrentSubscribers = mStatusSubscribers[value];
				// Listeners hear the change in three forms and in this order: enum values through
				// onChangeStatus, indices through CallChangeStatus, and names through
				// InvokeChageAllStatus.
				onChangeStatus.Invoke(prevStatus, mStatus);
				CallChangeStatus(GetStatusIndex(prevStatus), mStatusIndex);
                InvokeChageAllStatus(this, enumInfo.valueToName[prevStatus], enumInfo.valueToName[mStatus]);
			}
		}
		
		/// <summary>
		/// Only EnterStatus records this, so LeaveLogic and direct assignments to status leave it
		/// unchanged.
		/// </summary>
		public T				prevStatus
		{
			get { return mPrevStatus; }
		}
		
		/// <summary>
		/// Counts the Process{Name} coroutines that ProcessStatus is running; each one adds one on
		/// start and removes one when it ends.
		/// </summary>
		public bool				isProcessingStatus
		{
			get { return mProcessingStatus > 0; }
		}
		
		public Dictionary<T, List<LogicBase>> subLogics
		{
			get { return mSubLogics; }
		}
		
        
        // -----------------------------------------------
        //
		//
		// Overrides
		//
		//
		// -----------------------------------------------
        //
        // Logic에 우선해서 isProcessingStatus가 체크되도록 바꿈
        //
        public override bool		isProcessing
		{
			// Also reports true while any sub-logic of the current status is processing; with no
			// current list only the base flag and running status coroutines count.
			get
			{
                if(base.isProcessing || isProcessingStatus)
					return true;
				//
				// 현재 상태에 속한 logic들이 모두 처리 완료되어야 함
				//
				if(mCurrentSubLogics != null)
				{
					for(int i = 0; i < mCurrentSubLogics.Count; i++)
					{
						var subLogic = mCurrentSubLogics[i];
						if(subLogic.isProcessing)
							return true;
					}
				}
				
				return false;
			}
		}
		
		public override bool HasStatus()
		{
			return true;
		}
		
		public override int	StatusCount()
		{
			return enumInfo.valueArray == null ? 0 : enumInfo.valueArray.Length;
		}
		
		/// <summary>
		/// Converts the index through the enum info; after Awake every value has a list, so
		/// statuses without sub-logics yield an empty list.
		/// </summary>
		public override void GetSubLogics(int i, out string statusName, out List<LogicBase> subLogics)
		{
			statusName 	= enumInfo.indexToName[i];
			var status 	= GetStatusEnum(i);
			if(mSubLogics.ContainsKey(status))
				subLogics 	= mSubLogics[status];
			else 
				subLogics 	= null;
		}
		
		public override string GetCurrentStatus()
		{
			return enumInfo.valueToName[mStatus];
		}

		// -----------------------------------------------
		//
		//
		// MonoBehaviour Overrides
		//
		//
		// -----------------------------------------------

		protected override void Awake()
		{
			base.Awake();
			if(!mInstances.Contains(this))
				mInstances.Add(this);
			//
			// first status should be '0 : None'
			//
			if(!typeof(T).IsEnum)
				throw new Exception(GetType().ToString() + " has not enumerator type !!!");
			
			// Every logic starts at index 0, and the check below requires that value to be named
			// None.
			mStatusIndex 	= 0;
			mStatus			= (T)enumInfo.valueArray.GetValue(mStatusIndex);
			
			if(enumInfo.indexToName[0] != "None")
				throw new Exception(GetType().ToString() + " must have enumerator starting with 'None' !!!");
			
			//
			// Prepare Named Events
			//
			for(int i = 0; i < enumInfo.valueArray.Length; i++)
			{
                // For each value this prepares an empty sub-logic list, an empty subscriber list
                // and three method names; for a value named Load these are OnEnterLoad,
                // OnLeaveLoad and ProcessLoad.
                var value 	= (T)enumInfo.valueArray.GetValue(i);
				var name 	= enumInfo.valueToName[value];
                //
				// DelegateName StatusActions
				//
                mSubLogics.Add(value, new List<LogicBase>());
                
                mStatusSubscribers.Add(value, new List<ILogicStatusSubscriber<T>>());
                
				// OnEnterStatus{Name} Action
				sb.Length = 0;
                mEnterFunctionNames.Add(value, sb.Append("OnEnter").Append(name).ToString_GC());

				// OnLeaveStatus{Name} Action
				sb.Length = 0;
				mLeaveFunctionNames.Add(value, sb.Append("OnLeave").Append(name).ToString_GC());

				// Process{Name} IEnumerator
				sb.Length = 0;
				mProcessFunctionNames.Add(value, sb.Append("Process").Append(name).ToString_GC());
			}
		}
		
		/// <summary>
		/// Re-enabling appends the instance again at the end of the list, so it becomes the one
		/// returned by instance; OnDisable takes it out.
		/// </summary>
		protected virtual void OnEnable()
		{
			if(!mInstances.Contains(this))
				mInstances.Add(this);
		}
        
        protected virtual void OnDisable()
        {
            mInstances.Remove(this);
        }
		
		protected override void Update() 
		{
			if(!Application.isPlaying)
				return;
			
			base.Update();
			
			// 서브 로직 상태에 관계 없이 현재 상태에 대해서 항상 처리
            // ex. LogicResultNetStatus<NetHTTP.Status>
			if(isActive && (mCurrentSubscribers != null))
			{
                for(int i = 0; i < mCurrentSubscribers.Count; i++)
				{
                    mCurrentSubscribers[i].OnUpdateStatus(status);
				}
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			mInstances.Remove(this);
		}
		
		// -----------------------------------------------
		//
		//
		// Methods
		//
		//
		// -----------------------------------------------
		public void RegisterSubLogic(T status, LogicBase logic)
        {
            // mCurrentSubLogics refers to this same list, so a logic added to the status that is
            // already current counts in processing checks and is left on exit. EnterLogic is only
            // called for it the next time that status is entered.
            if(replacement)
                replacement.RegisterSubLogic(status, logic);
            else
            {
                var subLogics = mSubLogics[status];
                subLogics.Add(logic);
                logic.parentLogic 	= this;
                logic.mActive 		= false;
            }
		}
		
        /// <summary>
        /// Duplicates are not checked, so a subscriber added twice is called twice per event;
        /// List.Remove in UnregisterSubscriber drops only the first occurrence.
        /// </summary>
        public void RegisterSubscriber(T status, ILogicStatusSubscriber<T> subscriber)
        {
            if (replacement)
                replacement.RegisterSubscriber(status, subscriber);
            else
            {
                var subscribers = mStatusSubscribers[status];
                subscribers.Add(subscriber);
            }
        }
        
        public void UnregisterSubscriber(T status, ILogicStatusSubscriber<T> subscriber)
        {
            if (replacement)
                replacement.UnregisterSubscriber(status, subscriber);
            else
            {
                var subscribers = mStatusSubscribers[status];
                subscribers.Remove(subscriber);
            }
        }
		
		//
		// 모든 서브 로직과 상태 처리가 완료됐는지 체크
		//
		public override void CheckStatus()
		{
			//
			// 현재 활성 상태가 아니면 무시
			//
			if(!isActive)
				return;
			//
			// 아직 상태를 처리 중이라면 대기
			//
			if(isProcessingStatus)
				return;
			
			//
			// 현재 상태에 속한 logic들이 모두 처리 완료되면 다음 상태로
			//
			if(mCurrentSubLogics != null)
			{
				for(int i = 0; i < mCurrentSubLogics.Count; i++)
				{
					var subLogic = mCurrentSubLogics[i];
					//
					// 처리 중인 logic 발견시 대기
					//
					if(subLogic.isProcessing)
						return;
				}
			}
			
			// Reached only when no status coroutine and no current sub-logic is running, so
			// isProcessing is true here only if the base logic still reports processing. In that
			// case the next status is entered; otherwise the logic is left and reset to None.
			if(isProcessing)
				GoNextStatus();
			else
				LeaveLogic();
		}
		
		//
		// 지정한 상태로 이동
		//
		public override void EnterStatus(int status)
		{
			// The int is a position in the enum's value order looked up through indexToValue, so
			// index 0 is None.
			var enumStatus = GetStatusEnum(status);
			EnterStatus(enumStatus);
		}
		
		public override void EnterStatus(string statusName)
		{
            if (replacement)
                replacement.EnterStatus(statusName);
            else
                EnterStatus(enumInfo.nameToValue[statusName]);
		}
		
		public virtual void EnterStatus(T status)
		{
            if (replacement)
            {
                replacement.EnterStatus(status);
                return;
            }
            
			var fromStatusName 	= enumInfo.valueToName[this.status];
			var toStatusName 	= enumInfo.valueToName[status];

			// Throws when the logic is inactive, or when the target equals the current status.
			if(!isActive)
				throw new Exception("LogicBase.EnterStatus() error : logic is not active '" + GetType().ToString() + "' !!!");
			
			if(IsSameStatus(status, this.status))
				throw new Exception("LogicBase.EnterStatus() error : tried to enter same status '" + GetType().ToString() + "." + status.ToString() + "' !!!");
			
			if(debug)
			{
				sb.Length = 0;
				LogMon.Log(sb.Append("EnterStatus (")
                             .Append(GetType().Name)
                             .Append(") : ")
                             .Append(fromStatusName)
                             .Append(" -> ")
					         .Append(toStatusName)
                             .ToString_GC()
                  , this);
			}
			
			// Recorded before any leave callback runs, so those callbacks see prevStatus as the
			// status being left.
			mPrevStatus = this.status;
			//
			// 현재 상태에 속한 로직들은 모두 종료
			//
			if(mCurrentSubLogics != null)
			{
				for(int i = 0; i < mCurrentSubLogics.Count; i++)
				{
					LogicBase subLogic = mCurrentSubLogics[i];
					subLogic.LeaveLogic();
					subLogic.LeaveParentStatus();
				}
			}
			//
			// Events : OnLeaveStatus
			//
            for (int i = 0; i < mStatusSubscribers[this.status].Count; i++)
            {
                // On leaving, subscribers hear OnLeaveStatus before the OnLeave{Name} method runs.
                // The assignment below then fires the change events through the status setter,
                // between the leave and enter callbacks.
                mStatusSubscribers[this.status][i].OnLeaveStatus(this.status);
            }
            InvokeMethod(this, mLeaveFunctionNames[this.status]);
			//
			// change status
			//
			this.status = status;
			//
			// Events : OnEnterStatus
			//
			InvokeMethod(this, mEnterFunctionNames[status]);
			//
			// 새로운 상태에 속한 로직들은 모두 시작
			//
			mCurrentSubLogics = mSubLogics.ContainsKey(this.status) ? mSubLogics[this.status] : null;
			// On entering, the OnEnter{Name} method runs before the new status's sub-logics are
			// started and before subscribers hear OnEnterStatus.
			if(mCurrentSubLogics != null)
			{
				for(int i = 0; i < mCurrentSubLogics.Count; i++)
				{
					LogicBase subLogic = mCurrentSubLogics[i];
					subLogic.EnterLogic();
				}
			}
            
            for (int i = 0; i < mStatusSubscribers[this.status].Count; i++)
            {
                mStatusSubscribers[this.status][i].OnEnterStatus(this.status);
            }
			//
			// Process
			//
			if(IsSameStatus(status, this.status))
			{
				// The guard above skips Process{Name} if a callback has already moved the logic to
				// another status. A non-null result runs inside ProcessStatus, so
				// isProcessingStatus stays true until it ends.
				var process = (IEnumerator) InvokeMethod(this, mProcessFunctionNames[status]);
				if(process != null)
					StartCoroutine(ProcessStatus(status, process));
			}
		}
		
        public virtual T GetNextStatus(T status)
        {
            if(replacement)
                return replacement.GetNextStatus(status);
            else
            {
                // The argument is only the fallback: the next status comes from mStatusIndex + 1
                // in enum order. With None, Load, Play and Play current (index 2), index 3 is past
                // the end, so Play itself comes back, and GoNextStatus treats that as the last
                // status.
                if(mStatusIndex + 1 >= enumInfo.valueArray.Length)
                    return status;
                else
                    return (T)enumInfo.valueArray.GetValue(mStatusIndex + 1);
		}
        }
        
		protected virtual IEnumerator ProcessStatus(T status, IEnumerator process)
		{
			// Steps the process by hand so it can stop when the logic is deactivated or its status
			// changes. The check runs before each yielded value is passed to Unity and again after
			// the coroutine resumes.
			mProcessingStatus++;
			
			while(process.MoveNext())
			{
				if(!isActive || !IsSameStatus(status, this.status))
				{
					if(debug)
					{
						sb.Length = 0;
						LogMon.Log(sb.Append("LogicBase.ProcessStatus() : status changed while processing coroutine (")
                               .Append(enumInfo.valueToName[status])
                               .Append(" -> ")
                               .Append(enumInfo.valueToName[this.status])
                               .Append(") '")
                               .Append("'")
                               .ToString_GC()
                          , this);
					}
					break;
				}
				
				yield return process.Current;

				if(!isActive || !IsSameStatus(status, this.status))
				{
					if(debug)
					{
						sb.Length = 0;
						LogMon.Log(sb.Append("LogicBase.ProcessStatus() : status changed while processing coroutine (")
								 .Append(enumInfo.valueToName[status])
                                 .Append(" -> ")
								 .Append(enumInfo.valueToName[this.status])
								 .Append(") '")
								 .Append("'")
								 .ToString_GC()

                            , this);
					}
					break;
				}
			}
			
			// Reached both on normal completion and after either break, so the counter is balanced
			// for every coroutine that ends this way.
			mProcessingStatus--;
		}

		//
		// Go to the next status
		//
		public override void GoNextStatus()
		{
            if (replacement)
                replacement.GoNextStatus();
            else
            {
                var nextStatus = GetNextStatus(mStatus);
                if(!IsSameStatus(nextStatus, mStatus))
                    EnterStatus(nextStatus);
                else
                {
                    // At the last status the logic leaves only when nothing is processing;
                    // otherwise it stays in that status.
                    if(!isProcessing)
                        LeaveLogic();
                }
            }
		}
		
		//
		// Status 초기화
		//
		public override void LeaveLogic()
		{
            if (replacement)
            {
                replacement.LeaveLogic();
                return;
            }
			
			// A second call on an already inactive logic returns here without firing any
			// callbacks.
			if(!mActive)
				return;
			
			if(debug)
			{
				sb.Length = 0;
				LogMon.Log(sb.Append("LeaveStatus (")
                        .Append(GetType().Name)
                        .Append(") : ")
                        .Append(status)
                        .Append(" -> ")
                        .Append(enumInfo.indexToName[0])
                        .ToString_GC()
                        , this);
			}
			
			//
			// 현재 상태에 속한 로직들은 모두 종료
			//
			if(mCurrentSubLogics != null)
			{
				for(int i = 0; i < mCurrentSubLogics.Count; i++)
				{
					LogicBase subLogic = mCurrentSubLogics[i];
					subLogic.LeaveLogic();
					subLogic.LeaveParentStatus();
				}
			}
            
            for (int i = 0; i < mStatusSubscribers[status].Count; i++)
            {
                mStatusSubscribers[status][i].OnLeaveStatus(status);
            }
			//
			// Events : OnLeaveStatus
			//
			InvokeMethod(this, mLeaveFunctionNames[status]);
			// Resets to the first value, None, through the setter so change events fire;
			// mPrevStatus is not updated, and base.LeaveLogic runs only after all leave callbacks.
			status = (T)enumInfo.valueArray.GetValue(0);

			base.LeaveLogic();
		}
		
		public T GetStatusEnum(int status)
		{
			return enumInfo.indexToValue[status];
		}
		
		public int GetStatusIndex(T status)
		{
			return enumInfo.valueToIndex[status];
		}
		
		/// <summary>
		/// Equality rests on GetHashCode of the two values; every same-status check in this class
		/// goes through this method, so an override changes them all.
		/// </summary>
		public virtual bool IsSameStatus(T status1, T status2)
		{
			return status1.GetHashCode() == status2.GetHashCode();
		}
		
		//----------------------------------------------------------------------
		public override void SetReplacement(LogicBase replacement)
		{
            // Replacing with self is logged and ignored, since each forwarding method would then
            // call itself without end.
            if (replacement == this)
            {
                LogMon.LogException(new Exception("LogicStatusBase<>.SetReplacement() error : tried to replace with self '"
                                                  + name + "' !!!"), this);
                return;
            }
            
			base.SetReplacement(replacement);
            // The typed field is null when the replacement is not a LogicStatusBase of the same T,
            // so these forwarding checks are then off even though the base class holds the
            // replacement.
            this.replacement 	= replacement as LogicStatusBase<T>;
		}

		// -----------------------------------------------
		//
		//
		// Data
		//
		//
		// -----------------------------------------------
        
		public static EnumTypeInfo<T> enumInfo = new EnumTypeInfo<T>();
        
		// for fast access
		static List<LogicStatusBase<T>> mInstances = new List<LogicStatusBase<T>>();
        public LogicStatusBase<T> replacement;

		int 					                    mStatusIndex;
		T 						                    mStatus;
		T 						                    mPrevStatus;
		int 					                    mProcessingStatus;
		
		public EventDelegates2<T, T> onChangeStatus = new EventDelegates2<T, T>();
		
		Dictionary<T, string>				        mEnterFunctionNames = new Dictionary<T, string>();
		Dictionary<T, string>				        mLeaveFunctionNames = new Dictionary<T, string>();
		Dictionary<T, string>				        mProcessFunctionNames = new Dictionary<T, string>();
		Dictionary<T, List<LogicBase>>	            mSubLogics 	= new Dictionary<T, List<LogicBase>>();
		
        Dictionary<T, List<ILogicStatusSubscriber<T>>>	mStatusSubscribers = new Dictionary<T, List<ILogicStatusSubscriber<T>>>();
        
		/// <summary>
		/// Stays null until the status setter first runs, because Awake assigns mStatus directly;
		/// until then Update notifies no subscribers.
		/// </summary>
		List<ILogicStatusSubscriber<T>>             mCurrentSubscribers;
		
        // 기존과 호환을 위해서 표기법에는 문제가 있지만 이렇게해둠
		List<LogicBase> 			                    mCurrentSubLogics;
	}
}
