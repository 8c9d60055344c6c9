using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// A building of the town layout. A click moves the layout camera to it (to the pose the camera
	/// keeps for its structure type), then opens its dialog; the camera goes back when the dialog
	/// closes. A shop building opens the shop of its type (Shop_Equipment to Shop_Cash give
	/// ItemShop Equipment to Cash), at its structure's level. The enabled buildings can be clicked
	/// by type from code.
	/// </summary>
	public class UIStructure : NorneFen.GDK.UIStructure
	{
		public static List<UIStructure> instances = new List<UIStructure>();

		public StructureType structureType = StructureType.None;

		[DialogType]
		public string dialogType = string.Empty;

		protected virtual void OnEnable()
		{
			if (!instances.Contains(this))
				instances.Add(this);
		}

		protected virtual void OnDisable()
		{
			instances.Remove(this);
		}

		[DataFunction]
		public override void OnClickStructure()
		{
			base.OnClickStructure();

			if (isActiveAndEnabled)
				StartCoroutine(ProcessOpenDialog());
		}

		IEnumerator ProcessOpenDialog()
		{
			UIMainLayoutCamera layoutCamera = UIMainLayoutCamera.instance;
			if (layoutCamera)
			{
				for (int i = 0; i < layoutCamera.structureList.Count; ++i)
				{
					if (layoutCamera.structureList[i].structureType == structureType)
					{
						layoutCamera.structurePosition = layoutCamera.structureList[i];
						break;
					}
				}

				yield return layoutCamera.ProcessMoveTo(transform);
			}

			if (string.IsNullOrEmpty(dialogType) || !DialogManager.instance)
				yield break;

			DialogBase dialog = DialogManager.instance.OpenDialog<DialogBase>(dialogType);
			if (!dialog)
				yield break;

			UIDlgItemShop shop = dialog as UIDlgItemShop;
			if (shop && structureType >= StructureType.Shop_Equipment && structureType <= StructureType.Shop_Cash)
			{
				ItemShop shopType = ItemShop.Equipment + (structureType - StructureType.Shop_Equipment);
				shop.SetupShop(structure ? structure.upgradeLevel : 0, shopType, null);
			}

			if (layoutCamera)
				layoutCamera.RegisterDialog(dialog);
		}

		/// <summary>
		/// The enabled building of the type; null when there is none.
		/// </summary>
		public static UIStructure FindStructure(StructureType structureType)
		{
			for (int i = 0; i < instances.Count; ++i)
			{
				if (instances[i] && instances[i].structureType == structureType)
					return instances[i];
			}
			return null;
		}

		/// <summary>
		/// Clicks the building of the type; its dialog opens a little later.
		/// </summary>
		public static bool ClickStructure(StructureType structureType)
		{
			UIStructure uiStructure = FindStructure(structureType);
			if (!uiStructure)
			{
				LogMon.LogWarning("UIStructure.ClickStructure() warning : no structure of type (" + structureType + ") !!!");
				return false;
			}

			uiStructure.OnClickStructure();
			return true;
		}

		/// <summary>
		/// Clicks the building of the type and waits until a new dialog is on top.
		/// </summary>
		public static IEnumerator ProcessClickStructure(StructureType structureType)
		{
			DialogBase oldTopDialog = DialogManager.instance ? DialogManager.instance.topDialog : null;

			if (!ClickStructure(structureType))
				yield break;

			UIStructure uiStructure = FindStructure(structureType);
			while (uiStructure && !string.IsNullOrEmpty(uiStructure.dialogType))
			{
				DialogBase topDialog = DialogManager.instance.topDialog;
				if (topDialog && topDialog != oldTopDialog)
					break;

				yield return null;
			}
		}
	}
}
