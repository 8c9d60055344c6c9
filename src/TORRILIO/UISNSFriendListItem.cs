/*
 * Friend list row that opens an equipment dialog for the friend's character. mCharacterId caches
 * that character's instance id. On the player's own row it is taken from the self character.
 * Otherwise Detail sends a request, and a successful response whose template type matches
 * CharacterManager's network branch stores the id. Once the id is known, a coroutine activates the
 * character, opens the Equipments dialog, waits for loading, and then hides other players'
 * characters again. InitItem and ReleaseItem reset the id, so a reused row does not show a
 * previous friend.
 */
using System;
using System.Collections;
using NorneFen;
using NorneFen.Network;
using NorneFen.SNS;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UISNSFriendListItem : NorneFen.SNS.UISNSFriendListItem
	{
		private Guid				mCharacterId;

		protected override void InitItem()
		{
			base.InitItem();

			mCharacterId = Guid.Empty;
		}

		protected override void ReleaseItem()
		{
			base.ReleaseItem();

			if (mCharacterId != Guid.Empty)
			{
				mCharacterId = Guid.Empty;
			}
		}

		public override void OnClickDetail()
		{
			// The player's own row needs no request, because the self character is already
			// present.
			if (D.selfCharacter && snsFriend != null && snsFriend.userId == D.selfCharacter.userId)
			{
				mCharacterId = D.selfCharacter.instanceId;
			}

			if (mCharacterId == Guid.Empty)
			{
				// 캐릭터 정보를 요청한다.
				base.OnClickDetail();
			}
			else
			{
				OpenFriendEquipments();
			}
		}

		protected override void OnResponseDetail(RequestPacket request, ResponsePacket response)
		{
			base.OnResponseDetail(request, response);

			var packetData = response.packetData as TInstanceResponse;

			// Only an instance whose template type equals the character manager's network branch
			// name is recorded.
			if (response.errorCode == NetworkErrorCode.OK && packetData != null && CharacterManager.instance && packetData.TemplateType == CharacterManager.instance.networkBranchName)
			{
				mCharacterId = packetData.InstanceId;
			}

			// The dialog opens only once the last packet of a successful response has arrived.
			if (response.isLastPacket && response.errorCode == NetworkErrorCode.OK)
				OpenFriendEquipments();
		}


		public void OpenFriendEquipments()
		{
			StartCoroutine( ProcessOpenFriendEquipments() );
		}

		IEnumerator ProcessOpenFriendEquipments()
		{
			var friend = CharacterManager.instance.GetInstance(mCharacterId) as Character;
			if (!friend) yield break;
			friend.rootTransform.gameObject.SetActive(true);
			// 캐릭터가 ItemContainer의 초기화가 끝난 이후에 호출되도록 한다.
			yield return null;

			// 캐릭터 장비정보를 보여주는 UI는 오픈한다.
			var dialog = DialogManager.instance.OpenDialog<UIDlgItemInventory>("Equipments", transform);
			dialog.character = friend;

			// 캐릭터 생성이 완료될때까지 기다린다.
			while (!friend.isLoaded)
			{
				yield return null;
			}

			// EquipmentSlot 들이 refresh 되도록 frame 이 끝나는 시점까지 대기
			yield return null;

			if (friend != D.selfCharacter)
			{
				// Other players' characters go back under CharacterManager, hidden. The player's
				// own character is left as it was.
				friend.rootTransform.SetParent(CharacterManager.instance.transform);
				friend.rootTransform.gameObject.SetActive(false);
			}
		}
	}
}
