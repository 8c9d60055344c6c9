/*
 * Lists the enabled timed spawns of the scene the local actor is in, one entry per spawn cloned
 * from a hidden template. The scene is polled every frame; on a change the whole list is cleared
 * and rebuilt instead of compared. GetBossMonster returns the first entry whose spawn data is
 * marked as boss, or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
	public class UITimedSpawnList : DataContainer
	{
		public static UITimedSpawnList instance { get; private set; }

		public UITimedSpawnMonster spawnTemplate;
		private List<UITimedSpawnMonster> spawnMonsters = new List<UITimedSpawnMonster>();
		[NonSerialized] public Scene scene;

		protected virtual void Awake()
		{
			instance = this;

			// Setting the scene here lets Start build the list without Update seeing a change and
			// rebuilding it a second time.
			if (D.selfActor && D.selfActor.scene)
				scene = D.selfActor.scene;
			
			if (spawnTemplate)
				spawnTemplate.gameObject.SetActive(false);
		}

		protected virtual void Start()
		{
			RefreshList();
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
				instance = null;

			ClearList();
		}

		protected virtual void Update()
		{
			Scene newScene = null;
			// With no local actor, newScene stays null, so the list is cleared and stays empty.
			if (D.selfActor)
				newScene = D.selfActor.scene;

			if (scene != newScene)
				OnChangeScene(newScene);
		}

		public void ClearList()
		{
			for (int i = 0; i < spawnMonsters.Count; i++)
			{
				UITimedSpawnMonster spawnMonster = spawnMonsters[i];
				ObjectCacheManager.Destroy(spawnMonster.gameObject);
			}
			spawnMonsters.Clear();
		}

		public UITimedSpawnMonster GetBossMonster()
		{
			for (int i = 0; i < spawnMonsters.Count; i++)
			{
				UITimedSpawnMonster spawnMonster = spawnMonsters[i];
				if (spawnMonster.spawnData.isBoss)
					return spawnMonster;
			}
			return null;
		}

		public void RefreshList()
		{
			// Clearing first means every early return below leaves an empty list.
			ClearList();

			if (!spawnTemplate || !scene || !scene.spawnManager)
				return;

			for (int i = 0; i < scene.spawnManager.timedSpawnList.Count; i++)
			{
				TimedSpawnData spawnData = scene.spawnManager.timedSpawnList[i];
				if (!spawnData.spawnCharacter || !spawnData.enabled)
					continue;

				var spawnMonster = ObjectCacheManager.instance.InstantiateComponent<UITimedSpawnMonster>(spawnTemplate, null, true);
				spawnMonster.spawnData = spawnData;
				spawnMonster.gameObject.SetActive(true);

				// Refresh runs after spawnData is assigned, because it reads that data.
				spawnMonster.Refresh();
				spawnMonsters.Add(spawnMonster);
			}
		}

		void OnChangeScene(Scene scene)
		{
			this.scene = scene;

			RefreshList();
		}
	}
}
