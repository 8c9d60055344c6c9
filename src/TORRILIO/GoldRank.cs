/*
 * Tracks whether the local character can start, or is already playing, a gold-rank contest of one
 * type, and works out its reward scale and countdown strings from the character's recorded start
 * times and a set of startable time periods. `_UpdateAllData` does all the work and writes the
 * observable fields directly, and `UpdateAllData` runs `Clear` before it. Setting `rewarded` or
 * `myRank` to a new value reruns that calculation and pushes the data. `StartGoldRank` refreshes,
 * checks eligibility and hot time, then sends the start request. `OnResponseStart` refreshes
 * competitors, recalculates and writes a system log.
 */
using System;
using NorneFen;
using NorneFen.Network;

namespace TORRILIO
{
	public class GoldRank : DataContainer
	{
		#region 변수
		[DataObservable]
		public GoldRankType goldRankType;
		[DataObservable]
		public TimePeriods startablePeriods;
		[DataObservable]
		public TimePeriod_GoldRank startPeriod;
		[DataObservable]
		public int rewardScale;
		[DataObservable]
		public bool canStartGoldRank;
		[DataObservable]
		public bool canJoin;
		[DataObservable]
		public bool showDescription;
		/// <summary>
		/// Play time remaining in the current contest. It goes negative once the contest runs past
		/// its duration.
		/// </summary>
		public TimeSpan goldRankLeftTime;
		[DataObservable]
		public string leftTime;
		/// <summary>
		/// Time until `startPeriod` opens. `Clear` sets it to `MaxValue`, so before any calculation
		/// it never reads as started.
		/// </summary>
		public TimeSpan goldRankLeftStartTime;
		[DataObservable]
		public string leftStartTime;
		[DataObservable]
		public string displayLeftTime;

		private bool mRewarded;
		private int mMyRank;
		private bool mIsPlaying;
		#endregion 변수
		public static EventDelegates0 onRefreshRanks = new EventDelegates0();

		/// <summary>
		/// `Hunting_PK` counts for both hunting and PK.
		/// </summary>
		public bool includeHunting	{	get { return goldRankType == GoldRankType.Hunting || goldRankType == GoldRankType.Hunting_PK; }	}
		public bool includePK		{	get { return goldRankType == GoldRankType.PK || goldRankType == GoldRankType.Hunting_PK; }	}

		#region 프로퍼티
		[DataObservable]
		public bool rewarded
		{
			get
			{
				return mRewarded;
			}
			set
			{
				// Each of the two properties recalculates and pushes only when `CheckUpdateData`
				// reports a change.
				if(this.CheckUpdateData(nameof(rewarded), ref mRewarded, value))
				{
					_UpdateAllData();
					this.UpdateData();
				}
			}
		}

		[DataObservable]
		public int myRank
		{
			get
			{
				return mMyRank;
			}
			set
			{
				if(this.CheckUpdateData(nameof(myRank), ref mMyRank, value))
				{
					_UpdateAllData();
					this.UpdateData();
				}
			}
		}
		#endregion 프로퍼티

		public void UpdateAllData()
		{
			// Each branch of `_UpdateAllData` sets only some fields. The playing branch never
			// touches `canStartGoldRank` or `leftStartTime`, so `Clear` stops values from an
			// earlier branch surviving.
			Clear();

			_UpdateAllData();
		}

		public void Clear()
		{
			startPeriod = null;
			rewardScale = 1;

			canStartGoldRank = false;

			showDescription = false;

			goldRankLeftTime = TimeSpan.Zero;
			leftTime = string.Empty;

			goldRankLeftStartTime = TimeSpan.MaxValue;

			displayLeftTime = string.Empty;
		}

