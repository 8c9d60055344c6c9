/*
 * Extends the library's character manager with a game-specific instance type, a shared list of
 * player controllers, renaming, monster drop rewards and a stuck-character check. AddPlayer and
 * RemovePlayer keep playerList free of duplicates, and removing a player also clears the local
 * player's PK target if it pointed at that player. Renaming marks the name dirty, waits for the
 * save to finish, and then either closes the dialog or asks again. ProcessCheckStuck is an endless
 * coroutine that tests, one character per frame, whether each playing character can still reach
 * its scene's access point, and moves the character when it cannot.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;
using TORRILIO;
using Newtonsoft.Json;

#endregion using

namespace TORRILIO
{
	public class CharacterManager : NorneFen.GDK.CharacterManager
	{
		public ItemDrop monsterDropReward;
		public CurrencyList incubatorSlotPrices;
		/// <summary>
		/// There is one slot per entry in incubatorSlotPrices, so the length of the price list sets
		/// the slot limit.
		/// </summary>
		public int maxIncubatorSlots { get { return incubatorSlotPrices.count; } }

		[EditorButton("SetupSprite")]
		public bool setupSprite;

		public static List<PlayerController> playerList = new List<PlayerController>();

		/// <summary>
		/// Hides the base instance property; the as-cast yields null when the registered manager is
		/// not this subclass.
		/// </summary>
		public static new CharacterManager instance { get { return NorneFen.GDK.CharacterManager.instance as CharacterManager; } }

		public override System.Type templateDataType { get { return typeof(Character); } }

		public static void AddPlayer(PlayerController playerController)
		{
			if (!playerList.Contains(playerController))
			{
				playerList.Add(playerController);
			}
		}

		public static void RemovePlayer(PlayerController playerController)
		{
			playerList.Remove(playerController);
			// Only the local player's PK target is cleared, and only when it pointed at the
			// removed player; removing the local player itself leaves that target untouched.
			if (D.selfController && (playerController != D.selfController) && (D.selfController.pkTarget == playerController))
			{
				D.selfController.pkTarget = null;
			}
		}

		public void SetupSprite()
		{
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// Unlike CreateInstance, this also loads the actor right away.
		/// </summary>
		public Character CreatePlayerInstance(Guid templateId, Guid instanceId)
		{
			Character character = base.CreateInstance(templateId, instanceId) as Character;
			character.actor.Load();
			return character;
		}

		public override NorneFen.GDK.Character CreateInstance(Guid templateId, Guid instanceId)
		{
			return base.CreateInstance(templateId, instanceId) as Character;
		}

		public void ChangeCharacterName()
		{
			PlayChangeCharacterName(D.selfCharacter, true);
		}

		protected override IEnumerator OnApplyCharacterName(string newName, bool cancellable)
		{
			if (!dialogCharacterName)
			{
				LogMon.LogError("CharacterManager.OnApplyCharacterName() error : input dialog is closed !!!", null);
				yield break;
			}

			// The dialog's userData holds the character being renamed.
			Character character = dialogCharacterName.userData as Character;
			character.characterName = newName;
			character.MakeDirty(0f, false, new string[] { "Name" });
			DialogManager.instance.StartWaiting("ChangeCharacterName", 0f);
			// Polls each frame until the local character has no unsaved changes and no save in
			// flight, with the waiting indicator shown meanwhile.
			while (D.selfCharacter.IsDirty() || D.selfCharacter.networkDataStatus.isSavingData)
			{
				yield return null;
			}
			DialogManager.instance.EndWaiting("ChangeCharacterName");

			// Demo builds accept any name as valid.
			if (AppManager.instance.isDemo)
			{
				character.isValidName = true;
			}

			// 이름 중복체크 및 텍스트 검수 완료 이후에 처리하도록 deferred 로 처리한다.
			if (character.characterName.Equals(newName, StringComparison.OrdinalIgnoreCase) && character.isValidName)
			{
				if (dialogCharacterName) dialogCharacterName.CloseDialog();
				yield break;
			}

			// Otherwise the name was not kept or not accepted, so the input dialog runs again with
			// this method as its callback.
			yield return ProcessInputCharacterName(D.selfCharacter, cancellable, OnApplyCharacterName);
		}

		public void PlayGame()
		{
			List<ITemplateInstanceBase> characterList = allInstances;
			for (int i = 0; i < characterList.Count; i++)
			{
				Character character = characterList[i] as Character;
				// Characters without a scene or a controller are skipped.
				if (!character || !character.actor.scene || !character || !character.controller) continue;
				character.controller.PlayGame();
			}
		}

		/// <summary>
		/// Grants one reward roll to the local character per call and tags the grant with the
		/// monster's debug info; returns false when no drop table is set.
		/// </summary>
		public bool ReceiveMonsterDropReward(Character monster)
		{
			if (!monsterDropReward) return false;
			return monsterDropReward.RewardItems(D.selfCharacter, 1, "MonsterDropReward", string.Empty, new string[] { "Monster", monster.debugInfo });
		}

		IEnumerator ProcessCheckStuck()
		{
			while (true)
			{
				yield return null;

				// The id list is read once per pass; a character removed in the meantime fails the
				// null check below.
				List<Guid> instanceIds = allInstanceIds;
				for (int i = 0; i < instanceIds.Count; i++)
				{
					Guid instanceId = instanceIds[i];

					// Yielding once per character spreads the work, so a pass over 10 characters
					// takes at least 11 frames plus any reachability waits.
					yield return null;
					Character character = GetInstance(instanceId) as Character;
					if (!character || !character.controller || (character.status == CharacterStatus.Dead)) continue;

					if (!character.controller.isPlayingGame || !character.actor.scene || !character.actor.scene.sceneRes || !character.actor.scene.sceneRes.accessPoint) continue;

					if (character.pathMover)
					{
						// A pooled object may still hold an earlier result, so isReachable is
						// reset first; a result the check never sets counts as unreachable.
						IsReachableResult result = ObjectPoolManager.New<IsReachableResult>(int.MaxValue);
						result.isReachable = false;
						yield return character.pathMover.ProcessIsReachable(character.position, character.actor.scene.sceneRes.accessPoint.position, result);
						bool isReachable = result.isReachable;
						// Returned to the pool only after the value has been copied out.
						ObjectPoolManager.Return(result);
						if (!isReachable)
						{
							Vector3 lastPosition = character.position;

							// Runs only when no path to the access point exists; the log records
							// the position before and after.
							character.pathMover.ValidatePosition(3f);

							LogMon.LogWarning("CharacterManager.ProcessCheckStuck() warning : Found Stuck (" + character.characterName + ") MoveTo (" + lastPosition + " -> " + character.position + ") !!!", character);
						}
					}
				}
			}
		}
	}
}
