using UnityEngine;

namespace NorneFen.Network
{
	/// <summary>
	/// Marker that has the string field edited as the client type of one of NetworkManager's
	/// client apis.
	/// </summary>
	public class ClientAttribute : PropertyAttribute
	{
		public ClientAttribute()
		{
		}
	}
}
