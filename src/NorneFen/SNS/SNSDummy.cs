/*
 * Implements an SNS platform entirely in memory, with no external service behind it. Initialize
 * and Login report success at once, and Login hands the manager a fresh GUID as the user id.
 * InvokeUserInfo then fills each user's UserData_Dummy dictionary with an id, a numbered name and
 * an empty picture URL. GetId, GetName and GetPictureURL read those entries back using the
 * configurable key fields. Invitations, pictures and auth values are not provided.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.SNS
{
	public class UserData_Dummy : ISNSUserPlatformData
	{
		#region Fields
		/// <summary>
		/// Keyed by idKey, nameKey and pictureUrlKey, and empty until InvokeUserInfo runs, so the
		/// getters return empty strings before then.
		/// </summary>
		public Dictionary<string, string>	userInfo = new Dictionary<string, string>();
		#endregion

		#region ISNSUserPlatformData
		public SNSUser snsUser { get; set; }
		#endregion
	}

	[ExecuteInEditMode]
	public class SNSDummy : SNSPlatformBase
	{
		#region Fields
		public string	idKey = "id";
		public string	nameKey = "name";
		public string	pictureUrlKey = "picture";

		/// <summary>
		/// Shared across all users of this component, so names run DummyUser1, DummyUser2 and so on
		/// in call order.
		/// </summary>
		int	mUserCounter;
		#endregion

		#region Implementation
		public override string		snsType { get { return "Dummy"; } }
		public override Type		userDataType { get { return typeof(UserData_Dummy); } }

		public override bool		canInvite { get { return false; } }
		#endregion

		#region ISNSPlatform
		public override void Initialize()
		{
			this.OnResultInitialize(string.Empty);
		}

		public override void Login()
		{
			isLoggedIn = true;

			ManagerBase<SNSManager>.instance.ResultLogin(this, string.Empty, System.Guid.NewGuid().ToString());
		}

		public override void Logout()
		{
			isLoggedIn = false;

			ManagerBase<SNSManager>.instance.ResultLogout(this, string.Empty);
		}

		public override void InvokeUserInfo(SNSUser snsUser)
		{
			// Dictionary.Add throws if a key is already present, so this may run only once per
			// user, and snsUser.platformData must be a UserData_Dummy.
			UserData_Dummy	userData = snsUser.platformData as UserData_Dummy;

			userData.userInfo.Add(idKey, snsUser.id);
			userData.userInfo.Add(nameKey, "DummyUser" + (++mUserCounter));
			userData.userInfo.Add(pictureUrlKey, string.Empty);

			snsUser.OnResultUserInfo(string.Empty);
		}

		public override void InvokeFriendList(SNSUser snsUser)
		{
			snsUser.OnResultFriendList(string.Empty);
		}

		public override void SendInvitation(SNSUser snsUser, SNSUser invitee)
		{
			// Not Supported
		}

		public override string GetId(ISNSUserPlatformData platformData)
		{
			string	id;
			if (!(platformData as UserData_Dummy).userInfo.TryGetValue(idKey, out id))
				return string.Empty;

			return id;
		}

		public override string GetName(ISNSUserPlatformData platformData)
		{
			string	name;
			if (!(platformData as UserData_Dummy).userInfo.TryGetValue(nameKey, out name))
				return string.Empty;

			return name;
		}

		public override string GetPictureURL(ISNSUserPlatformData platformData)
		{
			string	url;
			if (!(platformData as UserData_Dummy).userInfo.TryGetValue(pictureUrlKey, out url))
				return string.Empty;

			return url;
		}

		public override Texture2D GetPicture(ISNSUserPlatformData platformData)
		{
			return null;
		}

		public override void FillAuthValues(Dictionary<string, object> authValues)
		{
		}

		public override void FillInfoValues(Dictionary<string, string> infoValues)
		{
		}
		#endregion
	}
}
