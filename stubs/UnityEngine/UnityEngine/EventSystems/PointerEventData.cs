// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData: the state of a pointer (a
// mouse button or a touch) that its events carry: its button, where it is and how it moved,
// what it is over and whether it drags.
using System.Text;

namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2,
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			pointerId = PointerInputModule.kMouseLeftId;
			button = InputButton.Left;
		}

		public int pointerId { get; set; }
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public GameObject pointerEnter { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public bool dragging { get; set; }

		/// <summary>The pointer's state, for logs.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("pointer " + pointerId + " (" + button + ") at " + position + ", moved " + delta + (dragging ? ", dragging" : string.Empty));
			sb.AppendLine("over: " + pointerEnter);
			sb.AppendLine("current hit: " + pointerCurrentRaycast);
			return sb.ToString();
		}
	}
}
