/*
 * Facebook user data: a free-form info dictionary linked back to its SNSUser and printed as JSON
 * by ToString.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.SNS
{
	public class UserData_Facebook : ISNSUserPlatformData
	{
		public IDictionary<string, object> userInfo = new Dictionary<string, object>();

		public SNSUser snsUser { get; set; }

		public override string ToString()
		{
			return JsonDotNetHelper.ToJson(this.userInfo);
		}
	}
}
