/*
 * Implements an SNS platform that fabricates users and friend lists in memory. Login succeeds at
 * once with a fresh GUID as the user id. InvokeUserInfo fills each user's UserData_Test dictionary
 * with a prefixed, numbered name and a randomly chosen picture URL. InvokeFriendList creates new
 * users through SNSManager, fills their info and adds them as friends, and SendInvitation fails at
 * random according to errorRate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.SNS
{
	public class UserData_Test : ISNSUserPlatformData
	{
		#region Fields
		public Dictionary<string, string>	userInfo = new Dictionary<string, string>();
		#endregion

		#region ISNSUserPlatformData
		public SNSUser snsUser { get; set; }
		#endregion
	}

	[ExecuteInEditMode]
	public class SNSTest : SNSPlatformBase
	{
		#region Fields
		/// <summary>
		/// Probability that an invitation fails: 0 never fails, and 0.25 fails roughly one call in
		/// four.
		/// </summary>
		public float	errorRate;
		public string	idKey = "id";
		public string	nameKey = "name";
		public string	pictureUrlKey = "picture";

		public string	userNamePrefix = "TestUser_";

		/// <summary>
		/// Each friend list request creates this many new users marked as app friends, then
		/// noAppFriendCount more; with the defaults, one call adds 70 users.
		/// </summary>
		public int		appFriendCount = 20;
		public int		noAppFriendCount = 50;

		public string[]	pictureURLs = new string[]
		{
			"https://pictures.example/profile/test_user_1.jpg",
			"https://pictures.example/profile/test_user_2.jpg",
		};

		int	mUserCounter;
		#endregion

		#region Implementation
		public override string		snsType { get { return "Test"; } }
		public override Type		userDataType { get { return typeof(UserData_Test); } }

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
			UserData_Test	userData = snsUser.platformData as UserData_Test;

			// Add throws on an existing key, so each user may be filled only once.
			// InvokeFriendList only calls this on users it has just requested under new GUID ids.
			userData.userInfo.Add(idKey, snsUser.id);
			userData.userInfo.Add(nameKey, userNamePrefix + (++mUserCounter));
			// Integer Random.Range excludes the upper bound, so any index of pictureURLs can be
			// chosen; the array needs at least one entry.
			userData.userInfo.Add(pictureUrlKey, pictureURLs[UnityEngine.Random.Range(0, pictureURLs.Length)]);

			snsUser.OnResultUserInfo(string.Empty);
		}

		public override void InvokeFriendList(SNSUser snsUser)
		{
			// App Friends
			for (int i = 0; i < appFriendCount; ++i)
			{
				// A new GUID for each friend means ids do not repeat within a call or across
				// calls.
				SNSUser friendUser = ManagerBase<SNSManager>.instance.GetUser(System.Guid.NewGuid().ToString(), this, true);

				InvokeUserInfo(friendUser);

				snsUser.AddFriend(friendUser, true);
			}

			// No App Friends
			for (int i = 0; i < noAppFriendCount; ++i)
			{
				SNSUser friendUser = ManagerBase<SNSManager>.instance.GetUser(System.Guid.NewGuid().ToString(), this, true);

				InvokeUserInfo(friendUser);

				snsUser.AddFriend(friendUser, false);
			}

			snsUser.OnResultFriendList(string.Empty);
		}

		public override void SendInvitation(SNSUser snsUser, SNSUser invitee)
		{
			if (UnityEngine.Random.Range(0f, 1f) >= errorRate)
			{
				snsUser.OnResultInvitation(invitee, string.Empty);
			}
			else
			{
				snsUser.OnResultInvitation(invitee, "Test Error");
			}
		}

		public override string GetId(ISNSUserPlatformData platformData)
		{
			string	id;
			if (!(platformData as UserData_Test).userInfo.TryGetValue(idKey, out id))
				return string.Empty;

			return id;
		}

		public override string GetName(ISNSUserPlatformData platformData)
		{
			string	name;
			if (!(platformData as UserData_Test).userInfo.TryGetValue(nameKey, out name))
				return string.Empty;

			return name;
		}

		public override string GetPictureURL(ISNSUserPlatformData platformData)
		{
			string	url;
			if (!(platformData as UserData_Test).userInfo.TryGetValue(pictureUrlKey, out url))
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
