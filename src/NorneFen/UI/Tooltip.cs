using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Tooltip prefab listed in UIManager.tooltipList; ShowTooltip places a copy of it for a
	/// container of the same tooltipType.
	/// </summary>
	public class Tooltip : DataContainer
	{
		[TooltipType]
		public string tooltipType = string.Empty;

		/// <summary>
		/// The container the copy shows the tooltip of, for bindings.
		/// </summary>
		[DataObservable]
		public TooltipContainer container { get; private set; }

		/// <summary>
		/// Makes an active copy at the world position, in the canvas of the container, and returns
		/// it.
		/// </summary>
		public Tooltip ShowTooltip(TooltipContainer container, Vector3 position)
		{
			Canvas canvas = container ? container.GetComponentInParent<Canvas>() : null;
			Tooltip clone = Instantiate(this, canvas ? canvas.transform : transform.parent);
			clone.transform.position = position;
			clone.container = container;
			clone.gameObject.SetActive(true);
			clone.UpdateData();
			return clone;
		}
	}
}
