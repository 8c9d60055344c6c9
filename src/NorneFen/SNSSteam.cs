/*
 * Steam platform with the fixed type name Steam and UserData_Steam as its user data type.
 * Initialization reports success at once, login does nothing, and invitations succeed immediately.
 * Id, name and picture lookups return empty values or null. No auth or info values are filled, so
 * GetAuthValues returns an empty dictionary for Steam.
 */
using System;
using System.Collections.Generic;
using NorneFen.Network;

namespace NorneFen
{
	namespace SNS
	{
		//----- components/instances
		
		[UnityEngine.ExecuteInEditMode]
		public class SNSSteam : SNSPlatformBase
		{
			//----- constructor

			public SNSSteam()
			{

			}

			//----- required

			public override string snsType
			{
				get
				{
					return "Steam";
				}
			}

			public override Type userDataType
			{
				get
				{
					return typeof(UserData_Steam);
				}
			}

			//----- functions

			public override bool canInvite
			{
				get
				{
					return true;
				}
			}

			public override void Initialize()
			{
				this.OnResultInitialize(string.Empty);
			}

			public override void Login()
			{
			}

			public override void Logout()
			{
				// Always reports a failed logout, so ResultLogout keeps isAuthenticated as it is
				// and, while the platform still counts as logged in, keeps its local user.
				SNSManager.instance.ResultLogout(this, "Can't Logout from Steam");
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

			public override UnityEngine.Texture2D GetPicture(ISNSUserPlatformData platformData)
			{
				return null;
			}

			public override string GetPictureURL(ISNSUserPlatformData platformData)
			{
				return string.Empty;
			}

			//----- status

			public override void FillAuthValues(Dictionary<string, object> authValues)
			{
			}

			//----- info

			public override void FillInfoValues(Dictionary<string, string> infoValues)
			{
			}
		}
	}
}
