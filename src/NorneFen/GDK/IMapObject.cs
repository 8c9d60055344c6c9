/*
 * Map-placed object that keeps MapObjectInfo both keyed by Map and as a list, exposes its
 * GameObject and Transform, and has add and remove callbacks.
 */
using System.Collections.Generic;
using NorneFen;

namespace NorneFen.GDK
{
	public interface IMapObject
	{
		Dictionary<Map, MapObjectInfo> mapInfoDict { get; }
		List<MapObjectInfo> mapInfoList { get; }
		MapIcon mapIconPrefab { get; }
		
		UnityEngine.GameObject gameObject { get; }
		UnityEngine.Transform transform { get; }
		bool isMapPivot { get; }
		bool rotateMapObject { get; }

		void OnAddedMap(Map map);
		void OnRemovedMap(Map map);
	}
}
