/*
 * Opens a URL on click. The URL comes from the localization table when the localized key exists,
 * and from the serialized _url otherwise. URLs that start with mailto: go through SendEmail, which
 * appends a subject and body, each localized the same way, as escaped query parameters.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Text;

namespace NorneFen.UI {
    [AddComponentMenu("NorneFen/NorneFen.UI.BtnOpenURL")]
    public class BtnOpenURL : ButtonBase {
        [Localization] public string localizedURL;
        [SerializeField] private string _url;
        [Localization] public string emailSubject;
        [Localization] public string emailBody;

        [DataObservable]
        public virtual string url {
            // The localized value wins only when LocalizationManager exists and has the key;
            // otherwise the serialized fallback is returned, which may be empty.
            get {
                if (LocalizationManager.instance && LocalizationManager.instance.HasKey(localizedURL)) {
                    return LocalizationManager.instance.Get(localizedURL);
                }
                return _url;
            }
        }

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected override void _OnPointerClick(PointerEventData eventData) {
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            if (url.StartsWith("mailto:")) {
                SendEmail();
                
            } else {
                Application.OpenURL(url);
            }
        }

        public void SendEmail() {
            StringBuilder sb = new StringBuilder();
            sb.Append(url);
            string subject = LocalizationManager.instance && LocalizationManager.instance.HasKey(emailSubject) ? LocalizationManager.instance.Get(emailSubject) : emailSubject;
            string body = LocalizationManager.instance && LocalizationManager.instance.HasKey(emailBody) ? LocalizationManager.instance.Get(emailBody) : emailBody;
            // EscapeURL writes spaces as +, which a mailto URL does not read as a space, so each +
            // becomes %20. For example, "Hi there" ends up as Hi%20there.
            sb.Append("?subject=").Append(WWW.EscapeURL(subject).Replace("+", "%20"));
            sb.Append("&body=").Append(WWW.EscapeURL(body).Replace("+", "%20"));
            Application.OpenURL(sb.ToString());
        }
    }
}
