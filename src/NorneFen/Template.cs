/*
 * Base for template components. Each one carries a GUID identity kept as a serialized string, a
 * display name that falls back to the object's name, an origin reference and access to the
 * TemplateManager for its type. The id is parsed fresh in the editor but cached while playing, and
 * it can only be changed outside play mode.
 */
using System;
using UnityEngine;

namespace NorneFen {
    public abstract class Template<T> : DataContainer, ITemplate<T> where T:Component, ITemplate<T> {
        [SerializeField]
        [Guid] byte[] _templateIdBytes = Guid.Empty.ToByteArray();
        [SerializeField]
        [Guid] string _templateId = Guid.NewGuid().ToString();
        [Localization] [SerializeField]
        public string _templateName;
        public T _origin;

        Guid mTemplateId = Guid.Empty;

        [DataObservable]
        public string prefabName {
            get { return name; }
            set {}
        }
        public virtual Guid templateId {
            get {
                // Outside play mode the string is parsed on every read, so edits show at once;
                // while playing, the first parse is cached.
                if (!Application.isPlaying)
                    return new Guid(_templateId);
                if (mTemplateId == Guid.Empty)
                    mTemplateId = new Guid(_templateId);
                return mTemplateId;
            }
            set {
                // Empty ids and the current id are ignored. While playing, a change is refused and
                // logged with the name of any template that already holds the new id; in the
                // editor, both the cache and the serialized string are updated.
                if (value == Guid.Empty || mTemplateId == value) return;
                if (Application.isPlaying) {
                    var template = templateManager != null ? templateManager._GetTemplate(value) : null;
                    LogMon.LogError("Template.set_templateId error : can't change templateId (" + _templateId + "(" + templateName + ")) =>"
                                  + value + "(" + (template != null?template.templateName:"null") + ")) when playing !!!", null); 
                    return;
                }
                mTemplateId = value;
                _templateId = value.ToString();
            }
        }
        public virtual string templateName {
            // A null or empty _templateName falls back to the object's name.
            get { return string.IsNullOrEmpty(_templateName)?prefabName:_templateName; }
            set { _templateName = value; }
        }

        public T origin { get { return _origin; } set { _origin = value; } }

        public virtual ITemplateManager templateManager { get { return TemplateManager<T>.instance; } }

        GameObject ITemplateBase.gameObject { get { return this.gameObject; } }
    }
}
