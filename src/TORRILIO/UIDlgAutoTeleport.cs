/*
 * Countdown dialog whose timer closes it, and any close not preceded by a button choice sends the
 * player to town. The timer runs from 0 to 1 at 1/limitTime per second, so the default 300 seconds
 * gives about 0.0033 per second. The next-scene button pays the portal requirements and teleports,
 * but only when they are satisfied. OnCloseDialog stops and unregisters the timer before this
 * fallback.
 */
using UnityEngine;
using NorneFen;
using NorneFen.UI;
using NorneFen.Util;

namespace TORRILIO
{
	public class UIDlgAutoTeleport : DlgCommon, ITimerContainer
	{
		[DataObservableAttribute]
		public Scene nextScene;

		/// <summary>
		/// Both buttons set this before CloseDialog, so OnCloseDialog does not also send the player
		/// to town.
		/// </summary>
		bool mIsProcessed;

		public float limitTime = 60 * 5;
		[DataObservableAttribute]
		public Timer limitTimer = new Timer("AutoTeleport");

		public bool timerValid
		{
			get{ return true; }
		}

		public void OnPlayTimer(Timer timer) { } 

		public void OnCompleteTimer(Timer timer)
		{
			CloseDialog();
		}

		public Timer GetTimer(string timerName)
		{
			if(limitTimer != null && limitTimer.timerName.EqualsOrdinal(timerName))
				return limitTimer;
			return null;
		}

		protected override void Awake()
		{
			base.Awake();
			limitTimer.container = this;
			limitTimer.startValue = 0;
			limitTimer.endValue = 1;
			// limitTime is read only here, so changing it after Awake leaves the running timer's
			// speed unchanged.
			limitTimer.valuePerSecond = 1.0f / limitTime;
			limitTimer.Play();

			nextScene = D.selfCharacter.actor.scene.nextDifficultScene;
			this.UpdateData();
		}

		protected override void OnCloseDialog()
		{
			base.OnCloseDialog();
			limitTimer.isActive = false;
			if(TimerManager.instance)
				TimerManager.instance.RemoveTimer(limitTimer);

			// 자동 이동
			if(!mIsProcessed)
			{
				mIsProcessed = true;
				D.selfController.ReturnToTown();
			}
		}

		public void OnClickMoveToNext()
		{
			if(!D.selfCharacter || !D.selfCharacter.actor.scene)
				return;
			var teleportScene = D.selfCharacter.actor.scene.nextDifficultScene;
			if(!teleportScene)
			{
				LogMon.LogError("UIDlgDollTowerTeleport.OnClickMoveToNext() error : Scene (" + D.selfCharacter.actor.scene.templateName + "), no nextDifficultScene !!!");
				return;
			}

			if(teleportScene.portalRequirements.isSatisfied)
			{
				teleportScene.portalRequirements.Consume(D.selfCharacter);
				//전장 이동
				mIsProcessed = true;
				D.selfController.TeleportTo(teleportScene.templateId);
				CloseDialog();
			}
		}

		public void OnClickMoveToTown()
		{
			if(!D.selfController)
				return;

			mIsProcessed = true;
			D.selfController.ReturnToTown();
			CloseDialog();
		}
	}
}
