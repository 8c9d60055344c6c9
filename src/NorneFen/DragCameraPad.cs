using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorneFen
{
	/// <summary>
	/// A UI pad whose drags move the registered movers; the moves are given as fractions of the
	/// pad's size.
	/// </summary>
	public class DragCameraPad : MonoBehaviour, IBeginDragHandler, IDragHandler
	{
		public interface IDragMover
		{
			/// <summary>
			/// dragDelta is this move and dragSum the whole drag so far, both in pad sizes.
			/// </summary>
			void OnMovePad(Vector2 dragDelta, Vector2 dragSum);
		}

		private List<IDragMover> mMovers = new List<IDragMover>();
		private Vector2 mDragSum;

		public void RegisterMover(IDragMover mover)
		{
			if (!mMovers.Contains(mover))
				mMovers.Add(mover);
		}

		public void UnregisterMover(IDragMover mover)
		{
			mMovers.Remove(mover);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			mDragSum = Vector2.zero;
		}

		public void OnDrag(PointerEventData eventData)
		{
			RectTransform rectTransform = transform as RectTransform;
			Vector2 size = rectTransform ? rectTransform.rect.size : Vector2.zero;
			if (size.x <= 0f || size.y <= 0f)
				return;

			Vector2 delta = new Vector2(eventData.delta.x / size.x, eventData.delta.y / size.y);
			mDragSum += delta;

			// Copied, because a mover may unregister itself while it moves.
			var movers = mMovers.ToArray();
			for (int i = 0; i < movers.Length; i++)
				movers[i].OnMovePad(delta, mDragSum);
		}
	}
}
