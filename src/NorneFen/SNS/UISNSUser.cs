/*
 * A view bound to one SNSUser. Assigning a different user loads that user's picture and calls the
 * OnRefreshUserInfo hook. A global SNSUser.onUserInfo listener reloads the picture when info for
 * the bound user arrives. The listener is added in Awake or when the view is taken from the object
 * cache, and removed in OnDestroy or on return to the cache, where the user and click handlers are
 * also cleared.
 */
using NorneFen.UI;

namespace NorneFen.SNS {
    public class UISNSUser : UITemplate {
        SNSUser mSnsUser;
        /// <summary>
        /// Handlers added by owners such as list rows; cleared when the view goes back to the
        /// cache.
        /// </summary>
        public EventDelegates1<UISNSUser> onClickedUser = new EventDelegates1<UISNSUser>();
        
        [DataObservable]
        public SNSUser snsUser {
            get { return mSnsUser; }
            set {
                if (this.CheckUpdateData(ref mSnsUser, value))
                    RefreshUserInfo();
            }
        }

        public bool self { get { return snsUser != null ? snsUser.selfUser : false; } }

        protected virtual void Awake() {
            SNSUser.onUserInfo.Add(OnInvokedUserInfo);
        }
        
        protected override void OnDestroy() {
            base.OnDestroy();
            SNSUser.onUserInfo.Remove(OnInvokedUserInfo);
        }

        protected virtual void InstantiateFromCache() {
            SNSUser.onUserInfo.Add(OnInvokedUserInfo);
        }

        protected virtual void OnReturnToCache() {
            SNSUser.onUserInfo.Remove(OnInvokedUserInfo);
            snsUser = null;
            // Clears the handlers so a reused view does not call into its previous owner.
            onClickedUser.Clear();
        }

        protected virtual void OnInvokedUserInfo(SNSUser invokedUser, string error) {
            // Matched by reference; the error argument is not checked, so the picture is loaded
            // again even when an error is reported.
            if (snsUser == invokedUser)
                snsUser.LoadPicture();
        }
        
        public void SetupSnsUser(string snsPlatform, string snsUserId) {
            // Resolves the user through SNSManager from the user id and platform name; the setter
            // then refreshes the view if the user changed.
            snsUser = SNSManager.instance.GetUser(snsUserId, snsPlatform, true);
        }
        
        protected virtual void OnRefreshUserInfo() {}
        
        public void RefreshUserInfo() {
            if (snsUser != null)
                snsUser.LoadPicture();
            OnRefreshUserInfo();
        }
        
        public void OnClickedUser() {
            onClickedUser.Invoke(this);
        }
    }
}
