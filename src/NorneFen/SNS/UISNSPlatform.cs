/*
 * Wraps one SNS platform, named by platformName, for UI binding. It resolves the platform from
 * SNSManager on first use and exposes its enabled and login states. Login and authentication
 * actions are forwarded only when the platform reports they are allowed. It listens to
 * SNSManager's login status event between Awake and OnDestroy and republishes its data only for
 * its own platform.
 */
using System;
using NorneFen.UI;

namespace NorneFen.SNS {
    [Serializable]
    public class UISNSPlatform : DataContainer {
        public string platformName;

        ISNSPlatformBase mSnsPlatform;
        [DataObservable]
        public ISNSPlatformBase snsPlatform {
            get {
                // A found platform is cached; a null result is not, so later reads try the lookup
                // again.
                if (mSnsPlatform == null && !string.IsNullOrEmpty(platformName))
                    mSnsPlatform = SNSManager.instance.GetPlatform(platformName);
                return mSnsPlatform;
            }
        }
        [DataObservable]
        public bool snsEnabled { get { return snsPlatform != null && snsPlatform.isEnabled; } }
        [DataObservable]
        public bool isLoggedIn { get { return snsPlatform != null && snsPlatform.isLoggedIn; } }
        [DataObservable]
        public bool isLoggedOut { get { return snsPlatform != null && !snsPlatform.isLoggedIn && !snsPlatform.isLoggingIn; } }

        protected virtual void Awake() {
            SNSManager.onChangeLoginStatus.Add(OnChangeSNSLogin);
        }

        protected virtual void OnDestroy() {
            SNSManager.onChangeLoginStatus.Remove(OnChangeSNSLogin);
        }

        protected virtual void OnChangeSNSLogin(ISNSPlatformBase snsPlatform) {
            // Status changes of other platforms are ignored; the match is by reference.
            if (this.snsPlatform != snsPlatform) return;
            this.UpdateData();
        }

        [DataFunction]
        public void Login() {
            // Each action does nothing when the platform is missing or its matching can flag is
            // false.
            if (snsPlatform != null && snsPlatform.canLogin)
                snsPlatform.Login();
        }

        [DataFunction]
        public void Logout() {
            if (snsPlatform != null && snsPlatform.canLogout)
                snsPlatform.Logout();
        }

        [DataFunction]
        public void Authenticate() {
            if (snsPlatform != null && snsPlatform.canAuthenticate)
                snsPlatform.Authenticate();
        }

        [DataFunction]
        public void Unauthenticate() {
            if (snsPlatform != null && snsPlatform.canUnauthenticate)
                snsPlatform.UnAuthenticate();
        }
    }
}
