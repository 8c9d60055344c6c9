using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// 같은 CanvasGroup을 가진 오브젝트들을 그룹화 시키는 컴포넌트입니다.
	/// CanvasGroup.blocksRaycasts를 활성,비활성화가 가능하게 됩니다.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
#if UNITY_EDITOR
	[ComponentPath("이벤트")]
#endif
	public class Group : MonoBehaviour
	{
		private CanvasGroup mCanvasGroup;

		[EditorButton("ToggleUI")] public bool toggleUI;
		public string[] uiTypes = new string[0];

		private bool mIsEnabled = true;
		public bool isEnabled { get { return mIsEnabled; } }

		public void ToggleUI()
		{
			if (isEnabled) SetDisabled();
			else SetEnabled();
		}

		protected virtual void OnEnabled(string uiType) { }
		protected virtual void OnEnabled() { }
		protected virtual void OnDisabled(string uiType) { }
		protected virtual void OnDisabled() { }

		protected virtual void Awake()
		{
			mCanvasGroup = GetComponent<CanvasGroup>();

			UIManager.instance.RegisterUI(this);
		}

		protected virtual void OnDestroy()
		{
			if (UIManager.instance) UIManager.instance.UnregisterUI(this);
		}

		public void SetEnabled()
		{
			mIsEnabled = true;
			mCanvasGroup.blocksRaycasts = true;

			OnEnabled();
		}

		public void SetEnabled(string uiType)
		{
			Refresh();

			OnEnabled(uiType);
		}

		public void SetDisabled()
		{
			mIsEnabled = false;
			mCanvasGroup.blocksRaycasts = false;

			OnDisabled();
		}

		public void SetDisabled(string uiType)
		{
			Refresh();

			OnDisabled(uiType);
		}

		public void Refresh()
		{
			bool enabled = false;
			foreach (string uiType in uiTypes)
			{
				enabled = enabled || UIManager.instance.IsEnabledUI(uiType);
			}

			if (enabled) SetEnabled();
			else SetDisabled();
		}
	}
}
