/*
 * Map icon for a player character, exposing three observable flags. showAlways is true while the
 * local player's oracle-eye signal plays. showInRange is true when the character is within sight
 * range. isSelected follows the UIPlayerList selection. LateUpdate polls the first two and pushes
 * only changes. Selection arrives through an event registered in OnSetup. OnDestroy removes both
 * handlers.
 */
using System;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	public class MapIconUser : MapIcon
	{
		[NonSerialized]
		[DataObservable]
		public Character character;
		/// <summary>
		/// Hold the last values pushed to observers, so LateUpdate can detect changes.
		/// </summary>
		private bool mShowAlways;
		private bool mShowInRange;

		[DataObservable]
		public bool showAlways
		{
			get
			{
				if(!D.selfCharacter || !character) return false;
				return D.selfCharacter.oracleEyeTimerSignal.isPlaying;
			}
		}

		[DataObservable]
		public bool showInRange
		{
			get
			{
				// When showAlways holds, showInRange is false, so the two flags never both hold.
				if(showAlways) return false;
				if(!D.selfCharacter || !character) return false;
				// The distance ignores height. At (0,5,0) against (3,0,4) it is 5, which is in
				// range when SightRange is at least 5.
				return global::NorneFen.Math.DistanceXZ(D.selfCharacter.position - character.position) <= D.selfCharacter.factorContainer.SightRange;
			}
		}

		[NonSerialized]
		[DataObservable]
		public bool isSelected;
		private bool mSelected;

		protected virtual void Awake()
		{
			character = null;
			mShowAlways = false;
			mShowInRange = false;
			mSelected = false;
			Character.onChangeOracleEye.Add(OnChangeOracleEye);
		}

		protected override void OnSetup()
		{
			base.OnSetup();

			var playerController = mapObject as PlayerController;
			if(!playerController) return;

			character = playerController.character;
			UIPlayerList.onChangeSelectedPlayer.Add(OnChangeSelected);
			// Pushes the starting data once the character is known.
			this.UpdateData();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			UIPlayerList.onChangeSelectedPlayer.Remove(OnChangeSelected);
			Character.onChangeOracleEye.Remove(OnChangeOracleEye);
		}

		protected virtual void LateUpdate()
		{
			var showAlways = this.showAlways;
			if(mShowAlways != showAlways)
			{
				this.UpdateData("showAlways", showAlways);
				mShowAlways = showAlways;
			}

			var showInRange = this.showInRange;
			if(mShowInRange != showInRange)
			{
				this.UpdateData("showInRange", showInRange);
				mShowInRange = showInRange;
			}
		}

		protected virtual void OnChangeOracleEye(Character character)
		{
		}

		private void OnChangeSelected(UIPlayerList playerList)
		{
			isSelected = playerList.selectedPlayer && playerList.selectedPlayer.playerCharacter == character;
			if(mSelected == isSelected) return;
			mSelected = isSelected;
			this.UpdateData("isSelected", isSelected);
		}
	}
}
