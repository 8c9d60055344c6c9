/*
 * Keeps an inspector-editable list of saved logins, each with a name, a user id held as Guid text
 * and a read-only flag, and tracks which one is selected by its user name. Because the selection
 * is stored as a name, selectedLogin and selectedUserId search the list again on every read, and
 * the "<None>" choice resolves to null and Guid.Empty. GetUserNameList builds the choices for the
 * selection field with "<None>" first. SetSavedUserId selects an existing entry by id, or appends
 * a new entry and selects it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NetworkPacketDict = System.Collections.Generic.Dictionary<string, object>;
using NetworkPacketList = System.Collections.Generic.List<object>;

namespace NorneFen
{
	public class LoginSelectorUsersAttribute : KeySelectionAttribute
    {
        public LoginSelectorUsersAttribute()
            : base(typeof(LoginManager), "GetSelectorUserNameList", false, true)
        {
        }
    }

	public class LoginSelector : MonoBehaviour
	{
		public const string USERNAME_NONE	= "<None>";

		[ System.Serializable ]
		public class SavedLogin
		{
			public string userName;
			/// <summary>
			/// Lookups compare this text with Guid.ToString() output, so an entry typed by hand in
			/// another case or format is not found by id.
			/// </summary>
			[ Guid ]
			public string userId;
			public bool readOnly;

			public SavedLogin(){}
			public SavedLogin(string userName, Guid userId, bool readOnly = false)
			{
				this.userName = userName;
				this.userId = userId.ToString();
				this.readOnly = readOnly;
			}
		}

		[ KeySelection(typeof(LoginSelector), "GetUserNameList", true, true) ]
		public string selectedUserName;
		[ AdvancedList("", true) ]
		public List<SavedLogin> savedLoginList = new List<SavedLogin>();

		/// <summary>
		/// A reused buffer: each GetUserNameList call clears and refills it, so a list returned by
		/// an earlier call changes as well.
		/// </summary>
		List<string> mUserNameList = new List<string>();

		public SavedLogin selectedLogin { get { return GetSavedLogin(selectedUserName); } }

		public Guid selectedUserId
		{
			get
			{
				SavedLogin	savedLogin = selectedLogin;
				if (savedLogin == null)	return Guid.Empty;
				// The Guid constructor throws if the stored text is not a valid Guid.
				return new Guid(savedLogin.userId);
			}
		}

		#region Get SavedLogin
		public SavedLogin GetSavedLogin(Guid _userId)
		{
			string	userId = _userId.ToString();

			for (int i = 0; i < savedLoginList.Count; ++i)
			{
				if (savedLoginList[i].userId == userId)	return savedLoginList[i];
			}
			return null;
		}

		public SavedLogin GetSavedLogin(string userName)
		{
			// The placeholder never resolves, even if a saved entry uses that exact name.
			if (userName == USERNAME_NONE)	return null;

			for (int i = 0; i < savedLoginList.Count; ++i)
			{
				// With duplicate names the first entry in list order wins.
				if (savedLoginList[i].userName == userName)	return savedLoginList[i];
			}
			return null;
		}
		#endregion

		public List<string> GetUserNameList()
		{
			mUserNameList.Clear();
			mUserNameList.Add(USERNAME_NONE);
			for (int i = 0; i < savedLoginList.Count; ++i)
			{
				mUserNameList.Add(savedLoginList[i].userName);
			}
			return mUserNameList;
		}

		/// <summary>
		/// Example: an unknown id with an empty name is stored under its own Guid text as the name
		/// and then selected; a known id only changes the selection, and userName is ignored.
		/// </summary>
		public void SetSavedUserId(Guid userId, string userName = "")
		{
			SavedLogin	savedLogin = GetSavedUser(userId);
			if (savedLogin != null)
			{
				selectedUserName = savedLogin.userName;
				return;
			}
			if (string.IsNullOrEmpty(userName))	userName = userId.ToString();
			savedLoginList.Add(new SavedLogin(userName, userId));
			selectedUserName = userName;
		}

		protected SavedLogin GetSavedUser(Guid userId)
		{
			string	userIdText = userId.ToString();

			for (int i = 0; i < savedLoginList.Count; ++i)
			{
				if (savedLoginList[i].userId == userIdText)	return savedLoginList[i];
			}
			return null;
		}
	}
}
