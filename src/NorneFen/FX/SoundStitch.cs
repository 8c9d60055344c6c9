/*
 * Plays a layered sound through the shared SoundManager: an optional start clip, then a looping
 * clip timed to begin when the start clip ends, plus named event clips that take their place for a
 * while. Sources started by PlaySound are tracked in mPlayingSources, and each event entry tracks
 * its own source and end time; Stop fades or cuts both sets. OnEvent matches start and end names
 * without regard to case and swaps in the event clip. Once no base sound remains, it schedules the
 * loop to come back near the end of the latest event clip. Awake and cache instantiation start
 * playback, and destroy and cache return stop it, each only when its flag allows.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Event;
using UnityEngine.Serialization;

namespace NorneFen.FX
{
    public class SoundStitch : MonoBehaviour
    {
        //! https://docs.unity3d.com/kr/530/ScriptReference/Serializable.html

        [System.Serializable]
        public class EventSound
        {
            [EventType]
            public string startEvent = string.Empty;
            [EventType]
            public string endEvent = string.Empty;
            /// <summary>
            /// When set, the event clip repeats, and its end time keeps OnEvent from scheduling the
            /// base loop until the end event arrives.
            /// </summary>
            public bool loop;
            public AudioClip audioEvent;
            /// <summary>
            /// Runtime-only state: audioSource is non-null only while this entry's clip plays.
            /// endTime is on the unscaled clock and holds float.MaxValue for a looping clip, or the
            /// moment the clip or its fade-out ends.
            /// </summary>
            [System.NonSerialized]
            public AudioSource audioSource;
            [System.NonSerialized]
            public float endTime;
        }

        public AudioClip audioStart;
        public AudioClip audioLoop;

        [SoundType]
        public string soundType;
        public float volume = 1f;
        public float pitch = 1f;
        public SoundManager.SoundAttachType attachType = SoundManager.SoundAttachType.TargetAttach;

        public Transform target;

        public float fadeInDuration;
        public float fadeEventDuration = 1f;
        public float fadeOutDuration = 2f;

        [EditorButton("ThrowTestEvent")]
        public bool throwTestEvent;
        [EditorButton("ClearTestEvent")]
        public bool clearTestEvent;
        public bool playOnAwake = true;
        public bool stopWhenDestroy = true;

        [AdvancedList]
        public List<EventSound> eventSoundList = new List<EventSound>();

        [EventType]
        public string testEvent = string.Empty;

        //! Playing Status

        List<AudioSource> mPlayingSources = new List<AudioSource>();

        /// <summary>
        /// True when at least one of the two base clips is assigned; event clips are not
        /// considered.
        /// </summary>
        public bool isValid { get { return audioStart || audioLoop; } }

        //! For Ungineer - Event Inspector Button

        public void ThrowTestEvent()
        {
            OnEvent(testEvent, null);
        }

        public void ClearTestEvent()
        {
            ClearEventSound(true);
        }

        //! For MonoBehaviour - Events Functions

        protected virtual void Awake()
        {
            if (playOnAwake)
                PlaySound();
        }

        protected virtual void OnDestroy()
        {
            if (stopWhenDestroy)
                Stop(fadeOutDuration);
        }

        /// <summary>
        /// Mirrors Awake for the cache lifecycle, gated by the same playOnAwake flag;
        /// OnReturnToCache likewise mirrors OnDestroy.
        /// </summary>
        protected virtual void InstantiateFromCache()
        {
            if (playOnAwake)
                PlaySound();
        }

        protected virtual void OnReturnToCache()
        {
            if (stopWhenDestroy)
                Stop(fadeOutDuration);
        }

        //! For GDK - SoundStitch Methods

        private void RegisterEvents()
        {
            for (int i = 0; i < eventSoundList.Count; i++)
            {
                EventSound eventSound = eventSoundList[i];
            }
        }

        public SoundStitch PlaySoundClone()
        {
            // Instantiating runs the clone's Awake, which already plays when playOnAwake is set,
            // so PlaySound is called here only in the other case to avoid starting twice.
            SoundStitch clone = UnityEngine.Object.Instantiate(this);
            if (!clone.playOnAwake)
                clone.PlaySound();
            return clone;
        }

        public void PlaySound()
        {
            // Cuts any earlier playback at once so repeated calls don't stack sources.
            Stop(0f);

            float zeroDelay = 0f;

            if (audioStart)
            {
                SoundManager.PlayingSound playingSound = SoundManager.instance.PlaySound(audioStart, soundType, volume, pitch, false, 0f, 0, target, attachType);
                if (playingSound == null)
                {
                    LogMon.LogError("SoundStitch.PlaySound() error : audioStart (" + audioStart + ") !!!");
                }
                else
                {
                    if (fadeInDuration > 0f)
                        playingSound.FadeSound(fadeInDuration, false);

                    mPlayingSources.Add(playingSound.source);
                    // The loop is delayed by the start clip's length, e.g. a 2.5 s start clip
                    // queues the loop 2.5 s out; if the start clip is missing or fails, the delay
                    // stays 0.
                    zeroDelay = audioStart.length;
                }
            }

            PlayLoopSound(zeroDelay);
        }

        protected void PlayLoopSound(float delay)
        {
            if (audioLoop)
            {
                // A negative delay, which OnEvent computes when the target moment has already
                // passed, is clamped so the loop starts at once.
                SoundManager.PlayingSound playingSound = SoundManager.instance.PlaySound(audioLoop, soundType, volume, pitch, true, Mathf.Max(0f, delay), 0, target, attachType);
                if (playingSound == null)
                {
                    LogMon.LogError("SoundStitch.PlaySound() error : audioLoop (" + audioLoop + ") !!!");
                    return;
                }

                mPlayingSources.Add(playingSound.source);
            }
        }

        public void Stop()
        {
            Stop(fadeOutDuration);
        }

        public void Stop(float fadeDuration)
        {
            // Sources already destroyed test false through Unity's object comparison and are
            // skipped; a duration of exactly 0 cuts each source, and any other value fades it over
            // that time.
            for (int i = 0; i < mPlayingSources.Count; i++)
            {
                AudioSource playingSource = mPlayingSources[i];
                if (!playingSource)
                    continue;

                if (fadeDuration == 0f)
                    SoundManager.instance.StopAudioSource(playingSource);
                else
                    SoundManager.instance.FadeSound(playingSource, fadeDuration, true);
            }
            // Once this list is empty, OnEvent treats the base layer as gone and may schedule the
            // loop again.
            mPlayingSources.Clear();

            // Event sources are released too, so after any Stop no event entry counts as playing.
            for (int i = 0; i < eventSoundList.Count; i++)
            {
                AudioSource eventSource = eventSoundList[i].audioSource;
                if (!eventSource)
                    continue;

                if (fadeDuration == 0f)
                    SoundManager.instance.StopAudioSource(eventSource);
                else
                    SoundManager.instance.FadeSound(eventSource, fadeDuration, true);
                eventSoundList[i].audioSource = null;
            }
        }

        public virtual void OnEvent(string eventName, object arg)
        {
            float finalEndTime = 0f;
            for (int i = 0; i < eventSoundList.Count; i++)
            {
                EventSound eventSound = eventSoundList[i];
                // One name can match both the start and the end of an entry; starting runs first,
                // so that entry's new clip is stopped again in the same call.
                if (eventSound.startEvent.Equals(eventName, System.StringComparison.OrdinalIgnoreCase))
                    PlayEventSound(eventSound);
                if (eventSound.endEvent.Equals(eventName, System.StringComparison.OrdinalIgnoreCase))
                    StopEventSound(eventSound);

                // Only entries still holding a source count. After an end event with nothing else
                // playing, finalEndTime stays 0, the delay below comes out negative and the loop
                // restarts immediately.
                if (eventSound.audioSource)
                    finalEndTime = Mathf.Max(finalEndTime, eventSound.endTime);
            }

            // While a looping event clip plays, or base sounds are still tracked, the base loop is
            // not scheduled. Otherwise it resumes one fade length before the last clip ends, e.g.
            // an end time of 10 s at time 6 s with a 1 s fade gives a 3 s delay.
            if (finalEndTime != float.MaxValue && mPlayingSources.Count == 0)
                PlayLoopSound(finalEndTime - Time.unscaledTime - fadeEventDuration);
        }

        protected virtual void PlayEventSound(EventSound eventSound)
        {
            // Stop also releases every other event entry and the base sources, so only one event
            // clip plays at a time and the rest fade out over fadeEventDuration.
            Stop(fadeEventDuration);

            SoundManager.PlayingSound playingSound = SoundManager.instance.PlaySound(eventSound.audioEvent, soundType, volume, pitch, eventSound.loop, 0f, 0, target, attachType);
            if (playingSound == null)
            {
                LogMon.LogError("SoundStitch.PlaySound() error : audioLoop (" + eventSound.audioEvent + ") !!!");
                return;
            }

            eventSound.audioSource = playingSound.source;

            if (fadeEventDuration > 0f)
                playingSound.FadeSound(fadeEventDuration, false);

            // endTime drives the loop scheduling in OnEvent: MaxValue blocks it while a looping
            // clip plays, and a 4 s clip started at 6 s gives 10 s.
            if (eventSound.loop)
                eventSound.endTime = float.MaxValue;
            else
                eventSound.endTime = Time.unscaledTime + eventSound.audioEvent.length;
        }

        protected virtual void StopEventSound(EventSound eventSound)
        {
            AudioSource audioSource = eventSound.audioSource;
            if (!audioSource)
                return;

            if (fadeEventDuration == 0f)
                SoundManager.instance.StopAudioSource(audioSource);
            else
                SoundManager.instance.FadeSound(audioSource, fadeEventDuration, true);

            eventSound.audioSource = null;
            // The end time covers the fade-out, though OnEvent skips this entry from now on
            // because its source is null.
            eventSound.endTime = Time.unscaledTime + fadeEventDuration;
        }

        public void ClearEventSound(bool playLoopSound = true)
        {
            for (int i = 0; i < eventSoundList.Count; i++)
            {
                StopEventSound(eventSoundList[i]);
            }
            // The base loop is queued fadeEventDuration later, the same length StopEventSound uses
            // for each fade.
            if (playLoopSound == true)
                PlayLoopSound(fadeEventDuration);
        }
    }
}