		public void _UpdateAllData()
		{
			if(!D.selfCharacter)
				return;

			// GoldRank 시작 가능 지역에서만 길드전 시작 가능
			var scene = SceneManager.instance.GetTemplate(D.selfCharacter.goldRankSceneId) as Scene;
			// canJoin is only ever set to true here, never reset, so once true it stays true.
			// A tournament without PK needs no scene of the character's: the server gives it at start.
			if(scene || !includePK)
			{
				// PK가 가능한 타입이 아니면 canJoin 값에 상관없이 무조건 가능!
				if(!includePK || scene.sceneOptions.isPKScene)
					this.canJoin = true;
			}

			// A non-empty `goldRankId` means a contest is under way, so its own start time is
			// used. Otherwise the last recorded start is used.
			var hasGoldRank = (D.selfCharacter.goldRankId != Guid.Empty);
			var lastStartedTime = hasGoldRank ? D.selfCharacter.goldRankStartTime : D.selfCharacter.lastGoldRankStartTime;
			// `MinValue` means the character has never started, which gives a null period.
			var lastStartedPeriod = (lastStartedTime == DateTime.MinValue) ? null : startablePeriods.GetNearestTimePeriod(lastStartedTime) as TimePeriod_GoldRank;
			var lastStartTimePeriod = startablePeriods.GetNearestTimePeriod(Clock.UtcNow) as TimePeriod_GoldRank;
			if(!lastStartTimePeriod)
			{
				LogMon.LogError("GoldRank._UpdateDataAll() error : no startable period, Now(" + Clock.Now.ToString() + ") !!!");
				return;
			}

			// 현재 게임 중이면(예약 포함)
			if(D.selfCharacter.isPlayingGoldRank && D.selfCharacter.goldRankType == this.goldRankType)
			{
				this.startPeriod = lastStartedPeriod;
				if(!lastStartedPeriod)
				{
					this.rewardScale = 1;
					LogMon.LogError("GoldRank._UpdateDataAll() error : PlayingGoldRank, StartedTime(" + lastStartedTime.ToString() + ") !!!");
				}
				else
				{
					this.rewardScale = lastStartedPeriod.rewardScale;
				}

				// For example, a start at 12:00 UTC with 30 minutes duration, read at 12:10,
				// leaves 20 minutes.
				this.goldRankLeftTime = D.selfCharacter.goldRankStartTime.AddMinutes(GoldRankManager.instance.durationMinutes) - Clock.UtcNow;
				this.leftTime = TimerManager.instance ? TimerManager.instance.ToString(this.goldRankLeftTime, string.Empty) : NorneFen.Util.Generic.ToString(this.goldRankLeftTime);
				this.displayLeftTime = this.leftTime;
			}
			// 현재 시작해야 하는 타이밍이면
			else
			{
				// True when the last start falls inside the nearest period. That period has been
				// used, so the next one must be waited for.
				bool isInProgressPeriod = lastStartTimePeriod.IsInPeriod(lastStartedTime);
				// 마지막 시작 기록이 진행중이던 타이밍이면 다음 타이밍으로 시작해야 함..!
				if(isInProgressPeriod)
				{
					// Periods are looked up with `UtcNow`, while countdowns subtract `Clock.Now`
					// from the periods' local times.
					this.startPeriod = startablePeriods.GetNearestTimePeriod(Clock.UtcNow, true) as TimePeriod_GoldRank;
					if(!startPeriod)
					{
						LogMon.LogError("GoldRank._UpdateDataAll() error : no startable period, Now(" + Clock.Now.ToString() + ") !!!");
						return;
					}

					// 마지막 타이밍이었으면 다음 타이밍 시작 시간으로 카운트를 해야 함!
					if(startPeriod == lastStartTimePeriod)
						goldRankLeftStartTime = startPeriod.nextTimeLocal - Clock.Now;
					else
						goldRankLeftStartTime = startPeriod.startTimeLocal - Clock.Now;
				}
				// 처음으로 시작해야 하면 잠시 대기해야 함
				else
				{
					this.startPeriod = lastStartTimePeriod;
					this.goldRankLeftStartTime = startPeriod.startTimeLocal - Clock.Now;
				}

				this.rewardScale = startPeriod.rewardScale;

				// Zero or below means the period has opened, so no start countdown is shown.
				if(this.goldRankLeftStartTime <= TimeSpan.Zero)
					leftStartTime = string.Empty;
				else
					leftStartTime = TimerManager.instance ? TimerManager.instance.ToString(this.goldRankLeftStartTime, string.Empty) : NorneFen.Util.Generic.ToString(this.goldRankLeftStartTime);

				// Requires all of these: joining is allowed, the current period is unused, a
				// period exists, and it has already opened locally.
				this.canStartGoldRank = (this.canJoin && !isInProgressPeriod && this.startPeriod != null && this.startPeriod.startTimeLocal <= Clock.Now);
				if(this.canStartGoldRank)
				{
					// While a start is possible, the display counts down to the end of the current
					// period. The help popup is raised on every refresh that finds this state.
					displayLeftTime = TimerManager.instance ? TimerManager.instance.ToString(lastStartTimePeriod.leftEndTime, string.Empty) : NorneFen.Util.Generic.ToString(lastStartTimePeriod.leftEndTime);
					EventManager.instance.ThrowPopupEvent<PopupEventHelp>("Help.GoldRank", D.selfCharacter);
				}
				else
				{
					displayLeftTime = this.leftStartTime;
				}
			}
		}

		public void StartGoldRank()
		{
			// Recalculates first so the check uses the current time.
			_UpdateAllData();
			if(!this.canStartGoldRank)
				return;

			// HotTime 내에서는 길드전 시작 불가능!
			if(D.selfCharacter.isPlayingHotTime)
			{
				NorneFen.UI.UIManager.instance.AddPopupMessage("Popup/Message/GoldRank/HotTime");
				return;
			}

			// The loading flag is cleared at the top of `OnResponseStart` whatever the response
			// holds.
			GoldRankManager.instance.isLoading = true;
			D.selfCharacter.combatHistory.CommitHuntingEvent();

			GoldRankStartRequest.Send(goldRankType, OnResponseStart);
		}

		private void OnResponseStart(RequestPacket request, ResponsePacket response)
		{
			GoldRankManager.instance.isLoading = false;

			// A network error or a false `Result` returns without recalculating.
			if(response.errorCode != NetworkErrorCode.OK)
				return;

			GoldRankStartResponse packetData = response.packetData as GoldRankStartResponse;
			if(!packetData.Result)
				return;

			GoldRankManager.instance.RefreshCompetitors(packetData.CompetitorInfo);

			_UpdateAllData();

			// Pushes the recalculated `canStartGoldRank` to observers.
			this.UpdateData(nameof(canStartGoldRank), canStartGoldRank);
		
			// The cast may yield null when the id matches no `Scene`.
			var goldRankScene = SceneManager.instance.GetTemplate(packetData.SceneId) as Scene;

			D.selfCharacter.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "GoldRank.Start", string.Empty,
				new string[] { "GoldRankType", goldRankType.ToString(), "GoldRankId", packetData.GoldRankId.ToString() })
				.AddLogValues(goldRankScene, "Scene");
		}

		public bool IsGoldRankDay(DayOfWeek weekDay)
		{
			// With no periods there is no gold-rank day.
			if(!startablePeriods)
				return false;

			foreach(TimePeriod_GoldRank timePeriod in startablePeriods.timePeriodList)
			{
				if(!timePeriod)
					continue;

				// True as soon as any non-null period starts on that weekday.
				if(timePeriod.startDayOfWeek == weekDay)
					return true;
			}
			
			return false;
		}
	}
}
