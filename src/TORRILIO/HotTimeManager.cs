/*
 * Sells timed boosts whose price and length depend on how many the character has bought today. The
 * countInfos index is that count, so the list length is the daily limit. Update clears the count
 * once the last start date is before today's clock date. BuyHotTime opens a confirm dialog. The
 * callback checks the state again, charges the price and adds the timer.
 */
namespace TORRILIO
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class HotTimeManager : NorneFen.ManagerBase< HotTimeManager >
	{
		[Serializable]
		public class CountInfo
		{
			public float duration;
			public Currency price;
		}

		public List< CountInfo > countInfos = new List< CountInfo > ();

		public int maxCount
		{
			get { return countInfos.Count; }
		}

		DateTime mLastUpdateTime = DateTime.MinValue;

		protected virtual void Update ()
		{
			// 캐릭터 정보가 준비되지 않음.
			if (!D.selfCharacter || !D.selfCharacter.networkDataStatus.isLoaded)
				return;

			// 매일 획득 횟수 초기화.
			if (D.selfCharacter.hotTime_Count > 0 && D.selfCharacter.hotTime_StartTime.Date < NorneFen.Clock.Now.Date)
				D.selfCharacter.ResetHotTimeCount ();
		}

		CountInfo GetCountInfo (int count)
		{
			// Out-of-range counts yield null, e.g. count 3 with three entries, which callers treat
			// as no more buys today.
			return count >= 0 && count < countInfos.Count ? countInfos[ count ] : null;
		}

		public void BuyHotTime ()
		{
			// 타임부스트 텍스트 표시설정이 꺼져있을경우 return
			if (!D.selfCharacter || !D.selfCharacter.showHotTime)
				return;

			// 가격 정보 가져오기.
			var countInfo = GetCountInfo (D.selfCharacter.hotTime_Count);
			if (countInfo == null)
				return;

			if (D.selfCharacter.isPlayingGoldRank)
			{
				NorneFen.ManagerBase< NorneFen.UI.UIManager >.instance.AddPopupMessage ("Popup/Message/HotTime/GoldRank", -1);
				return;
			}

			// 공통 구매 팝업.
			var dlg = NorneFen.ManagerBase< NorneFen.UI.DialogManager >.instance.OpenCommonDialog () as UIDlgCommon;
			if (!dlg)
				return;

			// 기본 정보.
			dlg.title = "Dialog/HotTime/Title";
			dlg.text = "Dialog/HotTime/Desc";

			// 가격 정보.
			if (countInfo.price.isValid)
			{
				dlg.item = countInfo.price.currencyItem;
				dlg.itemCount = countInfo.price.currencyCount;
			}

			// 버튼 목록.
			dlg.AddLabelButton ("Button/Cancel", true);
			// With no valid price the confirm button reads Start instead of Buy, and no item cost
			// is shown.
			dlg.AddLabelButton (countInfo.price.isValid ? "Button/Buy" : "Word/Start", false, OnConfirmBuyHotTime);
		}

		/// <summary>
		/// The gold-rank state and the count are read again here because they can change while the
		/// dialog is open.
		/// </summary>
		void OnConfirmBuyHotTime (NorneFen.UI.DialogBase dlg, object arg)
		{
			// 메모리 차트 플레잉 중엔 구매 불가능
			if (D.selfCharacter.isPlayingGoldRank)
			{
				NorneFen.ManagerBase< NorneFen.UI.UIManager >.instance.AddPopupMessage ("Popup/Message/HotTime/GoldRank", -1);
				return;
			}

			// 팝업 창 닫기.
			if (dlg) dlg.CloseDialog ();

			// 가격 정보 가져오기.
			var countInfo = GetCountInfo (D.selfCharacter.hotTime_Count);
			if (countInfo == null)
				return;

			// 재화 차감.
			if (!countInfo.price.Decrease (1, "HotTime.Buy", string.Empty, "Character", D.selfCharacter.debugInfo, "Count", D.selfCharacter.hotTime_Count.ToString ()))
				return;

			// 핫타임 시작.
			D.selfCharacter.AddHotTimer (countInfo.duration);
		}
	}
}
