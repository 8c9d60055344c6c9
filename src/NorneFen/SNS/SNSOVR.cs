/*
 * Implements the OVR platform as a thin shell. Initialization reports success immediately, while
 * login, user info and friend list requests do nothing and the per-user getters return empty
 * values. Logout always reports a message to the manager, and invitations always report success.
 * Its only contribution is the local user's id under the "OVR" key in the auth and info
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.SNS
{
	[ExecuteInEditMode]
	public class SNSOVR : SNSPlatformBase
	{
		#region Fields
		Dictionary<UInt64, SNSUser>	ovrUserList = new Dictionary<UInt64, SNSUser>();

		int	mUserCounter;
		#endregion

		#region Implementation
		public override string		snsType { get { return "OVR"; } }
		public override Type		userDataType { get { return typeof(UserData_OVR); } }

		public override bool		canInvite { get { return true; } }
		#endregion

		#region ISNSPlatform
		public override void Initialize()
		{
			this.OnResultInitialize(string.Empty);
		}

		public override void Login()
		{
		}

		public override void Logout()
		{
			// Always passes this text to the manager and leaves isLoggedIn unchanged.
			ManagerBase<SNSManager>.instance.ResultLogout(this, "Can't Logout from OVR");
		}

		public override void InvokeUserInfo(SNSUser snsUser)
		{
		}

		public override void InvokeFriendList(SNSUser snsUser)
		{
		}

		public override void SendInvitation(SNSUser snsUser, SNSUser invitee)
		{
			snsUser.OnResultInvitation(invitee, string.Empty);
		}

		public override string GetId(ISNSUserPlatformData platformData)
		{
			return string.Empty;
		}

		public override string GetName(ISNSUserPlatformData platformData)
		{
			return string.Empty;
		}

		public override string GetPictureURL(ISNSUserPlatformData platformData)
		{
			return string.Empty;
		}

		public override Texture2D GetPicture(ISNSUserPlatformData platformData)
		{
			return null;
		}

		public override void FillAuthValues(Dictionary<string, object> authValues)
		{
			// Skipped when no local user is set; otherwise Add throws if the dictionary already
			// holds an "OVR" entry.
			if (localUser != null)
			{
				authValues.Add("OVR", localUser.id);
			}
		}

		public override void FillInfoValues(Dictionary<string, string> infoValues)
		{
			if (localUser != null)
			{
				infoValues.Add("OVR", localUser.id);
			}
		}

		public override IEnumerator ProcessPrepareAuthValues()
		{
			yield break;
		}
		#endregion
	}
}
