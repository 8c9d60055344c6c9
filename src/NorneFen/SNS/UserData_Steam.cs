/*
 * Per-user platform data that holds only the back-reference to its SNSUser.
 */
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.SNS
{
	public class UserData_Steam : ISNSUserPlatformData
	{
		#region ISNSUserPlatformData
		public SNSUser snsUser { get; set; }
		#endregion
	}
}
