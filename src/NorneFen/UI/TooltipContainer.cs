using UnityEngine;
using UnityEngine.EventSystems;

namespace NorneFen.UI
{
	/// <summary>
	/// Shows the tooltip of its tooltipType at its position while the pointer is over it.
	/// </summary>
	public class TooltipContainer : DataContainer, IPointerEnterHandler, IPointerExitHandler
	{
		[TooltipType]
		public string tooltipType = string.Empty;

		#region UGUI Event Functions
		protected virtual void OnDisable()
		{
			if (UIManager.instance)
				UIManager.instance.HideTooltip(this);
		}
		#endregion

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (UIManager.instance && !string.IsNullOrEmpty(tooltipType))
				UIManager.instance.ShowTooltip(this, transform.position);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (UIManager.instance)
				UIManager.instance.HideTooltip(this);
		}
	}
}
