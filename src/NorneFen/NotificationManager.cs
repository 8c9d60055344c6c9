using System.Collections.Generic;
using UnityEngine;
using System.Text;
using UTNotifications;

namespace NorneFen
{
    /// <summary>
    /// - 앱 내에서 사용하는 Notification들을 관리하는 Manager 컴포넌트에서 확장한 클래스
    /// </summary>
    public class NotificationManager : ManagerBase<NotificationManager>
    {
        /// <summary>
        /// Shared by every instance and cleared before each use, so the receive log is rebuilt from
        /// empty on every callback.
        /// </summary>
        static private StringBuilder sb = new StringBuilder();
        #region Parameters
        // Test용 core 멤버 변수
        protected int mTestId;
        /// <summary>
        /// Passed to UTNotifications Manager.Initialize in OnPostAwake, so changing it afterwards
        /// has no effect until the next initialization.
        /// </summary>
        public bool receiveNotifications = true;
        // Test용 멤버 변수
        protected string mTestTitle = "TestTitle";
        protected string mTestText = "TestText";
        protected int mTestFirstSeconds = 10;
        protected int mTestIntervalSeconds = 5;
        /// <summary>
        /// -1 is passed straight through as the badge number.
        /// </summary>
        protected int mTestBadge = -1;
        /// <summary>
        /// 사용중인 Push Provider Name
        /// </summary>
        public string providerName { get; protected set; }
        /// <summary>
        /// 해당 App의 등록 Id 값
        /// </summary>
        public string registrationId { get; protected set; }
        /// <summary>
        /// 초기화되었는지 여부
        /// </summary>
        public bool isInitialized { get; private set; }
        /// <summary>
        /// Set true just before Initialize and cleared only when Initialize returns false or a
        /// registration id arrives, so it stays true until the provider answers.
        /// </summary>
        public bool isInitializing { get; private set; }
        #endregion
        /// <summary>
        /// Formats id, title, text, profile, badge and the userData as JSON on one header line plus
        /// the JSON below, for debug logs.
        /// </summary>
        static public string ToString(ReceivedNotification notification)
        {
            return string.Format("{0} - {1} / {2} / Profile ({3}) / Badge ({4})\n{5}",
                notification.id,
                notification.title,
                notification.text,
                notification.notificationProfile,
                notification.badgeNumber,
                JsonDotNetHelper.ToJson(notification.userData));
        }

        /// <summary>
        /// AwakeChild() 실행후 호출되는 함수
        /// </summary>
        public override void OnPostAwake()
        {
            // Base setup runs first; the callbacks are hooked before Initialize so a registration
            // id or notification raised during initialization is not missed.
            base.OnPostAwake();

            // Registration Id를 얻을 때 콜백 함수를 등록
            UTNotifications.Manager.Instance.OnSendRegistrationId += OnSendRegistrationId;
            // 클릭 Notification을 수신했을 때 콜백 함수를 등록
            UTNotifications.Manager.Instance.OnNotificationClicked += OnNotificationClicked;
            // Notification을 수신했을 때 콜백함수를 등록
            UTNotifications.Manager.Instance.OnNotificationsReceived += OnNotificationReceived;

            // Notification Manager 초기화
            isInitializing = true;
            // On failure the state is reset so callers do not wait for initialization forever;
            // isInitialized stays false.
            if (!UTNotifications.Manager.Instance.Initialize(receiveNotifications)) { isInitializing = false; LogMon.LogError("NotificationManager.Start() error : UTNotification.Manager.Initialize() failed !!!"); return; }
        }

        /// <summary>
        /// 단말에 등록되어있는지 확인후 전송된 Registration Id를 받았을 때 콜백받는 함수
        /// </summary>
        /// <param name="providerName">부여받은 Push provider name</param>
        /// <param name="registrationId">부여받은 Registration Id</param>
        protected virtual void OnSendRegistrationId(string providerName, string registrationId)
        {
            if (debug) { LogMon.Log(string.Format("NotificationManager.OnSendRegistrationId() : Provider ({0}), Id ({1})", providerName, registrationId)); }

            // Initialization counts as finished only once a registration id has been delivered,
            // not when Initialize returns true.
            isInitializing = false;
            isInitialized = true;
            this.providerName = providerName;
            this.registrationId = registrationId;
        }

        /// <summary>
        /// 화면에 표시된 Notification이거나 Push Notification을 클릭했을 때 콜백 수신되는 함수
        /// </summary>
        /// <param name="notification"></param>
        protected virtual void OnNotificationClicked(ReceivedNotification notification)
        {
            if (debug)
            {
                LogMon.Log(string.Format("NotificationManager.OnNotificationClicked() : \n{0}", ToString(notification)));
            }
        }

