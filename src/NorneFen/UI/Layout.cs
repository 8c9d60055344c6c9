/*
 * Stores named snapshots of the listed cameras, transforms and rect transforms, and restores them
 * by name. SaveLayout writes the current state into the LayoutItem whose name matches
 * currentLayoutName, adding a new item if none matches. ApplyaLayout makes a name current and
 * replays that item's snapshot.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.UI
{
	public class Layout : MonoBehaviour
	{
		public string currentLayoutName;

		[EditorButton("SaveLayout")] public bool saveLayout;
		[EditorButton("_ApplyLayout")] public bool applyLayout;

		public List<Camera> layoutCameras = new List<Camera>();
		public List<Transform> layoutTransforms = new List<Transform>();
		public List<RectTransform> layoutRectTransforms = new List<RectTransform>();

		public List<LayoutItem> layouts = new List<LayoutItem>();

		/// <summary>
		/// Only the first item with a matching name is overwritten.
		/// </summary>
		public void SaveLayout()
		{
			for (int i = 0; i < layouts.Count; i++)
			{
				LayoutItem layoutItem = layouts[i];
				if (layoutItem.layoutName == currentLayoutName)
				{
					layoutItem.Save(this);
					return;
				}
			}
			// 리스트에 없으면 새로 추가
			LayoutItem newItem = new LayoutItem();
			newItem.layoutName = currentLayoutName;
			newItem.Save(this);
			layouts.Add(newItem);
		}

		public void _ApplyLayout()
		{
			ApplyaLayout(currentLayoutName);
		}

		public void ApplyaLayout(string layoutName)
		{
			// The name becomes current even when no snapshot matches, so a later SaveLayout
			// creates an item under that name.
			currentLayoutName = layoutName;
			for (int i = 0; i < layouts.Count; i++)
			{
				LayoutItem layoutItem = layouts[i];
				if (layoutItem.layoutName == layoutName)
				{
					layoutItem.Apply();
					return;
				}
			}
			// 리스트에 없으면 저장된 레이아웃이 없는 것
			LogMon.LogError("Layout.ApplyLayout() error : can't find layout(" + layoutName + ") !!!");
		}
	}
}
