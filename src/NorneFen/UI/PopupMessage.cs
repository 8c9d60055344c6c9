/*
 * Timed on-screen message that plays start sounds and tweeners, then destroys itself after
 * duration seconds of scaled time. A template instance is cloned through ObjectCacheManager by
 * PlayClone, given its text and an optional duration, and started with Play. Update counts elapsed
 * time while playing and calls Stop, which destroys the object through UIManager. The text colour
 * read in Awake is restored on each Play and on destroy, so a colour changed during playback does
 * not carry over.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NorneFen.FX;

namespace NorneFen.UI {
    //================================================================================
    // PopupMessage
    //================================================================================
    public class PopupMessage : MonoBehaviour {
        public Text text;
        /// <summary>
        /// Seconds until Stop. Zero keeps the message playing until something else stops it. Play
        /// also hands this value to every tweener.
        /// </summary>
        public float duration = 3f;
        [SoundType] public string soundType = string.Empty;
        public AudioClip[] audioStart = new AudioClip[0];
        public Tweener[] tweeners = new Tweener[0];

        [NonSerialized] public float elapsed;

        bool mIsPlaying;
        Color mOriginColor;

        //------------------------------------------------------------
        // variable
        //------------------------------------------------------------
        public bool isPlaying {
            get { return mIsPlaying; }
        }
        public virtual Color originColor {
            get { return mOriginColor; }
        }

        public string message {
            get { return text ? text.text : string.Empty; }
            set {
                if (text) {
                    text.text = value;
                }
            }
        }

        /// <summary>
        /// Inspector button that runs SetupComponents. Tweeners are gathered from inactive children
        /// too, and the found array replaces the assigned one.
        /// </summary>
        [EditorButton("SetupComponents")] public bool setupComponents;
        //------------------------------------------------------------
        // function
        //------------------------------------------------------------
        public void SetupComponents() {
            if (!text) {
                text = GetComponentInChildren<Text>();
            }
            tweeners = GetComponentsInChildren<Tweener>(true);
        }

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected virtual void Awake() {
            elapsed = 0f;
            if (!text) {
                text = GetComponent<Text>();
            }
            if (text) {
                mOriginColor = text.color;
            }
        }

        protected virtual void Start() {
        }

        protected virtual void Update() {
            if (!isPlaying || duration == 0f) {
                return;
            }

            elapsed += Time.deltaTime;
            if (elapsed >= duration) {
                Stop();
            }
        }

        protected virtual void OnDestroy() {
            if (text) {
                text.color = mOriginColor;
            }
        }

        //------------------------------------------------------------
        // public function
        //------------------------------------------------------------
        public PopupMessage PlayClone(string message, Transform parent = null, float duration = -1f) {
            PopupMessage popupMessage = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<PopupMessage>(this, parent);
            // The clone is switched on because its source may be inactive, as
            // PopupMessageContainer keeps its template hidden.
            popupMessage.gameObject.SetActive(true);
            popupMessage.message = message;
            // A negative duration, which is the default, leaves the clone's own duration
            // untouched.
            if (duration >= 0f) {
                popupMessage.duration = duration;
            }
            popupMessage.Play();
            return popupMessage;
        }
        public void Play() {
            mIsPlaying = true;
            elapsed = 0f;

            // originColor is virtual, so a subclass can choose the colour each play starts from.
            if (text && text.color != originColor) {
                text.color = originColor;
            }
            for (int i=0; i<audioStart.Length; ++i) {
                if (audioStart[i]) {
                    ManagerBase<SoundManager>.instance.PlaySound(audioStart[i], soundType);
                }
            }
            foreach (var tweener in tweeners) {
                if (!tweener) {
                    continue;
                }
                // Each tweener runs for the message's duration, and destroyOnEnd is cleared so
                // that removal is left to Stop.
                tweener.duration = duration;
                tweener.destroyOnEnd = false;
                tweener.Play();
            }
        }

        public void Stop() {
            UIManager.Destroy(gameObject);
        }
    }
}