        /// <summary>
        /// Notification이나 Push Notifications을 수신했을 때 콜백 수신되는 함수
        /// </summary>
        /// <param name="receivedNotifications"></param>
        protected virtual void OnNotificationReceived(IList<ReceivedNotification> receivedNotifications)
        {
            if (debug)
            {
                // Android가 아닌 경우 단일 Notification만 송수신 가능
                // 단, Android는 하나의 Notification을 인지하고 있는 앱으로 Notification을 전송하는 경우
                // 해당 Notification에 대한 정보만 수신 가능
                // ReceivedNotification의 notificationProfile 결과에 근거해서 기본 profile을 사용했는지 추가 profile을 사용했는지 알 수 있다.

                sb.Length = 0;
                // More than one notification can arrive at once, so each one is appended on its
                // own line.
                for (int i = 0; i < receivedNotifications.Count; ++i)
                {
                    var notification = receivedNotifications[i];
                    sb.Append("\n");
                    sb.Append(NotificationManager.ToString(notification));
                }

                LogMon.Log(string.Format("NotificationManager.OnNotificationClicked() : {0}", sb.ToString()));
            }
        }

        /// <summary>
        /// 지역 Notification을 서비스에 추가, PushService에 등록한다.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="id"></param>
        /// <param name="firstSeconds"></param>
        /// <param name="intervalSeconds"></param>
        /// <param name="userData"></param>
        /// <param name="profile"></param>
        /// <param name="badgeNumber"></param>
        public void ThrowNotification(string title, string text, int id, int firstSeconds = 0, int intervalSeconds = 0, Dictionary<string, string> userData = null, string profile = null, int badgeNumber = -1)
        {
            // Zero delay and zero interval posts immediately; in that path userData, profile and
            // badgeNumber are not forwarded.
            if (firstSeconds == 0 && intervalSeconds == 0)
            {
                UTNotifications.Manager.Instance.PostLocalNotification(title, text, id, null, null, -1);
                return;
            } 

            // A positive delay with no interval schedules once; a nonzero interval repeats every
            // intervalSeconds after the first firing, e.g. 10 and 5 fire at 10s, 15s, 20s.
            if (intervalSeconds == 0)
            {
                UTNotifications.Manager.Instance.ScheduleNotification(firstSeconds, title, text, id, userData, profile, badgeNumber);
            }
            else
            {
                UTNotifications.Manager.Instance.ScheduleNotificationRepeating(firstSeconds, intervalSeconds, title, text, id, userData, profile, badgeNumber);
            }
        }

        /// <summary>
        /// 지역 Notification을 서비스에 추가, PushService에 등록한다.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="id"></param>
        /// <param name="firstDateTime"></param>
        /// <param name="intervalSeconds"></param>
        /// <param name="userData"></param>
        /// <param name="profile"></param>
        /// <param name="badgeNumber"></param>
        public void ThrowNotification(string title, string text, int id, System.DateTime firstDateTime, int intervalSeconds = 0, Dictionary<string, string> userData = null, string profile = null, int badgeNumber = -1)
        {
            // Same split as the seconds overload, but the first firing is at an absolute time.
            if (intervalSeconds == 0)
            {
                UTNotifications.Manager.Instance.ScheduleNotification(firstDateTime, title, text, id, userData, profile, badgeNumber);
            }
            else
            {
                UTNotifications.Manager.Instance.ScheduleNotificationRepeating(firstDateTime, intervalSeconds, title, text, id, userData, profile, badgeNumber);
            }
        }

        /// <summary>
        /// 관리자 패널 잠금 여부
        /// </summary>
        public override bool hasAdminContent { get { return true; } }

        /// <summary>
        /// 관리자 패널 그리기
        /// </summary>
        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            mTestTitle = UnityGUI.TextField("Title", mTestTitle);
            mTestText = UnityGUI.TextField("Text", mTestText);
            mTestId = UnityGUI.IntField("ID", mTestId);

            mTestFirstSeconds = UnityGUI.IntField("First Seconds", mTestFirstSeconds);
            mTestIntervalSeconds = UnityGUI.IntField("Interval Seconds", mTestIntervalSeconds);

            // This field edits the badge number even though its label reads "ID".
            mTestBadge = UnityGUI.IntField("ID", mTestBadge);

            if (UnityGUI.Button("Throw"))
            {
                // Uses the panel values; the defaults 10 and 5 schedule a repeating notification.
                ThrowNotification(mTestTitle, mTestText, mTestId, mTestFirstSeconds, mTestIntervalSeconds, null, null, mTestBadge);
            }
        }
    }
}
