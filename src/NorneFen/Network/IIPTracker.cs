/*
 * Supplies a url and extracts a nation code from a response string.
 */
using UnityEngine;

namespace NorneFen.Network
{
	public interface IIPTracker
	{	
		string url { get; }

		string GetNationCode(string response);
	}
}
