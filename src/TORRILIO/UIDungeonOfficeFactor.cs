/*
 * Provides observable data for one upgrade factor of a dungeon office in a scene. Setting the
 * factor looks up its upgrade item from the manager. Setting the scene drops the cached character
 * upgrade data. Both then call Refresh, which reads the requirements for the current level, sets
 * up the required-item view and notifies observers. The levels, values and upgradability are
 * computed on read from those three sources. Upgrade checks and spends the requirements and
 * monster points, raises the level, refreshes and tells other containers of this type to refresh
 * their level.
 */
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
	public class UIDungeonOfficeFactor : NorneFen.DataContainer
	{
		#region < Property Methods >

		[SerializeField] DungeonOfficeFactor _factor;

		[NorneFen.DataObservable]
		public DungeonOfficeFactor factor
		{
			get { return _factor; }
			set { if (this.CheckUpdateData ("factor", ref _factor, value)) OnChangeFactor (); }
		}

		bool mIsSelected;

		[NorneFen.DataObservable]
		public bool isSelected
		{
			get { return mIsSelected; }
			set { this.CheckUpdateData ("isSelected", ref mIsSelected, value); }
		}

		[NorneFen.DataObservable]
		public int currentLevel
		{
			get { return upgradeData != null ? upgradeData.GetLevel (factor) : 0; }
		}

		[NorneFen.DataObservable]
		public int nextLevel
		{
			// E.g. level 4 with max 5 gives 5; at level 5 it stays 5.
			get { return hasNextLevel ? (currentLevel + 1) : currentLevel; }
		}

		[NorneFen.DataObservable]
		public bool hasNextLevel
		{
			// True when no upgrade item is set, so a factor with no data counts as upgradable in
			// level terms.
			get { return upgradeItem == null || currentLevel < upgradeItem.maxLevel; }
		}

		[NorneFen.DataObservable]
		public bool isUpgradable
		{
			// Reads the requirements cached by the last Refresh, not a fresh lookup.
			get
			{
				if (!D.selfCharacter || requirements == null || upgradeData == null)
					return false;

				// 몬스터 포인트 확인.
				if (requirements.monsterPoint > upgradeData.monsterPoint)
					return false;

				// 비용 및 아이템 확인.
				return requirements.IsSatisfied (D.selfCharacter);
			}
		}

		[NorneFen.DataObservable]
		public float currentValue
		{
			get { return upgradeItem != null ? upgradeItem.GetValue (currentLevel) : 0f; }
		}

		[NorneFen.DataObservable]
		public float currentPercent
		{
			// Values are fractions shown as percent: 0.15 becomes 15.
			get { return currentValue * 100f; }
		}

		[NorneFen.DataObservable]
		public float nextValue
		{
			get { return upgradeItem != null ? upgradeItem.GetValue (nextLevel) : 0f; }
		}

		[NorneFen.DataObservable]
		public float nextPercent
		{
			get { return nextValue * 100f; }
		}

		Scene mScene;

		[NorneFen.DataObservable]
		public Scene scene
		{
			get { return mScene; }
			set { if (this.CheckUpdateData ("scene", ref mScene, value)) OnChangeScene (); }
		}

		DungeonOffice.UpgradeData mUpgradeData;

		/// <summary>
		/// Gets the upgradeData.
		/// </summary>
		public DungeonOffice.UpgradeData upgradeData
		{
			// Cached once it is found; if the character or scene is missing, it stays null and is
			// looked up again on the next read.
			get
			{
				if (mUpgradeData == null && D.selfCharacter && scene)
					mUpgradeData = D.selfCharacter.dungeonOffice.GetUpgradeData (scene.templateId);

				return mUpgradeData;
			}
		}

		[NorneFen.DataObservable]
		public int currentMonsterPoint
		{
			get { return upgradeData != null ? upgradeData.monsterPoint : 0; }
		}

		[NorneFen.DataObservable]
		public NorneFen.GDK.ItemReferer requiredItemRef
		{
			// Only the first required item is exposed.
			get { return requirements != null && requirements.itemList.Count > 0 ? requirements.itemList[0].itemRef : null; }
		}
		[NorneFen.DataObservable]
		public bool showRequiredItem
		{
			// True when there is no scene or when a required item exists.
			get { return scene == null || requiredItem; }
		}
		[NorneFen.DataObservable]
		public Item requiredItem
		{
			get { return requiredItemRef != null ? requiredItemRef.item as Item : null; }
		}
		public UIItem uiRequiredItem
		{
			get { return requiredItemSpawner ? requiredItemSpawner.uiTemplateRef as UIItem : null; }
		}

		#endregion

		#region < Attributes >

		public NorneFen.EventDelegates1<UIDungeonOfficeFactor> onClick = new NorneFen.EventDelegates1<UIDungeonOfficeFactor> ();

		[NorneFen.DataObservable]
		public DungeonOfficeManager.UpgradeItem upgradeItem;
		[NorneFen.DataObservable]
		public DungeonOfficeRequirements.FactorLevelRequirements requirements;

		public NorneFen.UI.UITemplateRefSpawner requiredItemSpawner;

		[NorneFen.EditorButton ("TestLevelUp")]
		public bool testLevelUp;
		[NorneFen.EditorButton ("TestLevelDown")]
		public bool testLevelDown;

		#endregion

		#region < Methods >

		public void TestLevelUp ()
		{
			// Fetches the upgrade data directly rather than through the cached property.
			var upgradeData = D.selfCharacter && scene ? D.selfCharacter.dungeonOffice.GetUpgradeData (scene.templateId, true) : null;
			if (upgradeData == null || upgradeItem == null)
				return;

			var level = upgradeData.GetLevel (factor);
			// Raises the level by one only below the maximum, but refreshes either way.
			if (level < upgradeItem.maxLevel)
				D.selfCharacter.dungeonOffice.SetUpgradeLevel (scene.templateId, factor, level + 1);

			Refresh ();
			// Notifies every container of this type, so other factors showing the same data update
			// too.
			NorneFen.ManagerBase< NorneFen.DataManager >.instance.RefreshData (GetType (), "currentLevel");
		}

		public void TestLevelDown ()
		{
			if (upgradeData == null || upgradeItem == null)
				return;

			var level = upgradeData.GetLevel (factor);
			// The level cannot go below 0.
			if (level > 0)
				D.selfCharacter.dungeonOffice.SetUpgradeLevel (scene.templateId, factor, level - 1);

			Refresh ();
			NorneFen.ManagerBase< NorneFen.DataManager >.instance.RefreshData (GetType (), "currentLevel");
		}

		protected virtual void OnChangeScene ()
		{
			if (NorneFen.AppManager.debugMode)
				NorneFen.LogMon.Log ("UIDungeonOfficeFactor.OnChangeScene() : scene (" + (scene ? scene.debugInfo : string.Empty) + ")");

			// The cached upgrade data belongs to the old scene, so it is cleared before Refresh
			// reads it again.
			mUpgradeData = null;
			Refresh ();
		}

		protected virtual void OnChangeFactor ()
		{
			if (NorneFen.AppManager.debugMode)
				NorneFen.LogMon.Log ("UIDungeonOfficeFactor.OnChangeFactor() : factor (" + factor.ToString () + ")");

			// 업그레이드 설정.
			upgradeItem = NorneFen.ManagerBase< DungeonOfficeManager >.instance.GetUpgradeItem (factor);
			Refresh ();
		}

		public void Refresh ()
		{
			if (scene && scene.dungeonOfficeRequirements)
				requirements = scene.dungeonOfficeRequirements.GetFactorLevelRequirements (factor, currentLevel);

			else
				requirements = null;

			if (requiredItemSpawner)
			{
				// An empty required item clears the spawner's template.
				requiredItemSpawner.template = requiredItem;

				if (uiRequiredItem && requiredItem)
				{
					uiRequiredItem.itemBag = D.selfCharacter.itemInventory;
					// Points the spawned item view at the character's inventory and the needed
					// count, so it can compare what is owned with what is required.
					uiRequiredItem.needCount = requiredItemRef.itemCount;
				}
			}

			this.UpdateData ();
		}

		public void OnClick ()
		{
			onClick.Invoke (this);
		}

		/// <summary>
		/// Returns false without changes unless the scene, requirements, next level and satisfied
		/// costs are all present; otherwise it spends them in order and returns true.
		/// </summary>
		public bool Upgrade ()
		{
			if (!D.selfCharacter || !scene || !scene.dungeonOfficeRequirements)
				return false;

			// 최대 레벨 확인.
			if (!hasNextLevel)
				return false;

			// 업그레이드 요구사항 확인.
			var requirements1 = scene.dungeonOfficeRequirements.GetFactorLevelRequirements (factor, currentLevel);
			if (requirements1 == null)
				return false;

			// 요구사항 항목 만족 여부 확인.
			if (!isUpgradable)
				return false;

			// 요구사항 처리.
			requirements1.Consume (D.selfCharacter);

			// 몬스터 포인트 업그레이드 요구사항.
			upgradeData.monsterPoint -= requirements1.monsterPoint;

			// 업그레이드 레벨 상승.
			D.selfCharacter.dungeonOffice.SetUpgradeLevel (scene.templateId, factor, nextLevel);
			Refresh ();

			NorneFen.ManagerBase< NorneFen.DataManager >.instance.RefreshData (GetType (), "currentLevel");

			return true;
		}

		#endregion
	}
}
