using System;
using System.Collections.Generic;

namespace NorneFen
{
	/// <summary>
	/// The shared pools, one to an object type: New takes an instance from the type's pool (made
	/// on first use), Return hands it back. Instances come back as they were left, so callers
	/// clear them (the list helpers clear lists).
	/// </summary>
	public static class ObjectPoolManager
	{
		/// <summary>
		/// The starting capacity of a pool made without one.
		/// </summary>
		public static int initialPoolSize = 16;

		private static Dictionary<Type, IObjectPool> mPools = new Dictionary<Type, IObjectPool>();
		private static List<IObjectPool> mPoolList = new List<IObjectPool>();

		#region Pools
		/// <summary>
		/// Registers a pool for its objectType, in place of any pool the type had.
		/// </summary>
		public static void AddObjectPool(IObjectPool pool)
		{
			if (pool == null)
				return;

			lock (mPools)
			{
				IObjectPool oldPool;
				if (mPools.TryGetValue(pool.objectType, out oldPool))
					mPoolList.Remove(oldPool);

				mPools[pool.objectType] = pool;
				mPoolList.Add(pool);
			}
		}

		/// <summary>
		/// The pool of T; with create, an ObjectPool&lt;T&gt; is made and registered when T has none.
		/// </summary>
		public static IObjectPool GetObjectPool<T>(bool create) where T : class, new()
		{
			lock (mPools)
			{
				IObjectPool pool;
				if (!mPools.TryGetValue(typeof(T), out pool) && create)
				{
					pool = new ObjectPool<T>();
					AddObjectPool(pool);
				}
				return pool;
			}
		}

		private static IObjectPool GetObjectPool(Type type, bool create)
		{
			lock (mPools)
			{
				IObjectPool pool;
				if (!mPools.TryGetValue(type, out pool) && create)
				{
					pool = (IObjectPool)Activator.CreateInstance(typeof(ObjectPool<>).MakeGenericType(type));
					AddObjectPool(pool);
				}
				return pool;
			}
		}
		#endregion

		#region New & Return
		/// <summary>
		/// An instance of T, held for at most maxUseTime ticks unless returned sooner.
		/// </summary>
		public static T New<T>(int maxUseTime = int.MaxValue) where T : class, new()
		{
			var pool = GetObjectPool<T>(true);
			var typedPool = pool as ObjectPool<T>;
			return typedPool != null ? typedPool.New(maxUseTime) : pool.NewObject(maxUseTime) as T;
		}

		public static object New(Type type, int maxUseTime = int.MaxValue)
		{
			return GetObjectPool(type, true).NewObject(maxUseTime);
		}

		/// <summary>
		/// Hands an instance back to the pool of its type; null, or an object of a type that has
		/// no pool, is ignored.
		/// </summary>
		public static void Return(object obj)
		{
			if (obj == null)
				return;

			var pool = GetObjectPool(obj.GetType(), false);
			if (pool != null)
				pool.Return(obj);
		}

		public static void Return<T>(T obj) where T : class
		{
			Return((object)obj);
		}

		/// <summary>
		/// An empty pooled list.
		/// </summary>
		public static List<T> NewList<T>()
		{
			var list = New<List<T>>();
			list.Clear();
			return list;
		}

		/// <summary>
		/// Clears the list and hands it back.
		/// </summary>
		public static void ReturnList<T>(List<T> list)
		{
			if (list == null)
				return;

			list.Clear();
			Return(list);
		}
		#endregion

		#region Admin
		/// <summary>
		/// One foldout line per pool (type, in use / made), the pool's own view when opened.
		/// </summary>
		public static void DrawAdmin()
		{
			IObjectPool[] pools;
			lock (mPools)
			{
				pools = mPoolList.ToArray();
			}

			for (int i = 0; i < pools.Length; i++)
			{
				IObjectPool pool = pools[i];
				pool.isAdminOpened = UnityGUI.Toggle(pool.objectType.Name + " (" + pool.instancedCount + "/" + pool.totalObjectCount + ")", pool.isAdminOpened);
				if (pool.isAdminOpened)
					pool.DrawAdmin();
			}
		}
		#endregion
	}
}
