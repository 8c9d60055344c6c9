/*
 * A boss-fight tutorial step. It waits until a SinkRuins scene is current and playing, warps the
 * player and the boss into the tutorial area, freezes time and runs the "Tutorial/Boss" key
 * sequence. It then unfreezes time and targets the boss. An HP potion reward is granted at most
 * once: during the "HpShortcut" input, or in Release when the step is complete. isRewarded is
 * persisted to track this.
 */
using System;
using System.Collections;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;

namespace TORRILIO
{
	[Serializable]
	public class TutorialStep_Boss : TutorialStep
	{
		/// <summary>
		/// RewardItem sets this and saves, and each caller checks it first, so a saved true
		/// prevents a second reward.
		/// </summary>
		[Newtonsoft.Json.JsonProperty]
		public bool isRewarded;

		public ItemReferer hpPotion = new ItemReferer();

		private MonsterController mBoss;

		public TutorialStep_Boss()
		{
		}

		public override void Reset()
		{
			base.Reset();

			this.isRewarded = false;
			this.mBoss = null;
		}

		protected override IEnumerator _ProcessCustomInput(string inputName)
		{
			if (inputName == "SceneBoss")
			{
				// Clones the boss entry from the timed spawn list and copies its spawn data so the
				// clone shows the same boss.
				UITimedSpawnMonster originMonster = UITimedSpawnList.instance.GetBossMonster();
				UITimedSpawnMonster clone = dialog.SetupInputObject<UITimedSpawnMonster>(originMonster, true, false);

				if (clone)
				{
					clone.spawnData = originMonster.spawnData;
					clone.Refresh();
				}
			}
			else if (inputName == "HpShortcut")
			{
				System.Collections.Generic.List<UnityEngine.GameObject> clones = dialog.SetupInputObjects("Tutorial_HpShortcut", false, false);
				hpShortcutSlots = null;

				for (int i = 0; i < clones.Count; ++i)
				{
					UIShortcutSlots slots = clones[i].GetComponent<UIShortcutSlots>();

					if (!slots)
						continue;

					slots.shortcutSlots = null;
					slots.shortcutSlots = D.selfCharacter.shortcutSlotsHP;
					hpShortcutSlots = slots;
					break;
				}

				// The reward is granted first. The loop then looks for an HP candidate whose
				// template matches hpPotion and puts it in shortcut slot 0.
				if (!isRewarded)
					RewardItem();

				for (int i = 0; i < D.selfCharacter.shortcutSlotsHP.candidates.Count; ++i)
				{
					ItemShortcutSlot slot = D.selfCharacter.shortcutSlotsHP.candidates[i].shortcutItem as ItemShortcutSlot;

					if (!slot || slot.itemShortcut.item.templateId != hpPotion.item.templateId)
						continue;

					IShortcutItem replacedItem;
					hpShortcutSlots.shortcutSlots.SetItem(slot, 0, true, out replacedItem);
					break;
				}
			}
			else
			{
				yield return base._ProcessCustomInput(inputName);
			}
		}

		public override void Release()
		{
			base.Release();

            // This covers a step that completed without reaching the "HpShortcut" input.
            if (!this.isRewarded && isComplete)
				RewardItem();

			TimerManager.RemoveTimeScale("Tutorial");
		}

		private void RewardItem()
		{
			// Each reward gets a new instance Guid and hpPotion's item count.
			Item item = ItemManager.instance.CreateInstance(hpPotion.templateGuid, System.Guid.NewGuid()) as Item;
			item.itemCount = hpPotion.itemCount;
			item.SetupItem(true);

			if (D.selfCharacter)
				D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "Tutorial.Reward", string.Empty, "Tutorial", "Boss").AddLogValues(item, "Item");

			D.selfCharacter.itemInventory.AddItemForce(item, true);

			isRewarded = true;
			SaveData(true);
		}

		protected override IEnumerator _ProcessTutorial()
		{
			TutorialStep.speaker = "Jacob";

			// Read before the loop and again each frame, so the wait ends once the SinkRuins
			// scene is current.
			Scene scene = D.selfScene;
			SceneRes sceneRes = scene ? scene.sceneRes : null;

			while (!scene || scene.sceneGroup != SceneGroup.SinkRuins || !D.selfController.isPlayingGame)
			{
				yield return null;
				scene = D.selfScene;
				sceneRes = scene ? scene.sceneRes : null;
			}

			// The player is moved to the scene's default teleport target, and other characters are
			// warped out of the tutorial zone.
			D.selfCharacter.pathMover.Warp(scene.defaultTeleportTarget.targetPosition);
			scene.spawnManager.WarpCharactersOutOfBounds(scene.sceneRes.tutorialZone);

			mBoss = scene.spawnManager.GetOrSpawnSceneBossMonster();

			if (!mBoss)
			{
				LogMon.LogError("TutorialStep_Boss._ProcessTutorial() error : ForceSpawnBossMonster() failed !!!");
				yield break;
			}

			mBoss.character.pathMover.Warp(scene.sceneRes.tutorialSpawnPosition);
			yield return null;
			yield return null;

			// Time scale 0 freezes game time while the dialogs run. Timed waits in
			// ProcessTutorialKey use unscaled time, so they still advance.
			TimerManager.SetTimeScale("Tutorial", 0.0f);

			yield return ProcessTutorial("Tutorial/Boss");

			yield return ProcessCloseDialog();

			TimerManager.RemoveTimeScale("Tutorial");
			D.selfController.targetActor = mBoss.actor;
		}
	}
}
