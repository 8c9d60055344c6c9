/*
 * Moves this camera between center and top poses in step with UIMainLayout, and can also fly it to
 * a structure. Awake subscribes to onChangeCenterPosition, and each change lerps field of view,
 * local position and rotation by the layout's centerPosition; ChangedCenterPosition does the same
 * on direct call. ProcessMoveTo tweens to an offset from a transform with UIs disabled. Registered
 * dialogs, when closed, unregister themselves and call ReturnMove to tween back to the pose for
 * the current layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using NorneFen.UI;

using UnityEngine;

namespace TORRILIO
{
	[RequireComponent(typeof(Camera))]
	public class UIMainLayoutCamera : MonoBehaviour
	{
		private Camera mCamera = null;

		[Serializable]
		public class StructurePosition
		{
			public StructureType structureType;
			public Vector3 position;
			public Vector3 rotation;
		}

		public Vector3 positionTop;
		public Vector3 rotationTop;
		public Vector3 positionCenter;
		public Vector3 rotationCenter;
		/// <summary>
		/// x is the field of view at center (0) and y at top (1); the defaults give 45 at 0.5.
		/// </summary>
		public Vector2 fovs = new Vector2(30f, 60f);

		public float structureDuration = 0.5f;
		public iTween.EaseType structureEase = iTween.EaseType.easeOutExpo;

		/// <summary>
		/// Offset added to the target's world position, plus the absolute rotation, used by
		/// ProcessMoveTo.
		/// </summary>
		public StructurePosition structurePosition = new StructurePosition();
		public List<StructurePosition> structureList = new List<StructurePosition>();

		public static UIMainLayoutCamera instance {
			get;
			private set;
		}
	
		protected virtual void Awake() {
			instance = this;

			mCamera = GetComponent<Camera>();
			
			UIMainLayout.onChangeCenterPosition.Add(OnChangeCenterPostion);
		}

		/// <summary>
		/// Detaches from every registered dialog still alive, so closing one later does not call
		/// back into a destroyed camera.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if(instance == this) instance = null;
			
			UIMainLayout.onChangeCenterPosition.Remove(OnChangeCenterPostion);
			
			// Flush all registerd dialogs
			for(int i = 0; i < mDialogList.Count; ++i)
			{
				if(mDialogList[i])
					mDialogList[i].onCloseDialog.Remove(OnCloseDialog);
			}
			mDialogList.Clear();
		}
		
		protected virtual void OnChangeCenterPostion(UIMainLayout layout)
		{
			mCamera.fieldOfView = Mathf.Lerp(fovs.x, fovs.y, layout.centerPosition);
			
			transform.localPosition = Vector3.Lerp(positionCenter, positionTop, layout.centerPosition);
			transform.localRotation = Quaternion.Euler(Vector3.Lerp(rotationCenter, rotationTop, layout.centerPosition));
		}
		
		/// <summary>
		/// Fetches the camera itself in case Awake has not run, as when UIMainLayout.EditorMoveTo
		/// calls this in edit mode.
		/// </summary>
		public void ChangedCenterPosition(UIMainLayout layout)
		{
			if(!mCamera) mCamera = GetComponent<Camera>();
			
			OnChangeCenterPostion(layout);
		}
		
		/// <summary>
		/// UIs are disabled under the "MainLayoutCamera" key and re-enabled with the same key once
		/// the tween time has passed.
		/// </summary>
		public IEnumerator ProcessMoveTo(Transform from)
		{
			UIManager.instance.DisableAllUIs("MainLayoutCamera");
			
			Vector3 position = from.position + structurePosition.position;
			Vector3 rotation = structurePosition.rotation;
			
			iTween.MoveTo(gameObject, iTween.Hash("position", position, "easeType", structureEase, "time", structureDuration));
			iTween.RotateTo(gameObject, iTween.Hash("rotation", rotation, "easeType", structureEase, "time", structureDuration));
			
			yield return new WaitForSeconds(structureDuration);
			
			UIManager.instance.EnableAllUIs("MainLayoutCamera");
		}
		
		/// <summary>
		/// Does nothing without a layout instance. It tweens back to the pose for the layout's
		/// current centerPosition with the same duration and ease, leaving field of view unchanged.
		/// </summary>
		public void ReturnMove()
		{
			if(!UIMainLayout.instance) return;
			
			Vector3 position = Vector3.Lerp(positionCenter, positionTop, UIMainLayout.instance.centerPosition);
			Vector3 rotation = Vector3.Lerp(rotationCenter, rotationTop, UIMainLayout.instance.centerPosition);
			
			iTween.MoveTo(gameObject, iTween.Hash("position", position, "easeType", structureEase, "time", structureDuration));
			iTween.RotateTo(gameObject, iTween.Hash("rotation", rotation, "easeType", structureEase, "time", structureDuration));
		}
		
		public void RegisterDialog(DialogBase dialog)
		{
			dialog.onCloseDialog.Add(OnCloseDialog);
			mDialogList.Add(dialog);
		}

		public void UnregisterDialog(DialogBase dialog)
		{
			dialog.onCloseDialog.Remove(OnCloseDialog);
			mDialogList.Remove(dialog);
		}
		
		private List<DialogBase> mDialogList = new List<DialogBase>();
		/// <summary>
		/// Unregisters the dialog before returning, so each registration triggers at most one
		/// return.
		/// </summary>
		protected virtual void OnCloseDialog(DialogBase dlg)
		{
			UnregisterDialog(dlg);
			ReturnMove();
		}
	}
}
