/*
 * Spawn data list with a count, generic IList access, add, removal by index, and lookup of an
 * ObjectSpawnDataBase by index. The type L must be an IList class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NorneFen.GDK
{
	public interface IObjectSpawner : IDataContainer
	{
		Type spawnType { get; }

		int spawnDataCount { get; }

		L GetSpawnData<L>() where L : class, IList;
		void AddSpawnData();
		void RemoveSpawnData(int index);

		ObjectSpawnDataBase GetSpawnData (int index);
	}
}
