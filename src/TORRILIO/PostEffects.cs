/*
 * Turns a camera's post effect components on and off. The component's own enabled flag acts as a
 * master switch: an effect runs only when that flag is set and its bool option is on. The master
 * flag follows the power-saving option at Start and on its change callback, and DisableEffects can
 * clear it. Per-effect options reach it through observer callbacks. Awake registers in the static
 * instance list, the power-saving callback, the global fog export filter and the option observers,
 * and OnDestroy removes the same ones.
 */
namespace TORRILIO
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using NorneFen;

	[RequireComponent (typeof (Camera))]
	public class PostEffects : MonoBehaviour, IDataObserver
	{
		#region < Static Methods >

		/// <summary>
		/// Holds every live instance, added in Awake and removed in OnDestroy.
		/// </summary>
		public static List< PostEffects > instanceList = new List< PostEffects > ();

		public static Type globalFogType
		{
			get { return typeof (UnityStandardAssets.ImageEffects.GlobalFog); }
		}

		#endregion

		#region < Member Methods >

		[Serializable]
		public class PostEffect
		{
			public string		 		effectName;
			public MonoBehaviour		effectComponent;
			[DataContainerItem]
			public string		 		optionItem;
		}

		public Camera camera;
		[DataContainer]
		public OptionManager optionManager;
		[AdvancedList]
		public List< PostEffect > postEffectList = new List< PostEffect > ();

		protected virtual void Awake ()
		{
			instanceList.Add (this);

			// 카메라 설정.
			camera = GetComponent< Camera > ();

			// 절전 모드 설정 변경 이벤트 함수 등록.
			OptionManager.onChangeSavePower.Add (RefreshEffects);
			SceneSettingGeneric< SceneSetting_GlobalFog >.ignoreExport.Add (IgnoreGlobalFog);

			// 포스트 효과 옵션 등록.
			for (int i = 0; i < postEffectList.Count; i++)
			{
				var postEffect = postEffectList[i];
				if (!string.IsNullOrEmpty (postEffect.optionItem))
					optionManager.RegisterObserver (postEffect.optionItem, this);
			}
		}

		protected virtual void Start ()
		{
			// Applied again in Start because RefreshEffects only runs when the power-saving option
			// later changes.
			enabled = !OptionManager.instance.savePower;
			OnChangeOption ();
		}

		protected virtual void OnDestroy ()
		{
			instanceList.Remove (this);

			// 절전 모드 설정 변경 이벤트 함수 해제.
			OptionManager.onChangeSavePower.Remove (RefreshEffects);
			SceneSettingGeneric< SceneSetting_GlobalFog >.ignoreExport.Remove (IgnoreGlobalFog);

			// 포스트 효과 옵션 해제.
			for (int i = 0; i < postEffectList.Count; i++)
			{
				var postEffect = postEffectList[i];
				if (!string.IsNullOrEmpty (postEffect.optionItem))
					optionManager.UnregisterObserver (postEffect.optionItem, this);
			}
		}

		/// <summary>
		/// Returns true whenever power saving is off.
		/// </summary>
		protected virtual bool IgnoreGlobalFog (SceneSetting_GlobalFog setting)
		{
			return !OptionManager.instance.savePower;
		}

		protected virtual void OnChangeOption ()
		{
			// 각 포스트 효과들의 세팅을 변경함.
			for (int i = 0; i < postEffectList.Count; i++)
			{
				var postEffect	= postEffectList[i];
				// An entry without an option name follows the power saving alone; a named option
				// must resolve to a bool.
				var isOn		= string.IsNullOrEmpty (postEffect.optionItem) || (bool)OptionManager.instance.DataClass ().GetDataValue (OptionManager.instance, postEffect.optionItem);

				RefreshOption (postEffect, isOn);
			}
		}

		void RefreshOption (PostEffect effect, bool on)
		{
			// E.g. with the component disabled an effect stays off even if its option is true.
			effect.effectComponent.enabled = (enabled && on);
		}

		public void DisableEffects ()
		{
			enabled = false;
			OnChangeOption ();
		}

		/// <summary>
		/// Unlike DisableEffects, this rereads power saving, so it can turn effects back on.
		/// </summary>
		public void RefreshEffects ()
		{
			enabled = !OptionManager.instance.savePower;
			OnChangeOption ();
		}

		#endregion

		#region < Observer >

		public bool debug
		{
			get { return AppManager.debugMode; }
		}

		public virtual void OnUpdateData (IDataContainer container, string dataName, object dataValue, Type dataType)
		{
			for (int i = 0; i < postEffectList.Count; i++)
			{
				var postEffect = postEffectList[i];
				// Only the first entry with a matching name is updated, because of the break; the
				// value must be a bool.
				if (postEffect.optionItem == dataName)
				{
					RefreshOption (postEffect, (bool)dataValue);
					break;
				}
			}
		}

		#endregion
	}
}
