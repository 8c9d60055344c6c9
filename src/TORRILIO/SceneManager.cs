/*
 * Scene manager that registers Scene as its template type and answers dungeon progression and
 * drop-rate questions for characters. OnPostAwake collects normal-dungeon templates into
 * sortedDungeonList, sorted hardest-first, and the level queries scan it top-down so the first hit
 * is the highest difficulty. RefreshAutoPlayableScenes writes the self character's dungeonLevel
 * and dungeonMasterLevel, then rebuilds the cached auto-play set from them. GetDropRateScale
 * combines a hot-time boost with a DropRateScaler chosen by how far the combat scene's difficulty
 * is below the character's dungeonLevel.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen.GDK;
using NorneFen;
using System;

namespace TORRILIO
{
	public class SceneManager : NorneFen.GDK.SceneManager
	{
		public static new SceneManager instance
		{
			// The as-cast yields null when the base instance is not this subclass.
			get { return NorneFen.GDK.SceneManager.instance as SceneManager; }
		}

		public override Type templateDataType
		{
			get {
				return typeof(Scene);
			}
		}

		[Serializable]
		public class DropRateScaler
		{
			public float monsterGoldScale = 1f;
			public float monsterItemScale = 1f;
			public float playerGoldScale = 1f;
			public float playerItemScale = 1f;

			public bool hasPenalty
			{
				// Only scales below 1 count as a penalty; values above 1 are ignored here.
				get { return monsterGoldScale < 1f || monsterItemScale < 1f || playerGoldScale < 1f || playerItemScale < 1f; }
			}

			public override string ToString()
			{
				return string.Format(
					"MGold({0}), MItem({1}), PGold({2}), PItem({3})",
					monsterGoldScale, monsterItemScale, playerGoldScale, playerItemScale
				);
			}

			public string ToStringPenalty()
			{
				// One red line is added per scale below 1, in the order monster item, monster
				// gold, player item, player gold; P1 formats 0.5 as a percentage with one decimal.
				return LocalizationManager.instance.Get("Dialog/SelectScene/Penalty/Desc")
					+ "\n<color=#FF0000>"
					+ (monsterItemScale < 1f ?
						"\n" + LocalizationManager.instance.Get("Dialog/SelectScene/Penalty/MonsterItem") + " : " + monsterItemScale.ToString("P1")
						: string.Empty)
					+ (monsterGoldScale < 1f ?
						"\n" + LocalizationManager.instance.Get("Dialog/SelectScene/Penalty/MonsterGold") + " : " + monsterGoldScale.ToString("P1")
						: string.Empty)
					+ (playerItemScale < 1f ?
						"\n" + LocalizationManager.instance.Get("Dialog/SelectScene/Penalty/PlayerItem") + " : " + playerItemScale.ToString("P1")
						: string.Empty)
					+ (playerGoldScale < 1f ?
						"\n" + LocalizationManager.instance.Get("Dialog/SelectScene/Penalty/PlayerGold") + " : " + playerGoldScale.ToString("P1")
						: string.Empty)
					+ "</color>";
			}
		}

		[Template(typeof(Scene))]
		public string defaultHuntingScene;

		private SceneMode mSceneMode;
		[DataObservable]
		public SceneMode sceneMode
		{
			get { return mSceneMode; }
			set { this.CheckUpdateData("sceneMode", ref mSceneMode, value); }
		}

		/// <summary>
		/// Not serialized; it is rebuilt from the templates in OnPostAwake.
		/// </summary>
		[System.NonSerialized]
		public List<Scene> sortedDungeonList = new List<Scene>();
		/// <summary>
		/// Filled only by RefreshAutoPlayableScenes; IsInAutoPlayScenes and autoPlaySceneCount read
		/// this cache.
		/// </summary>
		private HashSet<Scene> mAutoPlayScenes = new HashSet<Scene>();

		/// <summary>
		/// Indexed by level difference: element 0 covers scenes at or above the character's
		/// dungeonLevel, and the last element covers every larger gap.
		/// </summary>
		public List<DropRateScaler> dropRateScalerList = new List<DropRateScaler>();

		[EditorButton("EditorSetupScene")]
		public bool editorSetupScene;
		public void EditorSetupScene()
		{
			foreach (var s in GetTemplates<Scene>())
				s.EditorSetupScene();
		}

		public float masterLevelSceneItemCountScale = 2f;
		public float dollTowerTimeOnBossKill = 4 * 3600;

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			for (int i = 0; i < this.templatePrefabs.Count; ++i)
			{
				Scene scene = templatePrefabs[i] as Scene;
				// Entries that are not Scene templates become null under the as-cast and are
				// skipped.
				if (!scene || !scene.sceneOptions.isNormalDungeon)
					continue;
				sortedDungeonList.Add(scene);
			}
			sortedDungeonList.Sort(CompareDungeonScene);
		}

		private int CompareDungeonScene(Scene s1, Scene s2)
		{
			// Descending by difficulty: comparing 3 with 5 gives 2, so 5 sorts before 3.
			return s2.difficultyLevel - s1.difficultyLevel;
		}

		public int GetSceneGroupMinLevel(SceneGroup sceneGroup)
		{
			// Returns int.MaxValue when no template belongs to the group.
			int min = int.MaxValue;
			for (int i = 0; i < this.templatePrefabs.Count; ++i)
			{
				Scene s = templatePrefabs[i] as Scene;
				if (!s)
					continue;
				if (s.sceneGroup != sceneGroup)
					continue;
				if (s.portalRequirements.minLevel < min)
					min = s.portalRequirements.minLevel;
			}
			return min;
		}

		public int GetDungeonMasterLevel(Character character)
		{
			for (int i = 0; i < sortedDungeonList.Count; ++i)
			{
				// Scene-group entries never count toward the master level; 0 means none is
				// mastered.
				if (sortedDungeonList[i].sceneOptions.isSceneGroup)
					continue;
				if (sortedDungeonList[i].IsMastered(character, true))
					return sortedDungeonList[i].difficultyLevel;
			}
			return 0;
		}

		public int GetDungeonLevel(Character character)
		{
			for (int i = 0; i < sortedDungeonList.Count; ++i)
			{
				// The highest difficulty whose boss points are full and which the character can
				// teleport to.
				if (sortedDungeonList[i].IsBossPointFull(character) && sortedDungeonList[i].CanTeleportTo(character, false))
					return sortedDungeonList[i].difficultyLevel;
			}
			return 0;
		}

		public Guid GetDungeonByLevel(int dungeonLevel, bool includeSceneGroup = false)
		{
			for (int i = 0; i < sortedDungeonList.Count; ++i)
			{
				Scene s = sortedDungeonList[i];
				if (s.difficultyLevel == dungeonLevel)
				{
					// A scene-group entry at the requested level is skipped, and the search
					// continues to other scenes at the same level.
					if (s.sceneOptions.isSceneGroup && !includeSceneGroup)
						continue;
					return s.templateId;
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Scans all templates in their own order, not the sorted list, and skips towns;
		/// floorNumber -1 returns the first scene of the group on any floor.
		/// </summary>
		public Scene FindScene(SceneGroup sceneGroup, int floorNumber = -1)
		{
			for (int i = 0; i < templatePrefabs.Count; ++i)
			{
				Scene s = templatePrefabs[i] as Scene;
				if (!s || s.sceneOptions.isTown)
					continue;

                if (s.sceneGroup != sceneGroup)
                    continue;

				if (floorNumber == -1 || s.floorNumber == floorNumber)
					return s;
			}
			return null;
		}

		public void SetDungeonMasterLevel(Character character, int dungeonLevel)
		{
			// Walks from the easiest entry upward and stops at the first harder one; with
			// difficulties [5,3,1] and level 3, entries 1 and 3 are toggled.
			for (int i = sortedDungeonList.Count - 1; i >= 0; --i)
			{
				if (sortedDungeonList[i].difficultyLevel > dungeonLevel)
					return;
				sortedDungeonList[i]._ToggleKillBoss(character);
                if (AppManager.instance.isDemo)
                {
                    character.sceneData.SetDownloaded(sortedDungeonList[i], true);
                    character.sceneData.SetRewarded(sortedDungeonList[i], true);
                }
			}
		}

		public void SetDungeonMasterLevel(Character character, SceneGroup sceneGroup, int floorNumber)
		{
			Scene s = FindScene(sceneGroup, floorNumber);
			// An unknown group or floor leaves progress unchanged.
			if (s)
				SetDungeonMasterLevel(character, s.difficultyLevel);
		}

		public void RefreshAutoPlayableScenes()
		{
			if (!D.selfCharacter)
				return;

			// Both levels are recomputed first because the set below is built from
			// dungeonMasterLevel.
			D.selfCharacter.dungeonLevel = GetDungeonLevel(D.selfCharacter);
			D.selfCharacter.dungeonMasterLevel = GetDungeonMasterLevel(D.selfCharacter);

			int dungeonMasterLevel = D.selfCharacter.dungeonMasterLevel;
			mAutoPlayScenes.Clear();
			for (int i = 0; i < sortedDungeonList.Count; ++i)
			{
				// With master level 3, difficulties 1 and 3 are added, and 5 only if it is always
				// auto-playable.
				if (sortedDungeonList[i].alwaysAutoPlayable || sortedDungeonList[i].difficultyLevel <= dungeonMasterLevel)
					mAutoPlayScenes.Add(sortedDungeonList[i]);
			}
		}

		public bool IsAutoPlayable(Scene scene)
		{
			if (!D.selfCharacter)
				return false;

			if (scene.alwaysAutoPlayable)
				return true;

			// This check also requires scene.isMastered and reads the stored dungeonMasterLevel
			// without recomputing it, so it can disagree with the cached set.
			return scene.difficultyLevel <= D.selfCharacter.dungeonMasterLevel && scene.isMastered;
		}

		public int autoPlaySceneCount
		{
			get { return mAutoPlayScenes.Count; }
		}

		public bool IsInAutoPlayScenes(Scene scene)
		{
			return mAutoPlayScenes.Contains(scene);
		}

		public DropRateScaler GetDropRateScaler(int dungeonLevelDiff)
		{
			if (dropRateScalerList.Count == 0)
				return null;
			// A negative gap (a harder scene) maps to entry 0; with 5 entries, a gap of 7 maps to
			// entry 4.
			dungeonLevelDiff = Mathf.Clamp(dungeonLevelDiff, 0, dropRateScalerList.Count - 1);
			return dropRateScalerList[dungeonLevelDiff];
		}

		private void Debug()
		{
		}

		public float GetDropRateScale(Character character, Item item, bool fromPlayer = false)
		{
			if (!character)
				return 1f;

			if (AppManager.debugMode)
			{
				if (character.isPlayer)
					Debug();
			}

			var forGold = item.isGold;
			float scale = 1f;

			// The hot-time boost applies only to monster drops: gold uses the count scale and
			// other items use the rate scale, times 1 + HotTimeBonus; a scale of 2 with a bonus of
			// 0.5 gives 3.
			if (!fromPlayer)
			{
				if (character.isPlayingHotTime)
				{
					scale = forGold ? item.hotTimeDropCountScale : item.hotTimeDropRateScale;
					scale *= 1f + character.factorContainer.HotTimeBonus;
				}
			}

			Scene s = character.controller.combatScene;
			if (!s)
				return scale;
			if (!s.sceneOptions.allowDropRatePenalty)
				return scale;
			// Difficulty is read from the template rather than the live scene instance.
			s = s.template as Scene;

			// A character at dungeonLevel 10 in a difficulty-7 scene gets scaler index 3.
			DropRateScaler scaler = GetDropRateScaler(character.dungeonLevel - s.difficultyLevel);
			if (scaler == null)
				return scale;

			// The result is the hot-time scale times one scaler field, e.g. 3 × 0.5 = 1.5.
			if (fromPlayer)
			{
				if (forGold)
					return scale * scaler.playerGoldScale;
				else
					return scale * scaler.playerItemScale;
			}
			else
			{
				if (forGold)
					return scale * scaler.monsterGoldScale;
				else
					return scale * scaler.monsterItemScale;
			}
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			if (D.selfScene)
				D.selfScene.DrawAdmin();

			if (D.selfCharacter)
			{
				UnityGUI.Label(string.Format("DungeonLevel ({0}), DungeonMasterLevel ({1})", D.selfCharacter.dungeonLevel, D.selfCharacter.dungeonMasterLevel), string.Empty);
			}

			// Lists each penalty-allowed dungeon with its difficulty, level gap and the scaler
			// that gap selects.
			for (int i = 0; i < sortedDungeonList.Count; ++i)
			{
				Scene s = sortedDungeonList[i];
				if (!s.sceneOptions.allowDropRatePenalty)
					continue;

				var levelDiff = D.selfCharacter.dungeonLevel - s.difficultyLevel;
				var scaler = GetDropRateScaler(levelDiff);
				UnityGUI.Label(string.Format("{0} ({1}, {2}) - {3}", s.templateName, s.difficultyLevel, levelDiff, scaler == null ? string.Empty : scaler.ToString()), string.Empty);
			}
		}
	}
}
