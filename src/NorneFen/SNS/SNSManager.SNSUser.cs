/*
 * Models one account on a social platform and the state fetched for it: a login flag, profile
 * fields, a picture and two groups of friends. Each data property writes through CheckUpdateData.
 * The platform object in snsPlatform does the fetching and later calls back into the OnResult
 * methods. Those clear the in-progress flags, copy profile fields out of platformData and raise
 * static events shared by every SNSUser. A successful login chains into fetching user info and the
 * friend list. Friendship is checked from the other side: a user counts as a friend when its id
 * sits in another user's friend dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.SNS
{
    public class SNSUser : IDataContainer
    {
        /// <summary>
        /// Static, so one subscriber list serves every SNSUser; each raise passes the user and an
        /// error string that is null or empty on success.
        /// </summary>
        public static EventDelegates2<SNSUser, string>  onLoggedIn      = new EventDelegates2<SNSUser, string>();
        public static EventDelegates2<SNSUser, string>  onLoggedOut     = new EventDelegates2<SNSUser, string>();
        public static EventDelegates2<SNSUser, string>  onUserInfo      = new EventDelegates2<SNSUser, string>();
        public static EventDelegates2<SNSUser, string>  onFriendList    = new EventDelegates2<SNSUser, string>();
        /// <summary>
        /// Raised with the inviting user, the invitee and the error string.
        /// </summary>
        public static EventDelegates3<SNSUser, SNSUser, string>  onInvite        = new EventDelegates3<SNSUser, SNSUser, string>();

        [DataObservable]
        public ISNSPlatformBase snsPlatform;

        /// <summary>
        /// Platform record that the GetId, GetName, GetPictureURL and GetPicture calls on
        /// snsPlatform read from.
        /// </summary>
        public ISNSUserPlatformData platformData;

        [DataObservable]
        public bool isLoggedIn
        {
            get
            {
                return mIsLoggedIn;
            }

            set
            {
                this.CheckUpdateData("isLoggedIn", ref mIsLoggedIn, value);
            }
        }

        bool mIsLoggedIn = false;

        [DataObservable]
        public LoginUser loginUser
        {
            get
            {
                return mLoginUser;
            }

            set
            {
                // The previous owner is captured before the field is overwritten so this account
                // can be detached from it. Nothing moves when CheckUpdateData returns false, so
                // assigning the same LoginUser twice does not register the account twice.
                LoginUser old = mLoginUser;

                if(this.CheckUpdateData("loginUser", ref mLoginUser, value) == false)
                    return;
                
                if(old != null)
                    old.RemoveSnsUser(this);

                if(mLoginUser != null)
                    mLoginUser.AddSnsUser(this);
            }
        }

        LoginUser mLoginUser;

        [DataObservable]
        public bool selfUser
        {
            get
            {
                // True only when the linked LoginUser is the one LoginManager reports as selfUser.
                return (this.loginUser != null && this.loginUser == ManagerBase<LoginManager>.instance.selfUser);
            }
        }

        [DataObservable]
        public bool selfUsers
        {
            get
            {
                // Unlike selfUser, this is true for any linked LoginUser whose status is LoggedIn.
                return this.loginUser != null && this.loginUser.loginStatus == LoginStatus.LoggedIn;
            }
        }

        [DataObservable]
        public bool systemUser
        {
            get
            {
                return this.mSystemUser;
            }

            set
            {
                this.CheckUpdateData("systemUser", ref mSystemUser, value);
            }
        }

        bool mSystemUser;

        [DataObservable]
        public bool friend
        {
            get
            {
                // Counts both app and non-app friends of any SNS account of LoginManager's
                // selfUser; appFriend below counts app friends only.
                return this.IsFriendOf(ManagerBase<LoginManager>.instance.selfUser, false);
            }
        }

        [DataObservable]
        public bool appFriend
        {
            get
            {
                return this.IsFriendOf(ManagerBase<LoginManager>.instance.selfUser, true);
            }
        }

        [DataObservable]
        public string id
        {
            get
            {
                // Asks the platform for the id on first read and stores it through the setter; if
                // the platform returns null or empty, the lookup repeats on every read.
                if (string.IsNullOrEmpty(this.mId))
                    this.id = this.snsPlatform.GetId(this.platformData);

                return this.mId;
            }

            set
            {
                this.CheckUpdateData("id", ref mId, value);
            }
        }

        string mId;

        [DataObservable]
        public string name
        {
            get
            {
                return this.mName;
            }

            set
            {
                this.CheckUpdateData("name", ref mName, value);
            }
        }

        string mName;

        [DataObservable]
        public string pictureURL
        {
            get
            {
                return this.mPictureURL;
            }

            set
            {
                this.CheckUpdateData("pictureURL", ref mPictureURL, value);
            }
        }

        string mPictureURL;

        [DataObservable]
        public Texture2D picture
        {
            get
            {
                return this.mPicture;
            }

            set
            {
                this.CheckUpdateData("picture", ref mPicture, value);
            }
        }

        Texture2D mPicture;

        [DataObservable]
        public bool isLoadingPicture
        {
            get
            {
                return this.mIsLoadingPicture;
            }

            set
            {
                this.CheckUpdateData("isLoadingPicture", ref mIsLoadingPicture, value);
            }
        }

        bool mIsLoadingPicture = false;

        [DataObservable]
        public bool isInvokingUserInfo
        {
            get
            {
                return this.mIsInvokingUserInfo;
            }

            private set
            {
                this.CheckUpdateData("isInvokingUserInfo", ref mIsInvokingUserInfo, value);
            }
        }

        bool mIsInvokingUserInfo = false;

        [DataObservable]
        public bool isInvokedUserInfo
        {
            get
            {
                return this.mIsInvokedUserInfo;
            }

            private set
            {
                this.CheckUpdateData("isInvokedUserInfo", ref mIsInvokedUserInfo, value);
            }
        }

        bool mIsInvokedUserInfo = false;
        /// <summary>
        /// UTC time of the last successful user-info fetch; it stays MinValue until a fetch
        /// succeeds.
        /// </summary>
        DateTime mUserInfoTime = DateTime.MinValue;

        [DataObservable]
        public bool isInvokingFriendList
        {
            get
            {
                return this.mIsInvokingFriendList;
            }

            private set
            {
                this.CheckUpdateData("isInvokingFriendList", ref mIsInvokingFriendList, value);
            }
        }

        bool mIsInvokingFriendList = false;

        [DataObservable]
        public bool isInvokedFriendList
        {
            get
            {
                return this.mIsInvokedFriendList;
            }

            private set
            {
                this.CheckUpdateData("isInvokedFriendList", ref mIsInvokedFriendList, value);
            }
        }

        bool mIsInvokedFriendList = false;
        DateTime mFriendListTime = DateTime.MinValue;

        public void InvokeUserInfo(bool force = false)
        {
            // Without force the call is skipped once a fetch has succeeded; a failed fetch leaves
            // isInvokedUserInfo false, so the next call retries.
            if (!force && this.isInvokedUserInfo)
                return;

            if (this.snsPlatform == null)
            {
                LogMon.LogWarning("SNSUser.InvokeInfo() warning : snsUser (" + this.name + ")'s platform is NULL !!!");
                return;
            }

            // Set before the request so that a platform answering synchronously, whose
            // OnResultUserInfo clears the flag, does not leave it stuck at true.
            this.isInvokingUserInfo = true;
            this.snsPlatform.InvokeUserInfo(this);
        }

        public void InvokeFriendList(bool force = false)
        {
            // Same rule as InvokeUserInfo: success sets isInvokedFriendList, and after that only
            // force fetches again.
            if (!force && this.isInvokedFriendList)
                return;

            if (this.snsPlatform == null)
            {
                LogMon.LogWarning("SNSUser.InvokeFriendList() warning : snsUser (" + this.name + ")'s platform is NULL !!!");
                return;
            }

            this.isInvokingFriendList = true;
            this.snsPlatform.InvokeFriendList(this);
        }

        /// <summary>
        /// Each group pairs an id-keyed dictionary for lookups with a list holding the same users.
        /// </summary>
        protected Dictionary<string, SNSUser> mAppFriendDict = new Dictionary<string, SNSUser>();
        protected List<SNSUser> mAppFriendList = new List<SNSUser>();
        protected Dictionary<string, SNSUser> mNoAppFriendDict = new Dictionary<string, SNSUser>();
        protected List<SNSUser> mNoAppFriendList = new List<SNSUser>();

        public void AddFriend(SNSUser snsUser, bool isAppFriend)
        {
            // Removing first keeps a user in at most one group and keeps Dictionary.Add from
            // throwing when the same id is added again, for example when a user moves from the
            // non-app group to the app group.
            this.RemoveFriend(snsUser);

            if (isAppFriend)
            {
                this.mAppFriendDict.Add(snsUser.id, snsUser);
                this.mAppFriendList.Add(snsUser);
            }
            else
            {
                this.mNoAppFriendDict.Add(snsUser.id, snsUser);
                this.mNoAppFriendList.Add(snsUser);
            }
        }

        public void RemoveFriend(SNSUser snsUser)
        {
            // The list entry is removed only when the id was present, keeping each list in step
            // with its dictionary.
            if (this.mAppFriendDict.Remove(snsUser.id))
                this.mAppFriendList.Remove(snsUser);

            if (this.mNoAppFriendDict.Remove(snsUser.id))
                this.mNoAppFriendList.Remove(snsUser);
        }

        /// <summary>
        /// Looks in the other user's dictionaries for this user's id. An app friend matches in both
        /// modes; a non-app friend matches only when isAppFriend is false. Example: if B's
        /// mNoAppFriendDict holds A's id, A.IsFriendOf(B, false) is true and A.IsFriendOf(B, true)
        /// is false.
        /// </summary>
        public bool IsFriendOf(SNSUser snsUser, bool isAppFriend)
        {
            if (snsUser == null)
                return false;

            if (snsUser.mAppFriendDict.ContainsKey(this.id))
                return true;

            if (isAppFriend)
                return false;

            return snsUser.mNoAppFriendDict.ContainsKey(this.id);
        }

        /// <summary>
        /// True when any SNS account linked to the LoginUser lists this user; a LoginUser with no
        /// accounts gives false.
        /// </summary>
        public bool IsFriendOf(LoginUser loginUser, bool isAppFriend)
        {
            if (loginUser == null)
                return false;

            for (int i = 0; i < loginUser.snsUsers.Count; i++)
            {
                var snsUser = loginUser.snsUsers[i];
                if (this.IsFriendOf(snsUser, isAppFriend))
                    return true;
            }

            return false;
        }

        public void LoadPicture()
        {
            // Skipped when a picture already exists, when there is no URL, or when a load is under
            // way.
            if (this.picture)
                return;

            if (string.IsNullOrEmpty(this.pictureURL))
                return;

            if (this.isLoadingPicture)
                return;

            // With no UIManager instance nothing is requested and isLoadingPicture stays false, so
            // a later call can try again.
            if (ManagerBase<UI.UIManager>.instance)
            {
                this.isLoadingPicture = true;

                ManagerBase<UI.UIManager>.instance.LoadTexture(this.pictureURL
                    , null
                    , this.OnLoadPicture
                    );
            }
        }

        protected virtual void OnLoadPicture(Texture texture)
        {
            // The flag clears even when the load failed. A picture set in the meantime, for
            // example by OnResultUserInfo, is kept. A texture that is not a Texture2D becomes null
            // through the as cast.
            this.isLoadingPicture = false;
            if (!this.picture && texture)
                this.picture = texture as Texture2D;
        }

        public override string ToString()
        {
            // Example: name "Ann", logged in, id "42" gives "Ann (LoggedIn) - 42"; an empty name
            // prints as the text "null".
            return string.Format("{0}{1} - {2}", string.IsNullOrEmpty(this.name) ? "null" : this.name, (this.isLoggedIn ? " (LoggedIn)" : string.Empty), this.id);
        }

        bool mAdminOpened = false;

        /// <summary>
        /// Draws an immediate-mode admin row each frame. The platform's local user appears in bold
        /// green and other logged-in users in green. A toggle opens the picture, URL and platform
        /// data.
        /// </summary>
        public void DrawAdmin()
        {
            string name = this.ToString();

            UnityGUI.BeginHorizontal();
            if (this.snsPlatform.localUser == this)
                UnityGUI.Label(string.Format("<color=#00ff00><b>{0}</b></color>", name), string.Empty);
            else if (this.isLoggedIn)
                UnityGUI.Label(string.Format("<color=#00ff00>{0}</color>", name), string.Empty);
            else
                UnityGUI.Label(string.Format("{0}", name), string.Empty);

            // Only one of the two buttons is drawn per frame, chosen by mAdminOpened, and clicking
            // it flips that flag.
            if (this.mAdminOpened && UnityGUI.Button("Close"))
                this.mAdminOpened = false;
            else if (this.mAdminOpened == false && UnityGUI.Button("Open"))
                this.mAdminOpened = true;
            UnityGUI.EndHorizontal();

            if (this.mAdminOpened)
            {
                if (this.picture)
                    UnityGUI.DrawTexture(this.picture, 128);
                
                UnityGUI.Label("PictureURL", string.IsNullOrEmpty(this.pictureURL) ? string.Empty : this.pictureURL);
                UnityGUI.Label("PlatformData", this.platformData == null ? string.Empty : this.platformData.ToString());
            }
        }

        public void OnResultLogin(string error)
        {
            // isLoggedIn is updated before onLoggedIn fires so handlers see the new state. The
            // follow-up fetches run only on success and are skipped if they were already done.
            if (string.IsNullOrEmpty(error))
                this.isLoggedIn = true;

            onLoggedIn.Invoke(this, error);

            if (string.IsNullOrEmpty(error))
            {
                this.InvokeUserInfo();
                this.InvokeFriendList();
            }
        }

        public void OnResultLogout(string error)
        {
            if (string.IsNullOrEmpty(error))
                this.isLoggedIn = false;

            onLoggedOut.Invoke(this, error);
        }

        public virtual void OnResultUserInfo(string error)
        {
            // Profile fields are copied from platformData on success and on error alike, and
            // onUserInfo fires last so listeners read the updated fields.
            this.isInvokingUserInfo = false;

            if(string.IsNullOrEmpty(error))
            {
                this.mUserInfoTime = Clock.UtcNow;
                this.isInvokedUserInfo = true;
            }
            else
            {
                this.isInvokedUserInfo = false;
            }

            this.name = this.snsPlatform.GetName(this.platformData);
            this.pictureURL = this.snsPlatform.GetPictureURL(this.platformData);
            this.picture = this.snsPlatform.GetPicture(this.platformData);
            // Only the picture of the user linked to LoginManager's selfUser is downloaded here;
            // other users keep what GetPicture returned until LoadPicture is called for them.
            if (this.selfUser)
                this.LoadPicture();

            onUserInfo.Invoke(this, error);
        }

        public void OnResultFriendList(string error)
        {
            // Only a successful fetch records the time and sets isInvokedFriendList; a failure
            // leaves that flag as it was.
            this.isInvokingFriendList = false;

            if (string.IsNullOrEmpty(error))
            {
                this.mFriendListTime = Clock.UtcNow;
                this.isInvokedFriendList = true;
            }

            onFriendList.Invoke(this, error);
        }

        public void OnResultInvitation(SNSUser invitee, string error)
        {
            onInvite.Invoke(this, invitee, error);
        }
    }
}
