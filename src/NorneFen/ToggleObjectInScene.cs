/*
 * Finds scene objects whose names contain any string in objectNames, and lets a menu index toggle
 * all objects found for one string together. Initialize takes the roots from rootObjs, or from
 * every object in the scene when that list is empty. It walks down each hierarchy, groups matches
 * by the string that matched, and sorts them into active and inactive lists. ToggleObjects flips a
 * group based on its first object's state and keeps those lists in step. ToggleeAttribute is a
 * property attribute that carries only an id string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen
{
	public class ToggleeAttribute : PropertyAttribute
	{
		public string id = string.Empty;

		public ToggleeAttribute( string id )
		{ 
			this.id = id;
		}
	}

	public class ToggleObjectInScene : MonoBehaviour
	{
		public List<GameObject> rootObjs = new List<GameObject>();

		public List<string> objectNames = new List<string>();

		public Dictionary<string, List<GameObject>> objects = new Dictionary<string, List<GameObject>>();

		public List<GameObject> activeObjs = new List<GameObject>();
		public List<GameObject> deactiveObjs = new List<GameObject>();

		public int menuCount
		{
			get { return objectNames.Count; }
		}

		public void Initialize()
		{
			// Refresh RootObject
			if( rootObjs.Count == 0 )
			{
				// FindObjectsOfType returns only active objects, so roots come only from
				// hierarchies that contain an active object.
				GameObject[] allObjects = GameObject.FindObjectsOfType<GameObject>();

				foreach( GameObject obj in allObjects )
				{
					Transform rootObj = obj.transform.root;

					if( rootObjs.Contains( rootObj.gameObject ) )
						continue;
					
					rootObjs.Add( rootObj.gameObject );
				}
			}

			// The collections are not cleared first, so calling Initialize again appends the same
			// matches again.
			foreach( GameObject rootObj in rootObjs )
			{
				if( rootObj == null )
					continue;

				GetObjects( rootObj );
			}
		}

		void GetObjects( GameObject obj )
		{
			// Names are tested as substrings in list order, so an object matching several strings
			// is grouped only under the first.
			foreach( string objName in objectNames )
			{
				if( string.IsNullOrEmpty( objName ) )
					continue;

				// A match does not descend into its children. An object that matches no name
				// has its children searched once.
				if( obj.name.Contains( objName ) )
				{
					List<GameObject> currObjs;

					if( !objects.TryGetValue( objName, out currObjs ) )
					{
						currObjs = new List<GameObject>();
						objects.Add( objName, currObjs );
					}

					currObjs.Add( obj );

					if( obj.activeSelf )
						activeObjs.Add( obj );
					else
						deactiveObjs.Add( obj );

					return;
				}
			}

			int count = obj.transform.childCount;
			
			for( int i = 0; i < count; ++i )
				GetObjects( obj.transform.GetChild(i).gameObject );
		}

		public void ToggleObjects( int index )
		{
			if( menuCount == 0 )
				return;

			// An out-of-range index is clamped; for example, 7 with three names selects the last
			// name.
			index = Mathf.Clamp( index, 0, menuCount-1 );

			string objName = objectNames[ index ];

			List<GameObject> objs;

			if( objects.TryGetValue( objName, out objs ) )
			{
				// The new state is the opposite of the first object's, so a mixed group ends up
				// all on or all off.
				bool enableObjs = !objs[0].activeSelf;

				foreach( GameObject obj in objs )
				{
					obj.SetActive( enableObjs );

					if( enableObjs )
					{
						deactiveObjs.Remove( obj );
						activeObjs.Add( obj );
					}
					else
					{
						activeObjs.Remove( obj );
						deactiveObjs.Add( obj );
					}
				}
			}
		}

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void Update()
		{
		}

		protected virtual void OnDestroy()
		{
		}
	}
}
