using UnityEngine;

namespace NorneFen.Network
{
	/// <summary>
	/// Marker that has the string field edited as the p2p type of one of NetworkManager's p2p
	/// apis.
	/// </summary>
	public class P2PAttribute : PropertyAttribute
	{
		public P2PAttribute()
		{
		}
	}
}
