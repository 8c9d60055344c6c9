/*
 * None is 0, BlowFish is 1, AES is 2, and Max follows as 3.
 */
using System.Security.Cryptography;
using NorneFen;
using NorneFen.FSM;
using UnityEngine;

namespace NorneFen.Util
{
	public enum EncryptionType
	{
		None,
		BlowFish,
		AES,
		Max,
	}
}
