using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// A UI prefab that UIManager instantiates by its uiTemplateType.
	/// </summary>
	public class UITemplate : DataContainer
	{
		public string uiTemplateType = string.Empty;

		#region UGUI Event Functions
		protected virtual void OnDestroy()
		{
		}
		#endregion
	}
}
