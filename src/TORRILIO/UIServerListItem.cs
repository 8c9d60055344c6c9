/*
 * Gives a UIServerList grid cell its server name, looked up by pagedIndex, and selects that server
 * by name when the cell is clicked.
 */
using NorneFen;
using UnityEngine.EventSystems;

namespace TORRILIO
{
	/// <summary>
	/// One server of a UIServerList; a click selects it.
	/// </summary>
	public class UIServerListItem : NorneFen.Grid.GridItem
	{
		/// <summary>
		/// The as-cast gives null for any other grid type, so serverName is then empty and clicks
		/// select nothing.
		/// </summary>
		public UIServerList serverList { get { return mGrid as UIServerList; } }

		[DataObservable]
		public string serverName
		{
			get { return serverList ? serverList.GetServerName(pagedIndex) : string.Empty; }
		}

		protected override void InitItem()
		{
			base.InitItem();

			this.UpdateData();
		}

		protected override void OnClickItem(PointerEventData eventData)
		{
			if (serverList)
				serverList.SelectServer(serverName);
		}
	}
}
