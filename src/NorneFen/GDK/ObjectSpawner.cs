/*
 * Holds a list of weighted spawn entries and picks from it in four ways: an independent roll per
 * entry, weighted draws with replacement, weighted draws without replacement, and a proportional
 * split of a fixed count. Two spawner classes, one a DataContainer serialized with Json.NET and
 * one plain serializable, expose the same list and forward to the static helper's extension
 * methods, which reach the list through GetSpawnData<List<T>>. Entries whose isValid is false are
 * skipped by every dice method, and DiceFixedCount also writes scratch state into each entry's
 * _floatCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorneFen.GDK
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class ObjectSpawnDataBase : IDataContainer
	{
		/// <summary>
		/// Only spawnRate is written to JSON because the class opts members in; it acts as a
		/// relative weight for the draw methods and as a threshold compared against a roll in
		/// DiceEach.
		/// </summary>
		[JsonProperty]
		public float spawnRate;
		/// <summary>
		/// Scratch value kept between DiceFixedCount's two passes, holding the fractional share
		/// left after flooring.
		/// </summary>
		[NonSerialized]
		public float _floatCount;

		public virtual bool isValid => true;
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class ObjectSpawnerGeneric_M<T> : DataContainer, IObjectSpawner where T : ObjectSpawnDataBase, new()
	{
		/// <summary>
		/// Replace makes Json.NET build a new list on load instead of appending loaded entries to
		/// the one created by the initializer.
		/// </summary>
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
		[CustomList(0, "OnDrawSpawnList")]
		public List<T> spawnDataList = new List<T>();

		public virtual Type spawnType { get { return typeof(T); } }
		public virtual int spawnDataCount { get { return this.spawnDataList.Count; } }

		/// <summary>
		/// Returns null when the list is not of type L, so the helpers'
		/// GetSpawnData&lt;List&lt;T&gt;&gt; calls only work when their T matches this spawner's T.
		/// </summary>
		public L GetSpawnData<L>() where L : class, IList => this.spawnDataList as L;
		public virtual void AddSpawnData()
		{
			this.AddSpawnData<T>();
		}
		public virtual void RemoveSpawnData(int index)
		{
			this.RemoveSpawnData<T>(index);
		}
		public virtual ObjectSpawnDataBase GetSpawnData(int index)
		{
			return this.GetSpawnData<T>(index);
		}
		public void DiceEach(List<T> spawns, float maxRate = 1, float rateScale = 1, Func<T, float> onAdjustRate = null, bool clear = true) => this.DiceEach<T>(spawns, maxRate, rateScale, onAdjustRate, clear);
		public void DiceCount(List<T> spawns, int count, bool clear = true) => this.DiceCount<T>(spawns, count, clear);
		public void DiceCountAndRemove(List<T> spawns, int count, bool clear = true) => this.DiceCountAndRemove<T>(spawns, count, clear);
		public void DiceFixedCount(List<T> spawns, int count, bool clear = true) => this.DiceFixedCount<T>(spawns, count, clear);
	}

	[Serializable]
	public class ObjectSpawnerGeneric_NM<T> : IObjectSpawner
		where T : ObjectSpawnDataBase, new()
	{
		public List<T> spawnDataList = new List<T>();

		public virtual Type spawnType { get { return typeof(T); } }
		public virtual int spawnDataCount { get { return this.spawnDataList.Count; } }

		public L GetSpawnData<L>() where L : class, IList => this.spawnDataList as L;
		public virtual void AddSpawnData()
		{
			this.AddSpawnData<T>();
		}
		public virtual void RemoveSpawnData(int index)
		{
			this.RemoveSpawnData<T>(index);
		}
		public virtual ObjectSpawnDataBase GetSpawnData(int index)
		{
			return this.GetSpawnData<T>(index);
		}
		public void DiceEach(List<T> spawns, float maxRate = 1, float rateScale = 1, Func<T, float> onAdjustRate = null, bool clear = true) => this.DiceEach<T>(spawns, maxRate, rateScale, onAdjustRate, clear);
		public void DiceCount(List<T> spawns, int count, bool clear = true) => this.DiceCount<T>(spawns, count, clear);
		public void DiceCountAndRemove(List<T> spawns, int count, bool clear = true) => this.DiceCountAndRemove<T>(spawns, count, clear);
		public void DiceFixedCount(List<T> spawns, int count, bool clear = true) => this.DiceFixedCount<T>(spawns, count, clear);
	}

	public static class ObjectSpawnerHelper
	{
		public static void AddSpawnData<T>(this IObjectSpawner spawner) where T : ObjectSpawnDataBase, new()
		{
			// New entries start with default fields, so spawnRate is 0 until set.
			spawner.GetSpawnData<List<T>>().Add(new T());
		}
		public static void RemoveSpawnData<T>(this IObjectSpawner spawner, int index) where T : ObjectSpawnDataBase, new()
		{
			// Out-of-range indexes are ignored rather than thrown.
			if (index < 0 || index >= spawner.spawnDataCount)
				return;
			spawner.GetSpawnData<List<T>>().RemoveAt(index);
		}
		public static T GetSpawnData<T>(this IObjectSpawner spawner, int index) where T : ObjectSpawnDataBase, new()
		{
			var spawnDataList = spawner.GetSpawnData<List<T>>();
			if (index < 0 || index >= spawner.spawnDataCount)
				return null;
			// A null slot is filled with a fresh T, so callers receive null only for an
			// out-of-range index.
			if (spawnDataList[index] == null)
				spawnDataList[index] = new T();
			return spawnDataList[index];
		}

		/// <summary>
		/// Sums spawnRate over valid entries, used as the upper bound of the weighted roll; e.g.
		/// rates 1, 3 and an invalid 5 give 4.
		/// </summary>
		public static float CalcTotalRate(this IObjectSpawner spawner)
		{
			// 스폰 총 확률 계산.
			var totalSpawnRate = 0f;
			for (var i = 0; i < spawner.spawnDataCount; ++i)
			{
				var spawnData = spawner.GetSpawnData(i);
				if (spawnData != null && spawnData.isValid)
					totalSpawnRate += spawnData.spawnRate;
			}
			return totalSpawnRate;
		}
		public static void DiceEach<T>(this IObjectSpawner spawner, List<T> spawns, float maxRate = 1f, float rateScale = 1f, Func<T, float> onAdjustRate = null, bool clear = true) where T : ObjectSpawnDataBase, new()
		{
			if (clear)
				spawns.Clear();

			var spawnDataList = spawner.GetSpawnData<List<T>>();
			for (var i = 0; i < spawnDataList.Count; ++i)
			{
				var spawnData = spawnDataList[i];
				if (!spawnData.isValid)
					continue;
				// Each valid entry is rolled on its own, so anywhere from none to all entries may
				// be added; with maxRate 1, no scaling and spawnRate 0.3 the entry is added about
				// 30% of the time, and a weight of maxRate or more always passes.
				var rate = UnityEngine.Random.Range(0, maxRate - float.Epsilon);
				var scale = 1f;
				if (onAdjustRate != null)
					scale = onAdjustRate(spawnData);
				if (rate < (spawnData.spawnRate * rateScale * scale))
					spawns.Add(spawnData);
			}
		}
		public static void DiceCount<T>(this IObjectSpawner spawner, List<T> spawns, int count = 1, bool clear = true) where T : ObjectSpawnDataBase, new()
		{
			if (clear)
				spawns.Clear();

			var spawnDataList = spawner.GetSpawnData<List<T>>();
			var totalSpawnRate = CalcTotalRate(spawner);

			// 스폰 확률 주사위 굴림.
			if (totalSpawnRate == 0) return;
			for (var i = 0; i < count; ++i)
			{
				// Draws count times with replacement; e.g. rates 1 and 3 give a total of 4, and a
				// roll of 2.5 passes the running sum 1 and stops at 4, picking the second entry,
				// which wins about three draws in four.
				var spawnRate = UnityEngine.Random.Range(0f, totalSpawnRate);
				var offsetSpawnRate = 0f;
				for (var j = 0; j < spawnDataList.Count; ++j)
				{
					var spawnData = spawnDataList[j];
					if (!spawnData.isValid)
						continue;
					offsetSpawnRate += spawnData.spawnRate;
					// Using <= lets a roll equal to the total still land on the last valid entry.
					if (spawnRate <= offsetSpawnRate)
					{
						spawns.Add(spawnData);
						break;
					}
				}
			}
		}
		public static void DiceCountAndRemove<T>(this IObjectSpawner spawner, List<T> spawns, int count, bool clear = true) where T : ObjectSpawnDataBase, new()
		{
			if (clear)
				spawns.Clear();

			// Works on a copy so picked entries can be removed without changing the spawner's own
			// list.
			var spawnDataList = new List<T>(spawner.GetSpawnData<List<T>>());
			for (var i = 0; i < count; ++i)
			{
				// 스폰 총 확률 계산.
				var totalSpawnRate = 0f;
				for (var j = 0; j < spawnDataList.Count; ++j)
				{
					var spawnData = spawnDataList[j];
					if (!spawnData.isValid)
						continue;
					totalSpawnRate += spawnData.spawnRate;
				}
				// Stops early once the remaining entries carry no weight, so spawns may get fewer
				// than count entries; e.g. asking 5 from 3 weighted entries yields at most 3.
				if (totalSpawnRate == 0)
					break;

				// 스폰 확률 주사위 굴림.
				var spawnRate = UnityEngine.Random.Range(0f, totalSpawnRate);
				var offsetSpawnRate = 0f;
				for (int j = 0; j < spawnDataList.Count; ++j)
				{
					var spawnData = spawnDataList[j];
					if (!spawnData.isValid)
						continue;
					offsetSpawnRate += spawnData.spawnRate;
					if (spawnRate <= offsetSpawnRate)
					{
						spawns.Add(spawnData);
						// Removing the pick means the next round recomputes the total without it,
						// so no entry is chosen twice.
						spawnDataList.RemoveAt(j);
						break;
					}
				}
			}
		}
		public static void DiceFixedCount<T>(this IObjectSpawner spawner, List<T> spawns, int count, bool clear = true) where T : ObjectSpawnDataBase, new()
		{
			if (clear)
				spawns.Clear();
			var totalSpawnRate = CalcTotalRate(spawner); // 스폰 총 확률 계산.

			// 스폰 확률 주사위 굴림.
			if (totalSpawnRate == 0)
				return;
			// A pooled copy is sorted so the spawner's own order is left untouched; it is cleared
			// before use and returned at the end.
			var tempSpawns = ObjectPoolManager.New<List<T>>(int.MaxValue);
			tempSpawns.Clear();
			tempSpawns.AddRange(spawner.GetSpawnData<List<T>>());
			for (var i = 0; i < tempSpawns.Count; ++i)
			{
				var spawnData = tempSpawns[i];
				if (!spawnData.isValid)
					continue;
				// Splits count in proportion to weight and adds the whole part of each share at
				// once; e.g. count 5 with rates 1, 1, 2 gives shares 1.25, 1.25, 2.5, adding 1, 1
				// and 2 entries and leaving remainders 0.25, 0.25, 0.5.
				spawnData._floatCount = count * (spawnData.spawnRate / totalSpawnRate);
				int integerCount = UnityEngine.Mathf.FloorToInt(spawnData._floatCount);
				spawnData._floatCount -= integerCount;
				for (int j = 0; j < integerCount; ++j)
					spawns.Add(spawnData);
			}
			// Ordering by largest remainder lets the second pass hand out the places lost to
			// flooring; in the example the third entry, with 0.5, takes the fifth place.
			tempSpawns.Sort(CompareSpawnData);
			for (var i = 0; i < tempSpawns.Count; ++i)
			{
				var spawnData = tempSpawns[i];
				if (!spawnData.isValid)
					continue;
				// Each entry gets at most one extra place, and filling stops as soon as count is
				// reached.
				if (spawns.Count >= count)
					break;
				spawns.Add(spawnData);
			}
			tempSpawns.Clear();
			ObjectPoolManager.Return(tempSpawns);
		}
		/// <summary>
		/// Puts valid entries before invalid ones, then orders by _floatCount from largest to
		/// smallest; otherwise equal entries compare as 0.
		/// </summary>
		private static int CompareSpawnData<T>(T s1, T s2) where T : ObjectSpawnDataBase
		{
			if (!s1.isValid && s2.isValid)
				return 1;
			else if (s1.isValid && !s2.isValid)
				return -1;
			else if (s1._floatCount > s2._floatCount)
				return -1;
			else if (s1._floatCount < s2._floatCount)
				return 1;
			return 0;
		}
	}
}
