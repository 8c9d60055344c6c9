namespace NorneFen.Network
{
	/// <summary>
	/// Offers the server address names from NetworkManager.GetServerAddressList.
	/// </summary>
	public class ServerAddressAttribute : KeySelectionAttribute
	{
		public ServerAddressAttribute() : base(typeof(NetworkManager), "GetServerAddressList", false, true)
		{
		}
	}
}
