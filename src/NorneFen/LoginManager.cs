/*
 * Runs the client side of logging users in and out against the game server, for one or more users
 * at a time. A LoginWith* entry point gets or creates a LoginUser through GetUser, and
 * Login/_Login queue it with SetLoggingInUser. If the socket is connected, an AuthenticateRequest
 * is sent whose reply comes back to OnLoggedIn. That handler remaps ids, marks the user LoggedIn,
 * links SNS accounts, writes the login list to PlayerPrefs and requests user data;
 * OnResponseUserData then fires the login delegates. Three shared registries (by authId, by userId
 * plus a full list, and the active login list) must stay consistent, and selfUser is always chosen
 * from the active login list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using NorneFen.Analytics;
using NorneFen.Network;
using NorneFen.SNS;
using NorneFen.UI;

namespace NorneFen
{
    /// <summary>
    /// Singleton manager; the static helpers reach the live object through ManagerBase's instance.
    /// Subclasses can swap the LoginUser type and register user data types.
    /// </summary>
    public class LoginManager : ManagerBase<LoginManager>
    {
        // constants
        public const string KEY_LoginInfo = "LoginInfo";

        // inspector data
        [Client]
        public string clientType = "Dummy";
        /// <summary>
        /// Cap on how many users SetLoggingInUser will put in the active login list; 0 or less
        /// means no cap. With 1, a second user is given a status but is not added, and an error is
        /// logged.
        /// </summary>
        public int maxLoginUser = 1;
        /// <summary>
        /// Source of saved accounts for LoginWithSelector and GetSelectorUserNameList; when unset,
        /// both give up (false / null).
        /// </summary>
        public LoginSelector loginSelector;
        /// <summary>
        /// When true, OnLoggedIn links the SNS accounts returned by the server to the user and logs
        /// out SNS platforms whose local account does not match.
        /// </summary>
        public bool checkSNSUser = true;
        /// <summary>
        /// When a logout leaves no user in LoggedIn status, OnLoggedOut disconnects from the server
        /// if this is set.
        /// </summary>
        public bool disconnectAfterLogout = true;

        // login process dialog
        [Localization]
        public string messageAuthenticating = "Message/Authentication/Requesting";
        [Localization]
        public string messageAuthenticationOK = "Message/Authentication/OK";
        [Localization]
        public string messageAuthenticationFailed = "Message/Authentication/Failed";
        [Localization]
        public string messageUserDataRequesting = "Message/UserData/Requesting";
        [Localization]
        public string messageUserDataOK = "Message/UserData/OK";
        [Localization]
        public string messageUserDataFailed = "Message/UserData/Failed";

        /// <summary>
        /// Formatted with mError for the error dialog opened by OnLoginFailed; left empty, no
        /// dialog is shown.
        /// </summary>
        [Localization]
        public string messageLoginError;
        [DialogType]
        public string loginErrorDialog;

        /// <summary>
        /// When true, OnLoginFailed sends another authenticate request for the same user right away
        /// instead of showing the error dialog.
        /// </summary>
        public bool relogginOnFailure = true;

        /// <summary>
        /// When true, each authenticate request is wrapped in a DialogManager wait keyed
        /// "LoginProcess_" plus the authId. OnLoggedIn ends that wait with the authId from the
        /// response, falling back to the request's authId when the response has none.
        /// </summary>
        public bool waitWhileLogin = true;

        /// <summary>
        /// Fired from OnResponseUserData, after the user's data has loaded successfully, not at
        /// authentication time; AddLoginDelegate also replays it for users already LoggedIn.
        /// </summary>
        protected EventDelegates1<LoginUser> onLoggedIn = new EventDelegates1<LoginUser>();
        /// <summary>
        /// Fired by OnLoggedOut after the user has been reset to None and removed from the login
        /// list.
        /// </summary>
        protected EventDelegates1<LoginUser> onLoggedOut = new EventDelegates1<LoginUser>();

        // runtime data
        private Dictionary<Guid, LoginUser> mAuthUserDict = new Dictionary<Guid, LoginUser>();

        /// <summary>
        /// Users in the login cycle (waiting, logging in, logged in, logging out), in the order
        /// they were added. RefreshSelfUser relies on this order, and SetLoggingInUser bounds its
        /// size by maxLoginUser.
        /// </summary>
        private List<LoginUser> mLoginUserList = new List<LoginUser>();

        /// <summary>
        /// Every known user, whether or not it is logging in. mUserDict indexes the same users by
        /// userId, but only those whose userId is not Guid.Empty.
        /// </summary>
        private List<LoginUser> mUserList = new List<LoginUser>();
        private Dictionary<Guid, LoginUser> mUserDict = new Dictionary<Guid, LoginUser>();

        /// <summary>
        /// Passed as the format argument of messageLoginError in OnLoginFailed.
        /// </summary>
        private string mError;

        /// <summary>
        /// Scratch list reused by OnLoggedIn, and cleared there both before and after use.
        /// </summary>
        private List<string> mTempSNSPlatforms = new List<string>();
        public string systemUserName = "SYSTEM";

        /// <summary>
        /// Snapshot buffer for RemoveAllUsers, because RemoveUser changes mUserList while it is
        /// being walked.
        /// </summary>
        private List<LoginUser> mTempUserList = new List<LoginUser>();
        /// <summary>
        /// Users already drawn under the admin "Login Users" heading, so the "Users" section skips
        /// them.
        /// </summary>
        private HashSet<LoginUser> mAdminLoginUsers = new HashSet<LoginUser>();
        private HashSet<object> mAdminSelected = new HashSet<object>();
        /// <summary>
        /// User whose details are expanded in the admin panel; null means none is expanded.
        /// </summary>
        private LoginUser mAdminSelectedUser;

        private HashSet<INetworkDataLoader> mInitDataLoaders = new HashSet<INetworkDataLoader>();

        /// <summary>
        /// Maps a key prefix to a LoginUserDataBase subclass, used by GetUserDataType and
        /// NewUserData.
        /// </summary>
        protected Dictionary<string, Type> mUserDataTypes = new Dictionary<string, Type>();

        private LoginUser mSelfUser;
        protected LoginUser mSystemUser;

        // properties
        public override bool hasAdminContent { get { return true; } }
        /// <summary>
        /// Type that GetUser and LoadLastInfo build with Activator.CreateInstance. An override must
        /// return a LoginUser subclass that has a public parameterless constructor.
        /// </summary>
        public virtual Type loginUserType { get { return typeof(LoginUser); } }

        /// <summary>
        /// Counts authenticate requests actually sent. _Login returns without counting while the
        /// socket is disconnected.
        /// </summary>
        public static int totalLogInTryCount { get; private set; }
        /// <summary>
        /// Counts successful authentications, incremented in OnLoggedIn right after the login info
        /// is saved.
        /// </summary>
        public static int totalLoggedInCount { get; private set; }

        // login status
        [DataObservable] public bool isConnectingOrLoggingIn { get { return NetworkManager.instance.isConnecting || isLoggingIn; } }
        /// <summary>
        /// True if any user in the login list is LoggingIn. isWaitingConnection and isLoggedIn
        /// below use the same scan for their own status.
        /// </summary>
        [DataObservable] public bool isLoggingIn
        {
            get
            {
                if (mLoginUserList.Count == 0)
                    return false;

                for (int i=0; i<mLoginUserList.Count; ++i)
                {
                    LoginUser user = mLoginUserList[i];
                    if (user.loginStatus == LoginStatus.LoggingIn)
                        return true;
                }
                return false;
            }
        }
        [DataObservable] public bool isWaitingConnection
        {
            get
            {
                if (mLoginUserList.Count == 0)
                    return false;

                for (int i = 0; i < mLoginUserList.Count; ++i)
                {
                    LoginUser user = mLoginUserList[i];
                    if (user.loginStatus == LoginStatus.WaitingConnection)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// OnLoggedOut reads this to decide whether to disconnect, so one LoggedIn user is enough
        /// to keep the connection.
        /// </summary>
        [DataObservable] public bool isLoggedIn
        {
            get
            {
                if (mLoginUserList.Count == 0)
                    return false;

                for (int i = 0; i < mLoginUserList.Count; ++i)
                {
                    LoginUser user = mLoginUserList[i];
                    if (user.loginStatus == LoginStatus.LoggedIn)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can loop over it while Login or Logout change the real list.
        /// loginUserCount and userCount each build such a copy just to count it.
        /// </summary>
        public List<LoginUser> loginUserList { get { return new List<LoginUser>(mLoginUserList); } }
        public int loginUserCount { get { return loginUserList.Count; } }

        public List<LoginUser> userList { get { return new List<LoginUser>(mUserList); } }
        public int userCount { get { return userList.Count; } }

        /// <summary>
        /// The selfUser that was in place before the latest change that CheckUpdateData accepted.
        /// </summary>
        public LoginUser lastSelfUser { get; private set; }

        /// <summary>
        /// Used by LoginWithTemporaryId, and cleared by OnLoggedIn and OnLoggedOut when that user
        /// logs in or out.
        /// </summary>
        public Guid temporaryLoginUserId { get; set; }

        [DataObservable] public LoginUser selfUser
        {
            get { return mSelfUser; }
            // lastSelfUser is updated only when CheckUpdateData returns true, so assigning the
            // same user again leaves it alone.
            set
            {
                LoginUser oldSelfUser = mSelfUser;
                if (this.CheckUpdateData("selfUser", ref mSelfUser, value))
                    lastSelfUser = oldSelfUser;
            }
        }
        public Guid selfUserId
        {
            get { return selfUser == null ? Guid.Empty : selfUser.userId; }
            // Only existing users are looked up; nothing is created. Guid.Empty clears selfUser,
            // and an unknown id logs an error and leaves selfUser unchanged.
            set
            {
                if (selfUserId == value)
                    return;

                LoginUser newSelfUser = GetUser(value, false);
                if (newSelfUser == null && value != Guid.Empty)
                {
                    LogMon.LogError("LoginManager.set_loginUserId error : can't find LoginUser id '" + value + "' !!!");
                    return;
                }

                selfUser = newSelfUser;
                this.UpdateData("selfUser", selfUser);
            }
        }

        /// <summary>
        /// Set by any authenticate response, including failed ones, and cleared only when the
        /// session ends.
        /// </summary>
        public bool hasLoggedIn { get; private set; }

        /// <summary>
        /// Created on first access with a random Guid through GetUser(add: true). It goes into
        /// mUserDict and mUserList like any user, but never into the login list.
        /// </summary>
        public LoginUser systemUser
        {
            get
            {
                if (mSystemUser == null)
                {
                    mSystemUser = GetUser(Guid.NewGuid(), true);
                    if (mSystemUser == null)
                        LogMon.LogException(new Exception("LoginManager.systemUser error : GetUser() failed !!!"));
                }
                return mSystemUser;
            }
        }

        public static List<string> GetSelectorUserNameList()
        {
            return instance && instance.loginSelector ? instance.loginSelector.GetUserNameList() : null;
        }

        /// <summary>
        /// Registers user data types before subscribing to NetworkManager's static
        /// connect/disconnect events; OnDestroy removes the same handlers.
        /// </summary>
        public override void OnPostAwake()
        {
            base.OnPostAwake();

            RegisterUserDataTypes();

            NetworkManager.onConnected.Add(OnConnected);
            NetworkManager.onDisconnected.Add(OnDisconnected);
        }

        protected virtual void Start()
        {
        }

        // logout all users
        public override IEnumerator _ProcessRestart_EndSession()
        {
            // Removing every user also empties the login list, and RemoveUser's RefreshSelfUser
            // calls leave selfUser null once the last one is gone.
            yield return base._ProcessRestart_EndSession();

            // cleanup all login users
            RemoveAllUsers();

            hasLoggedIn = false;
        }


        // Admin Menu 
        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            UnityGUI.Label(string.Format("LoginUsers : {0} / {1}", mLoginUserList.Count, mUserList.Count), string.Empty);

            UnityGUI.Label("--------- Login Users", string.Empty);

            // Users drawn here are remembered in mAdminLoginUsers so the second loop does not draw
            // them again.
            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                OnDrawAdminUser(mLoginUserList[i]);
                mAdminLoginUsers.Add(mLoginUserList[i]);
            }

            UnityGUI.Label("--------- Users", string.Empty);

            for (int i = 0; i < mUserList.Count; ++i)
            {
                if (mAdminLoginUsers.Contains(mUserList[i]))
                    continue;

                OnDrawAdminUser(mUserList[i]);
            }
        }

        /// <summary>
        /// The Open/Close button toggles mAdminSelectedUser, and only that user's full DrawAdmin
        /// output is shown.
        /// </summary>
        protected virtual void OnDrawAdminUser(LoginUser user)
        {
            UnityGUI.BeginHorizontal();
            UnityGUI.Label(string.Format("{0} ({1}) - {2}", user.userName, user.userId, user.loginStatus.ToString()), string.Empty);
            if (mAdminSelectedUser == user)
            {
                if (UnityGUI.Button("Close"))
                    mAdminSelectedUser = null;
            }
            else
            {
                if (UnityGUI.Button("Open"))
                    mAdminSelectedUser = user;
            }
            UnityGUI.EndHorizontal();

            if (mAdminSelectedUser == user)
                user.DrawAdmin(mAdminSelected, true, true, true, true);
        }

        protected virtual void OnDestroy()
        {
            NetworkManager.onConnected.Remove(OnConnected);
            NetworkManager.onDisconnected.Remove(OnDisconnected);
        }

        // network events
        protected virtual void OnConnected(string error)
        {
        }

        /// <summary>
        /// Saving network data and network coroutines are stopped on every disconnect. OnLoggedIn
        /// restarts the coroutines after authenticating again.
        /// </summary>
        protected virtual void OnDisconnected(string error)
        {
            // reset all saving network data
            NetworkDataContainerExtension.ResetAllSavingNetworkData();
            NetworkDataContainerExtension.StopNetworkCoroutines();

            // Only a disconnect with an error string moves LoggedIn/LoggingIn users to
            // WaitingConnection, where LoginWaitingUsers or _LoginUsers can log them in again. A
            // clean disconnect leaves their status as it is.
            if (!string.IsNullOrEmpty(error))
            {
                for (int i = 0; i < mLoginUserList.Count; ++i)
                {
                    LoginUser user = mLoginUserList[i];
                    if (user.loginStatus == LoginStatus.LoggedIn || user.loginStatus == LoginStatus.LoggingIn)
                        user.loginStatus = LoginStatus.WaitingConnection;
                }
            }
        }

        // init data loading
        public void RegisterInitDataLoader(INetworkDataLoader loader)
        {
            // The HashSet already ignores duplicates; the Contains check only skips the Add call.
            if (!mInitDataLoaders.Contains(loader))
                mInitDataLoaders.Add(loader);
        }

        public void UnregisterInitDataLoader(INetworkDataLoader loader)
        {
            mInitDataLoaders.Remove(loader);
        }

        public void OnResponseInitDataLoader(INetworkDataLoader loader)
        {
            if (loader.isFailed)
                return;
        }

        /// <summary>
        /// Registering a prefix again replaces its earlier type.
        /// </summary>
        public void RegisterUserDataType(string prefix, Type type)
        {
            if (mUserDataTypes.ContainsKey(prefix))
                mUserDataTypes[prefix] = type;
            else
                mUserDataTypes.Add(prefix, type);
        }

        /// <summary>
        /// The type is resolved by key prefix. The call returns null when no prefix matches, when
        /// the type does not derive from LoginUserDataBase (IsSubclassOf also excludes
        /// LoginUserDataBase itself), or when creation fails. postfix is what is left of the key
        /// after the prefix.
        /// </summary>
        public virtual LoginUserDataBase NewUserData(string key, out string postfix)
        {
            Type type = GetUserDataType(key, out postfix);
            if (type == null)
                return null;

            if (!type.IsSubclassOf(typeof(LoginUserDataBase)))
            {
                LogMon.LogError("LoginManager.NewUserData() error : key type (" + key + ", " + type.ToString() + ") is not type of LoginUserDataBase !!!");
                return null;
            }

            LoginUserDataBase userData = Activator.CreateInstance(type) as LoginUserDataBase;
            if (userData == null)
            {
                LogMon.LogError("LoginManager.NewUserData() error : failed to create key type (" + key + ", " + type.ToString() + ") !!!");
                return null;
            }

            return userData;
        }

        /// <summary>
        /// Returns the first registered prefix that the key starts with, plus the rest of the key.
        /// Example: with prefix "Item" registered, key "Item_3" gives that type and postfix "_3".
        /// When two prefixes both match, the result depends on the dictionary's enumeration order.
        /// </summary>
        public virtual Type GetUserDataType(string key, out string postfix)
        {
            postfix = string.Empty;

            // if type is registered, return it
            foreach (KeyValuePair<string, Type> pair in mUserDataTypes)
            {
                if (key.StartsWith(pair.Key))
                {
                    postfix = key.Substring(pair.Key.Length);
                    return pair.Value;
                }
            }

            return null;
        }

        protected virtual void RegisterUserDataTypes()
        {
        }

        // login
        public bool HasLastLoginInfo()
        {
            // GetString gives an empty string when the key is missing, so absent and empty stored
            // info both count as no info.
            string lastLogInfo = PlayerPrefs.GetString(KEY_LoginInfo);
            return !string.IsNullOrEmpty(lastLogInfo);
        }

        /// <summary>
        /// A non-empty selectorUser first overrides the selector's current choice. The saved
        /// entry's id is then used with the device id, allowCreate true and the entry's readOnly
        /// flag.
        /// </summary>
        public bool LoginWithSelector(string selectorUser = "")
        {
            if (!loginSelector)
                return false;

            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithSelector()</color>");

            if (!string.IsNullOrEmpty(selectorUser))
                loginSelector.selectedUserName = selectorUser;

            LoginSelector.SavedLogin selectorLogin = loginSelector.selectedLogin;
            if (selectorLogin == null)
                return false;

            // The Guid constructor throws on a string that is not in Guid format; an all-empty
            // Guid is refused.
            Guid loginUserId = new Guid(selectorLogin.userId);
            if (loginUserId == Guid.Empty)
                return false;

            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithSelector() : " + selectorLogin.userName + "</color>");

            return LoginWithId(loginUserId, true, null, true, selectorLogin.readOnly);
        }

        /// <summary>
        /// LoadLastInfo has already registered every saved user before this loop. The method
        /// returns true once any saved user was loaded, even if every one was skipped.
        /// </summary>
        public bool LoginWithSavedInfo()
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithSavedInfo()</color>");

            List<LoginUser> lastLoginUserList = LoadLastInfo();
            if (lastLoginUserList.Count == 0)
                return false;

            // No more than maxLoginUser saved users are restored, and users already logged in or
            // logging in are skipped. When maxLoginUser is 0 or less, there is no limit and all
            // saved users are tried.
            for (int i = 0; i < lastLoginUserList.Count && (maxLoginUser <= 0 || i < maxLoginUser); ++i)
            {
                LoginUser user = lastLoginUserList[i];
                if (user.loginStatus != LoginStatus.LoggedIn && user.loginStatus != LoginStatus.LoggingIn)
                    Login(user);
            }

            return true;
        }

        /// <summary>
        /// Logs in without the device id; Login sends an empty string in its place.
        /// </summary>
        public bool LoginWithTemporaryId()
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithTemporaryId()</color>");

            if (temporaryLoginUserId == Guid.Empty)
                return false;

            return LoginWithId(temporaryLoginUserId, false);
        }

        /// <summary>
        /// GetUser never looks up Guid.Empty, so this always creates a new user with an empty
        /// userId. OnLoggedIn later assigns the id the server returns.
        /// </summary>
        public bool LoginWithDevice()
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithDevice()</color> : " + AppManager.deviceId);

            LoginUser user = GetUser(Guid.Empty, true);

            Login(user);

            return true;
        }

        /// <summary>
        /// The auth values are copied, so later changes to the caller's dictionary do not reach the
        /// user; an empty dictionary is refused.
        /// </summary>
        public bool LoginWithSNS(Dictionary<string, object> authValues)
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithSNS()</color> : keys (" + (authValues == null ? string.Empty : string.Join(", ", new List<string>(authValues.Keys).ToArray())) + ")");

            if (authValues.Count == 0)
                return false;

            LoginUser user = GetUser(Guid.Empty, true);
            user.authValues = new Dictionary<string, object>(authValues);

            Login(user);

            return true;
        }

        /// <summary>
        /// Reuses the user registered under userId, or creates one. allowCreate, authValues and
        /// readOnly are overwritten on each call, and the method always returns true.
        /// </summary>
        public bool LoginWithId(Guid userId, bool useDeviceId = true, Dictionary<string, object> authValues = null, bool allowCreate = false, bool readOnly = false)
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.LoginWithId()</color> : userId(" + userId + ")");

            LoginUser loginUser = GetUser(userId, true);
            loginUser.allowCreate = allowCreate;
            loginUser.authValues = authValues == null ? null : new Dictionary<string, object>(authValues);
            loginUser.readOnly = readOnly;

            Login(loginUser, useDeviceId);

            return true;
        }

        /// <summary>
        /// Users here are already in the login list, so Login's SetLoggingInUser does not add them
        /// again, and the list stays stable while it is iterated.
        /// </summary>
        public void LoginWaitingUsers()
        {
            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                LoginUser user = mLoginUserList[i];
                if (user.loginStatus == LoginStatus.WaitingConnection)
                    Login(user);
            }
        }

        /// <summary>
        /// Sends the app's device id, or an empty string when useDeviceId is false.
        /// </summary>
        public void Login(LoginUser user, bool useDeviceId = true)
        {
            _Login(user, useDeviceId ? AppManager.deviceId : string.Empty);
        }

        /// <summary>
        /// Same retry as LoginWaitingUsers, but it skips null entries and can be overridden.
        /// </summary>
        protected virtual void _LoginUsers()
        {
            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                LoginUser user = mLoginUserList[i];
                if (user != null && user.loginStatus == LoginStatus.WaitingConnection)
                    Login(user);
            }
        }

        /// <summary>
        /// SetLoggingInUser runs first so that, while offline, the user is still queued as
        /// WaitingConnection. It can then be logged in later through LoginWaitingUsers or
        /// _LoginUsers.
        /// </summary>
        protected virtual void _Login(LoginUser user, string deviceId)
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager._Login() : " + user.debugInfo + "</color>");

            SetLoggingInUser(user);

            if (!NetworkManager.instance.isConnected)
                return;

            // show login message
            if (waitWhileLogin && DialogManager.instance)
                DialogManager.instance.StartWaiting("LoginProcess_" + user.authId);

            if (!string.IsNullOrEmpty(messageAuthenticating) && DataProxy.instance)
                DataProxy.instance.AddLoadingLog(messageAuthenticating, true);

            totalLogInTryCount++;

            // The reply is handled by OnLoggedIn, which finds the user again by the authId echoed
            // in the response or the request.
            AuthenticateRequest.Send(user.userId, user.authId, deviceId, user.authValues, user.allowCreate, user.hasAuthenticated, OnLoggedIn);
        }

        /// <summary>
        /// An unknown userId is ignored. LoggingOut status makes RefreshSelfUser skip the user, but
        /// the user stays in the login list until OnLoggedOut runs.
        /// </summary>
        public void Logout(Guid userId)
        {
            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.Logout() : userId(" + userId + ")</color>");

            LoginUser user = GetUser(userId, false);
            if (user == null)
                return;

            user.loginStatus = LoginStatus.LoggingOut;

            UnAuthenticateRequest.Send(userId, OnLoggedOut);
        }

        /// <summary>
        /// Sends a logout request for every user in the login list, whatever its status, including
        /// users still waiting or logging in.
        /// </summary>
        public void LogoutAll()
        {
            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                LoginUser user = mLoginUserList[i];
                Logout(user.userId);
            }
        }

        /// <summary>
        /// Users already LoggedIn are passed to the new handler at once, so a late subscriber is
        /// not left out. That replay goes by status, which is set before user data finishes
        /// loading.
        /// </summary>
        public void AddLoginDelegate(Action<LoginUser> onLoggedIn)
        {
            this.onLoggedIn.Add(onLoggedIn);

            // invoke for exist login users
            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                LoginUser user = mLoginUserList[i];
                if (user.loginStatus == LoginStatus.LoggedIn)
                    onLoggedIn(user);
            }
        }

        public void RemoveLoginDelegate(Action<LoginUser> onLoggedIn)
        {
            this.onLoggedIn.Remove(onLoggedIn);
        }

        public void AddLogoutDelegate(Action<LoginUser> onLoggedOut)
        {
            this.onLoggedOut.Add(onLoggedOut);
        }

        public void RemoveLogoutDelegate(Action<LoginUser> onLoggedOut)
        {
            this.onLoggedOut.Remove(onLoggedOut);
        }

        /// <summary>
        /// The stored value is a JSON list of strings, each one a JSON-serialized LoginUser, and
        /// each is read into a new loginUserType instance. Entries with an empty userId are
        /// dropped, and the rest are registered via AddUser. On an exception the error is logged
        /// and the users read so far are returned; those users stay registered.
        /// </summary>
        private List<LoginUser> LoadLastInfo()
        {
            List<LoginUser> lastLoginUserList = new List<LoginUser>();

            try
            {
                string lastLogInfo = PlayerPrefs.GetString(KEY_LoginInfo);
                if (string.IsNullOrEmpty(lastLogInfo))
                    return lastLoginUserList;

                List<string> lastLogins = JsonDotNetHelper.FromJson<List<string>>(lastLogInfo);
                if (lastLogins == null)
                    return lastLoginUserList;

                for (int i = 0; i < lastLogins.Count; ++i)
                {
                    string json = lastLogins[i];
                    LoginUser user = Activator.CreateInstance(loginUserType) as LoginUser;
                    JsonDotNetHelper.FromJson(user, json);

                    if (user.userId == Guid.Empty)
                        continue;

                    AddUser(user);
                    lastLoginUserList.Add(user);
                }
            }
            catch (Exception e)
            {
                LogMon.LogError(e.ToString());
                LogMon.LogError("LoginManager.LoadLastInfo() error : exception ocurred !!!");
            }

            return lastLoginUserList;
        }

        /// <summary>
        /// Overwrites the stored list with this single user. GetUser is called with add: true, so
        /// an unknown id registers a new, mostly empty user, which is then saved.
        /// </summary>
        public void SaveLoginInfo(Guid newUserId)
        {
            List<string> loginInfoList = new List<string>();

            LoginUser newUser = GetUser(newUserId, true);
            if (newUser == null || newUser.dontSaveLoginInfo)
                return;

            String loginInfo = JsonDotNetHelper.ToJson(newUser);
            loginInfoList.Add(loginInfo);

            PlayerPrefs.SetString(KEY_LoginInfo, JsonDotNetHelper.ToJson(loginInfoList));
        }

        /// <summary>
        /// By default the user is flagged so that SaveLoginInfo leaves it out; pass saveLoginInfo
        /// true to keep it in the saved info.
        /// </summary>
        public void SetTemporaryLoginId(Guid userId, bool saveLoginInfo = false)
        {
            temporaryLoginUserId = userId;

            LoginUser user = GetUser(userId, true);
            if (user != null)
                user.dontSaveLoginInfo = !saveLoginInfo;
        }

        /// <summary>
        /// Writes every user in the login list that is not flagged dontSaveLoginInfo. If none
        /// qualifies, the stored value is left as it was instead of being cleared; for example,
        /// with only a temporary user logged in, the previous saved list stays.
        /// </summary>
        private void SaveLoginInfo()
        {
            List<string> loginInfoList = new List<string>();

            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                LoginUser user = mLoginUserList[i];

                if (user.dontSaveLoginInfo)
                    continue;

                String loginInfo = JsonDotNetHelper.ToJson(user);
                loginInfoList.Add(loginInfo);
            }

            if (loginInfoList.Count > 0)
                PlayerPrefs.SetString(KEY_LoginInfo, JsonDotNetHelper.ToJson(loginInfoList));
        }

        /// <summary>
        /// Creates the user if the id is unknown, then lets the user object send the request; the
        /// user is returned so the caller can watch it.
        /// </summary>
        public LoginUser RequestUserData(Guid userId, string keys, Action<RequestPacket, ResponsePacket> onResponse)
        {
            LoginUser user = GetUser(userId, true);
            user.RequestUserData(keys, onResponse);

            return user;
        }

        // user
        public LoginUser GetUser(Guid userId)
        {
            return GetUser(userId, false);
        }

        /// <summary>
        /// Guid.Empty is never looked up. So GetUser(Guid.Empty, false) returns null, and
        /// GetUser(Guid.Empty, true) always builds a new user.
        /// </summary>
        public LoginUser GetUser(Guid userId, bool add)
        {
            LoginUser user;
            if (userId != Guid.Empty && mUserDict.TryGetValue(userId, out user))
                return user;

            if (!add)
                return null;

            user = Activator.CreateInstance(loginUserType) as LoginUser;
            user.userId = userId;

            AddUser(user);

            return user;
        }

        /// <summary>
        /// Safe to call again for a registered user. A user with an empty userId goes only into the
        /// authId map and mUserList; when two users share an authId, the first one keeps the map
        /// entry.
        /// </summary>
        private void AddUser(LoginUser user)
        {
            if (!mAuthUserDict.ContainsKey(user.authId))
                mAuthUserDict.Add(user.authId, user);

            if (user.userId != Guid.Empty && !mUserDict.ContainsKey(user.userId))
                mUserDict.Add(user.userId, user);

            if (!mUserList.Contains(user))
                mUserList.Add(user);
        }

        /// <summary>
        /// mUserList loses the user only if its userId was in mUserDict, so a user with an empty
        /// userId stays listed. The user is also dropped from the login list, and selfUser is
        /// chosen again if it was this user. Returns false only for null.
        /// </summary>
        public bool RemoveUser(LoginUser user)
        {
            if (user == null)
                return false;

            mAuthUserDict.Remove(user.authId);

            if (mUserDict.Remove(user.userId))
                mUserList.Remove(user);

            mLoginUserList.Remove(user);

            if (selfUser == user)
                RefreshSelfUser();

            return true;
        }

        /// <summary>
        /// A user whose userId is Guid.Empty is not dropped from mUserList by RemoveUser, so it can
        /// still be listed after this loop.
        /// </summary>
        public void RemoveAllUsers()
        {
            mTempUserList.Clear();

            for (int i = 0; i < mUserList.Count; ++i)
                mTempUserList.Add(mUserList[i]);

            for (int i = 0; i < mTempUserList.Count; ++i)
                RemoveUser(mTempUserList[i]);

            mTempUserList.Clear();
        }

        /// <summary>
        /// A LoggedIn user keeps its status. Any other user becomes WaitingConnection while offline
        /// or LoggingIn when connected. The status changes even when the maxLoginUser check below
        /// refuses to add the user.
        /// </summary>
        public void SetLoggingInUser(LoginUser user)
        {
            if (user.loginStatus != LoginStatus.LoggedIn)
            {
                if (!NetworkManager.instance.isConnected)
                    user.loginStatus = LoginStatus.WaitingConnection;
                else
                    user.loginStatus = LoginStatus.LoggingIn;
            }

            if (debug)
                LogMon.Log("LoginManager.SetLoggingInUser() : user (" + user.debugInfo + ")");

            // update mLoginUserList
            if (!mLoginUserList.Contains(user))
            {
                if (maxLoginUser > 0 && mLoginUserList.Count >= maxLoginUser)
                {
                    LogMon.LogError("LoginManager.SetLoggingInUser() error : trying to add " + user.debugInfo + " more than maxLoginUser (" + maxLoginUser + ") !!!");
                    return;
                }

                mLoginUserList.Add(user);
            }

            // connect self user to new user
            if (selfUser == null)
                RefreshSelfUser();
        }

        /// <summary>
        /// The user keeps its registry entries (userId, authId, list) and only leaves the login
        /// cycle with status None.
        /// </summary>
        public void ResetLoggingInUser(LoginUser user)
        {
            if (user == null)
                return;

            user.loginStatus = LoginStatus.None;

            if (debug)
                LogMon.Log("LoginManager.ResetLoggingInUser() : user (" + user.debugInfo + ")");

            // remove from mLoginUserList
            mLoginUserList.Remove(user);

            if (selfUser == user)
                RefreshSelfUser();
        }

        /// <summary>
        /// Picks the first login-list user whose status is not None or LoggingOut. Example: for [A
        /// LoggingOut, B WaitingConnection], B is chosen. If none qualifies, selfUser stays null,
        /// and assigning through the property updates lastSelfUser.
        /// </summary>
        protected virtual void RefreshSelfUser()
        {
            selfUser = null;

            for (int i = 0; i < mLoginUserList.Count; ++i)
            {
                if (mLoginUserList[i].loginStatus == LoginStatus.None || mLoginUserList[i].loginStatus == LoginStatus.LoggingOut)
                    continue;

                selfUser = mLoginUserList[i];
                break;
            }
        }

        /// <summary>
        /// requestPacket can be null, so empty ids in the response are filled from the request only
        /// when one exists.
        /// </summary>
        private void OnLoggedIn(RequestPacket requestPacket, ResponsePacket responsePacket)
        {
            AuthenticateRequest request = requestPacket != null ? requestPacket.packetData as AuthenticateRequest : null;
            AuthenticateResponse response = responsePacket.packetData as AuthenticateResponse;

            Guid authId = response.AuthId;
            Guid userId = response.UserId;
            LogMon.Log("LoginManager.OnLoggedIn() : AuthId(" + authId.ToString() + "), UserId" + userId.ToString() + ")");

            hasLoggedIn = true;

            if (request != null)
            {
                if (authId == Guid.Empty)
                    authId = request.AuthId;

                if (userId == Guid.Empty)
                    userId = request.UserId;
            }

            // close login message
            if (waitWhileLogin && DialogManager.instance)
                DialogManager.instance.EndWaiting("LoginProcess_" + authId);

            // get user
            LoginUser user;
            // The pending user is found by authId. If that fails, the userId from the response is
            // used to get or create a user, and without one the reply is dropped.
            if (!mAuthUserDict.TryGetValue(authId, out user))
            {
                LogMon.LogError("LoginManager.OnLoggedIn() error : can't find AuthId(" + authId + ") !!!");

                if (!string.IsNullOrEmpty(messageAuthenticationFailed) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format(messageAuthenticationFailed, "INVALID_AUTHID"), false, true);

                // create temporary user
                if (userId == Guid.Empty)
                {
                    LogMon.LogError("LoginManager.OnLoggedIn() error : invalid AuthId(" + authId + "), UserId is Empty !!!");
                    return;
                }

                user = GetUser(userId, true);
            }

            // check login fail
            if (responsePacket.errorCode != NetworkErrorCode.OK || response.AuthResult == AuthenticateResult.UnAuthenticated)
            {
                if (!string.IsNullOrEmpty(messageAuthenticationFailed) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format(messageAuthenticationFailed, responsePacket.errorString), false, true);

                // reset status if new login user failed
                if (user.loggedInCount == 0)
                    ResetLoggingInUser(user);

                LogMon.Log("<color=#0000ff>LoginManager.OnLoggedIn() : " + user.debugInfo + " error returned (" + responsePacket.errorString + ")</color>");

                OnLoginFailed(user);
                return;
            }

            // Even a successful response is dropped when no userId can be found, and the user's
            // status is left as it was.
            if (userId == Guid.Empty)
            {
                if (!string.IsNullOrEmpty(messageAuthenticationFailed) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format(messageAuthenticationFailed, "INVALID_USERID"), false, true);

                LogMon.LogError("LoginManager.OnLoggedIn() error : UserId(" + user.userId + ") is not valid !!!");
                return;
            }

            // change user id
            if (user.userId != userId)
            {
                if (debug)
                    LogMon.Log(string.Format("<color=#0000ff>LoginManager.OnLoggedIn() : userId changed ({0} -> {1})</color>", user.userId, userId));

                // remove existing userId mapping
                if (user.userId != Guid.Empty)
                    RemoveUser(user);

                // check new userId mapping is exists
                LoginUser tempUser = GetUser(userId, false);
                if (tempUser != null && user != tempUser)
                {
                    LogMon.LogWarning("LoginManager.OnLoggedIn() warning : userId is changed to existing user (" + user.userId + " -> " + userId + ") !!!");
                    user = tempUser;
                }

                user.userId = userId;
                AddUser(user);

                SetLoggingInUser(user);
            }

            if (debug)
                LogMon.Log("<color=#0000ff>LoginManager.OnLoggedIn() : " + user.debugInfo + ", error(" + (response.Error == null ? string.Empty : response.Error) + ")</color>");

            if (AnalyticsManager.instance)
            {
                AnalyticsManager.instance.userId = user.userId;
                AnalyticsManager.instance.LogEvent("Login", "LoggedIn", "LoggedIn", 0);
            }

            if (!string.IsNullOrEmpty(messageAuthenticationOK) && DataProxy.instance)
                DataProxy.instance.AddLoadingLog(messageAuthenticationOK);

            // update dont save login info by user id temporal setting
            if (temporaryLoginUserId == user.userId)
                temporaryLoginUserId = Guid.Empty;         // always save loginInfo

            // update infos
            user.loggedInCount++;
            user.userName = response.UserName;
            user.createdUser = response.AuthResult == AuthenticateResult.Created;

            user.loginStatus = LoginStatus.LoggedIn;
            user.loginTime = Clock.UtcNow;
            user.lastDeviceId = AppManager.deviceId;

            // For each SNS account the server reports on a known platform, the account is linked
            // to the user. A platform whose local account is different is logged out; matching
            // platform types are gathered and passed to LogoutAllPlatforms.
            if (checkSNSUser)
            {
                mTempSNSPlatforms.Clear();

                // set sns users
                foreach (KeyValuePair<string, string> pair in response.SnsUsers)
                {
                    string snsType = pair.Key;
                    string snsUserId = pair.Value;
                    LogMon.Log("LoginManager.OnLoggedIn() : LoginUser (" + user.debugInfo + "), SNS (" + snsType + "), SnsUserId (" + snsUserId + ")");

                    ISNSPlatformBase snsPlatform = SNSManager.instance.GetPlatform(snsType);
                    if (snsPlatform == null)
                        continue;

                    SNSUser snsUser = SNSManager.instance.GetUser(snsUserId, snsPlatform, true);
                    user.AddSnsUser(snsUser);

                    // check exist user is same with authenticated user
                    if (snsPlatform.localUser != null && snsPlatform.localUser.id != snsUserId)
                        snsPlatform.Logout();
                    else
                        mTempSNSPlatforms.Add(snsPlatform.snsType);
                }

                // if not yet logged in sns users, logout them
                SNSManager.instance.LogoutAllPlatforms(mTempSNSPlatforms);
                mTempSNSPlatforms.Clear();
            }

            // update last login info
            SaveLoginInfo();
            totalLoggedInCount++;

            // load user data
            if (!user.isLoaded)
            {
                if (!string.IsNullOrEmpty(messageUserDataRequesting) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(messageUserDataRequesting, true);

                user.RequestUserData(string.Empty, OnResponseUserData);
            }

            // Runs after the user is LoggedIn, so NetworkManager resends its requests under the
            // new authentication.
            NetworkManager.instance.ResendAllRequests();

            // start network coroutines
            NetworkDataContainerExtension.StartNetworkCoroutines();
        }

        /// <summary>
        /// A failed unauthenticate request is sent again with the same callback, repeating until
        /// the server returns OK.
        /// </summary>
        protected virtual void OnLoggedOut(RequestPacket requestPacket, ResponsePacket responsePacket)
        {
            UnAuthenticateResponse response = responsePacket.packetData as UnAuthenticateResponse;

            // retry until success
            if (responsePacket.errorCode != NetworkErrorCode.OK)
            {
                LogMon.Log("<color=#0000ff>LoginManager.OnLoggedOut() : LoginUser (" + response.UserId + ") error returned (" + responsePacket.errorString + ")</color>");
                UnAuthenticateRequest.Send(response.UserId, OnLoggedOut);
                return;
            }

            OnLoggedOut(response.UserId, response.AuthId, response.Reason);
        }

        /// <summary>
        /// Public so a logout can be applied from ids and a reason without a response packet. The
        /// user is found by userId first and then by authId. ResetLoggingInUser runs before the
        /// delegates, so handlers see status None and a user already out of the login list.
        /// </summary>
        public virtual void OnLoggedOut(Guid userId, Guid authId, UnAuthenticateReason reason)
        {
            LogMon.Log("LoginManager.OnLoggedOut() : Guid(" + userId.ToString() + "), Reason(" + reason.ToString() + ")");

            // get user
            LoginUser user = GetUser(userId, false);
            if (user == null)
            {
                if (!mAuthUserDict.TryGetValue(authId, out user) || user == null)
                {
                    LogMon.LogError("LoginManager.OnLoggedOut() error : can't find LoginUser, UserId(" + userId.ToString() + "), AuthId (" + authId.ToString() + ") !!!");
                    return;
                }
            }

            LogMon.Log("<color=#0000ff>LoginManager.OnLoggedOut() : " + user.debugInfo + "</color>");

            // clear last login user id if saved
            if (temporaryLoginUserId == user.userId)
                temporaryLoginUserId = Guid.Empty;

            // update logout info
            user.logoutReason = reason;

            ResetLoggingInUser(user);

            // call delegattes
            onLoggedOut.Invoke(user);

            // disconnect socket
            if (disconnectAfterLogout && !isLoggedIn && NetworkManager.instance)
                NetworkManager.instance.DisconnectFromServer();
        }

        /// <summary>
        /// With relogginOnFailure on, this sends another authenticate request at once and skips the
        /// dialog. Otherwise selfUser is chosen again, and the error dialog opens if both
        /// DialogManager and messageLoginError are available.
        /// </summary>
        protected void OnLoginFailed(LoginUser user)
        {
            if (relogginOnFailure)
            {
                Login(user);
                return;
            }

            if (selfUser == user)
                RefreshSelfUser();

            // dialog
            if (DialogManager.instance && !string.IsNullOrEmpty(messageLoginError))
            {
                DlgCommon dlgCommon = DialogManager.instance.OpenDialog<DlgCommon>(loginErrorDialog);
                dlgCommon.title = string.Empty;
                dlgCommon.text = LocalizationManager.instance.Format(messageLoginError, mError);
            }
        }

        /// <summary>
        /// Each failure path (network error, unknown user, error in the response) logs and returns
        /// without firing onLoggedIn. Only a clean response invokes the login delegates.
        /// </summary>
        protected virtual void OnResponseUserData(RequestPacket requestPacket, ResponsePacket responsePacket)
        {
            if (responsePacket.errorCode != NetworkErrorCode.OK)
            {
                if (!string.IsNullOrEmpty(messageUserDataFailed) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format(messageUserDataFailed, responsePacket.errorCode.ToString()), false, true);

                return;
            }

            UserDataResponse response = responsePacket.packetData as UserDataResponse;

            // The lookup does not create a user, so a reply for a user removed in the meantime is
            // reported as INVALID_USERID.
            LoginUser user = GetUser(response.UserId);
            if (user == null)
            {
                if (!string.IsNullOrEmpty(messageUserDataFailed) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format(messageUserDataFailed, "INVALID_USERID"), false, true);

                LogMon.LogError("LoginManager.OnResponseUserData() error : GetUser() failed (" + response.UserId.ToString() + ") !!!");
                return;
            }

            if (!string.IsNullOrEmpty(response.Error))
            {
                if (!string.IsNullOrEmpty(messageUserDataFailed) && DataProxy.instance)
                    DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format(messageUserDataFailed, response.Error), false, true);

                LogMon.LogError("LoginManager.OnResponseUserData() error : Error (" + response.Error + "), UserId (" + response.UserId.ToString() + ") !!!");
                return;
            }

            if (!string.IsNullOrEmpty(messageUserDataOK) && DataProxy.instance)
                DataProxy.instance.AddLoadingLog(messageUserDataOK);

            onLoggedIn.Invoke(user);
        }

        protected virtual void OnResponseFriendsUserData(RequestPacket requestPacket, ResponsePacket responsePacket)
        {
        }
    }
}
