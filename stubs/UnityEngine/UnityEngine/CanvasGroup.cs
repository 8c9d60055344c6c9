// Stand-in for Unity's UnityEngine.CanvasGroup: settings shared by a UI element and its
// children: their alpha, whether their controls are interactable (Selectable.IsInteractable
// asks the groups above a control) and whether they take raycasts.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		float mAlpha = 1f;
		bool mInteractable = true;
		bool mBlocksRaycasts = true;

		public float alpha
		{
			get { return mAlpha; }
			set { mAlpha = value; }
		}

		public bool interactable
		{
			get { return mInteractable; }
			set { mInteractable = value; }
		}

		public bool blocksRaycasts
		{
			get { return mBlocksRaycasts; }
			set { mBlocksRaycasts = value; }
		}
	}
}
