/*
 * Shows the outcome of a combat event with its dropped items. Play opens the win or death dialog,
 * stores the event and lists the drops. The static instance points to the last awakened dialog
 * until that dialog closes.
 */
namespace TORRILIO
{
	using UnityEngine;
	using NorneFen;
	using NorneFen.UI;

	public class UIDlgEventKill : UIDlgRewardItem
	{
		#region < Static Variables & Methods >

		public new static UIDlgEventKill instance { get; private set; }

		public static void Play (CombatEvent pkEvent)
		{
			// 승패 정보가 없는 경우.
			if (!pkEvent.isWon && !pkEvent.isLost && !pkEvent.isDeadEvent)
				return;

			// 다이얼로그 출력.
			var dialog = ManagerBase< DialogManager >.instance.OpenDialog< UIDlgEventKill > (pkEvent.isWon ? "EventKill" : "EventDeath");
			dialog.pkEvent = pkEvent;

			// 획득 아이템 목록.
			for (int i = 0; i < pkEvent.dropItems.Count; i++)
			{
				// 일반 아이템이 아닌 경우.
				var item = pkEvent.dropItems[i].item as Item;
				// Drops whose item is not an Item are skipped, so only these are listed, by
				// template id and count.
				if (!item)
					continue;
				
				// 아이템 알림 목록 추가.
				dialog.rewardItemList.Add (new NorneFen.GDK.ItemReferer (pkEvent.dropItems[i].item.templateId, pkEvent.dropItems[i].itemCount));
			}
		}

		#endregion

		#region < Property Methods & Variables >

		CombatEvent mPkEvent;

		public CombatEvent pkEvent
		{
			get { return mPkEvent; }
			// Observers are updated only when the stored event actually changes.
			set { if (this.CheckUpdateData (string.Empty, ref mPkEvent, value)) this.UpdateData (); }
		}

		[NorneFen.DataObservable]
		public bool isDeadEvent
		{
			get { return pkEvent != null && pkEvent.isDeadEvent; }
		}

		[NorneFen.DataObservable]
		public bool isPKEvent
		{
			get { return pkEvent != null && pkEvent.isPKEvent; }
		}

		#endregion

		#region < Callbacks >

		protected override void Awake ()
		{
			instance = this;
			base.Awake ();
		}

		protected override void Start ()
		{
			base.Start ();
		}

		protected override void OnCloseDialog ()
		{
			// Cleared only if it still points here, so a newer dialog's reference is not lost.
			if (instance == this)
				instance = null;

			base.OnCloseDialog ();
		}

		#endregion
	}
}
