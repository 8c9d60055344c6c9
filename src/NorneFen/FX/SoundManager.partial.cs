/*
 * Builds the sound-type tree, restores saved mute and volume values, and routes every play request
 * through a named SoundType before registering the resulting PlayingSound here. Setup is lazy and
 * guarded by mSoundSetup, so GetSoundType, PrepareAudioClip and RefreshBGM all work whichever runs
 * first. Active sounds are tracked both in a dictionary keyed by their AudioSource and in a list
 * kept in step with it. A coroutine prunes finished sounds once a second. Background music is
 * picked by matching the active scene name and current mode against levelBGMs, at Start and on
 * every scene load.
 */
#pragma warning disable 618

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace NorneFen.FX
{
	// Manages sound effect and BGM playing.
	public partial class SoundManager : ManagerBase<SoundManager>
	{
		public override bool hasAdminContent
		{
			get
			{
				return (true);
			}
		}

		public virtual string currentMode
		{
			get
			{
				return(mMode);
			}
			set
			{
				mMode = value;
			}
		}
		
		[SoundType]
		public string				bgmSoundType = "BGM";

		[AdvancedList]
		public LevelBGM[]			levelBGMs = new LevelBGM[0];

		public SoundConfig[]		soundConfigs = new SoundConfig[0];

		/// <summary>
		/// Both collections are changed only together, through _AddPlayingSound and
		/// _RemovePlayingSound, so an AudioSource maps to at most one tracked sound.
		/// </summary>
		private Dictionary<AudioSource, PlayingSound>	mPlayingSoundDict = new Dictionary<AudioSource, PlayingSound>();
		private List<PlayingSound>		mPlayingSoundList = new List<PlayingSound>();
		/// <summary>
		/// Per-clip replay guard read by SoundType.PlaySound: a new play of a clip is refused while
		/// an existing copy is younger than this many seconds.
		/// </summary>
		protected Dictionary<AudioClip, float>	mMinIntervals = new Dictionary<AudioClip, float>();

		// Post initialize
		public override void OnPostAwake()
		{
			base.OnPostAwake();

			// Setup links parents and children before saved values are loaded, so volume changes
			// from the load can reach child types.
			SetupSoundTypes();
			LoadSoundTypes();

			// SetMinInterval ignores zero intervals, and a later config for the same clip
			// overwrites an earlier one.
			for(int i=0;i<soundConfigs.Length;i++)
			{
				SetMinInterval(soundConfigs[i].audioClip, soundConfigs[i].interval);
			}

			// Removed again in OnDestroy, so a destroyed manager does not keep receiving scene
			// events.
			SceneManager.sceneLoaded += new UnityAction<Scene, LoadSceneMode>(OnSceneLoaded);
		}

		protected virtual void Start()
		{
			RefreshBGM();

			// Runs for the manager's whole life, pruning stopped or destroyed sounds every second
			// of scaled time.
			StartCoroutine(ProcessShrinkSounds());
		}

		protected virtual void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			RefreshBGM();
		}

		protected virtual IEnumerator ProcessShrinkSounds()
		{
			while(true)
			{
				yield return(new WaitForSeconds(1f));

				ShrinkSounds();
			}
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			// playing sound list

			UnityGUI.Label("Playing Sound : ", mPlayingSoundList.Count.ToString("N0"));
			UnityGUI.Label("---------------", string.Empty);

			DrawAdminSoundTypes();

			// playing sounds list

			UnityGUI.Label("---------------", string.Empty);

			for(int i=0;i<mPlayingSoundList.Count;i++)
			{
				PlayingSound	playingSound = mPlayingSoundList[i];

				// Error (red) means the source is still audible even though the status says it
				// should not be. Warning (grey) means the source is gone, or the status is Playing
				// but the source is silent. Error wins when both hold.
				bool	error = playingSound.source && playingSound.status != SoundStatus.Playing && playingSound.source.isPlaying;
				bool	warning = playingSound.source == null || playingSound.status == SoundStatus.Playing && playingSound.source.isPlaying == false;
				if(error || warning)
				{
					UnityGUI.BeginColor(error ? Color.red : Color.grey);
				}

				UnityGUI.Label(string.Format("{0} ({1}-{2}) : {3}/{4} - v({5})", playingSound.source ? playingSound.source.name : "null", playingSound.soundType, playingSound.layer, playingSound.status, playingSound.source && playingSound.source.isPlaying ? "Playing" : "Stopped", playingSound.volume), string.Empty);

				if(error || warning)
				{
					UnityGUI.EndColor();
				}
			}
		}

		private void ShrinkSounds()
		{
			// Only listed types are visited; the empty-name root type that SetupSoundTypes may
			// create is not in soundTypeList.
			for(int i=0;i<this.soundTypeList.Count;i++)
			{
				SoundType	soundType = this.soundTypeList[i];
				soundType.ShrinkSounds();
			}
		}

		public void ClearSound(string soundType, int layer = -1)
		{
			SoundType	playingSoundType = GetSoundType(soundType);
			if(playingSoundType != null)
			{
				playingSoundType.ClearSound(layer);
			}
		}
		public bool IsSoundOn(string soundType)
		{
			SoundType	playingSoundType = GetSoundType(soundType);
			return playingSoundType != null && playingSoundType.isMuteRecursive == false;
		}
		public void ToggleSound(string soundType, bool on)
		{
			SoundType	playingSoundType = GetSoundType(soundType);
			// isMute equal to !on means a change is needed. For example, on = true with isMute =
			// false returns early, because the type is already audible.
			if(playingSoundType == null || playingSoundType.isMute != on)
				return;

			playingSoundType.isMute = !on;

			// Persists every type, not just this one, before pushing the new volume down the tree.
			SaveSoundTypes();
			playingSoundType.RefreshVolume();
		}
		/// <summary>
		/// Unlike ToggleSound, nothing is saved to PlayerPrefs here. Exceptions are matched against
		/// typeName.
		/// </summary>
		public void ToggleSounds(bool on, params string[] exceptions)
		{
			for(int i=0;i<this.soundTypeList.Count;i++)
			{
				SoundType	playingSoundType = this.soundTypeList[i];
				if(playingSoundType == null || playingSoundType.isMute != on)
					continue;
				if(exceptions != null && Array.IndexOf(exceptions, playingSoundType.typeName) >= 0)
					continue;

				playingSoundType.isMute = !on;
				playingSoundType.RefreshVolume();
			}
		}

		// Query minimum interval for specified AudioClip
		public float GetMinInterval(AudioClip audioClip)
		{
			// A missing clip or an unregistered clip yields 0, which SoundType.PlaySound treats as
			// no limit.
			if(!audioClip)
				return(0f);
			
			float	interval;
			if(!mMinIntervals.TryGetValue(audioClip, out interval))
				return(0f);

			return(interval);
		}
		// Set minimum interval for specified AudioClip
		public void SetMinInterval(AudioClip audioClip, float interval)
		{
			// A zero interval leaves any existing entry unchanged.
			if(audioClip == null || interval == 0f)
				return;

			if(mMinIntervals.ContainsKey(audioClip))
			{
				mMinIntervals[audioClip] = interval;
			}
			else
			{
				mMinIntervals.Add(audioClip, interval);
			}
		}

		// Setup AudioSource for audioClip
		public AudioSource PrepareAudioClip(AudioClip audioClip, Transform target, SoundAttachType attachType, AudioSource sourcePrefab, out GameObject sourceObject)
		{
			if(mSoundSetup == false)
			{
				SetupSoundTypes();
			}

			sourceObject = null;
			if(audioClip == null)
				return(null);

			AudioSource	sourceAudio = null;

			// With no target, the sound is placed on the SoundListener container.
			if(target == null)
				target = SoundListener.soundContainer.transform;

			// Three cases. With a template, a cached copy is made, takes the template's volume and
			// pitch, and is either parented at the target's origin or placed at its position. With
			// TargetAttach and no template, the AudioSource is added directly to the target and
			// sourceObject stays null, so PlayingSound.Clear destroys only that component.
			// Otherwise a new GameObject named after the clip is placed at the target's position.
			if(sourcePrefab)
			{
				sourceAudio = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<AudioSource>(sourcePrefab);
				sourceObject = sourceAudio.gameObject;

				sourceAudio.volume = sourcePrefab.volume;
				sourceAudio.pitch = sourcePrefab.pitch;

				if(attachType == SoundAttachType.TargetAttach)
				{
					sourceAudio.transform.SetParent(target);
					sourceAudio.transform.localPosition = Vector3.zero;
				}
				else
				{
					sourceAudio.transform.position = target.position;
				}
			}
			else if(attachType == SoundAttachType.TargetAttach)
			{
				sourceAudio = target.gameObject.AddComponent<AudioSource>();
			}
			else
			{
				sourceObject = new GameObject(audioClip.name);
				sourceAudio = sourceObject.AddComponent<AudioSource>();
				sourceObject.transform.position = target.position;
			}

			sourceAudio.clip = audioClip;

			return(sourceAudio);
		}
		public AudioSource PlaySoundSource(AudioClip audioClip, string soundType, float volume = 1f, float pitch = 1f, bool loop = false, float delayed = 0f, int layer = 0, Transform target = null, SoundAttachType attachType = SoundAttachType.TargetAttach)
		{
			PlayingSound	source = PlaySound(audioClip, soundType, volume, pitch, loop, delayed, layer, target, attachType);
			return source == null ? null : source.source;
		}
		public PlayingSound PlaySound(AudioClip audioClip, string soundType, float volume = 1f, float pitch = 1f, bool loop = false, float delayed = 0f, int layer = 0, Transform target = null, SoundAttachType attachType = SoundAttachType.TargetAttach)
		{
			SoundType	playingSoundType = GetSoundType(soundType);
			if(playingSoundType == null)
			{
				LogMon.LogError("SoundManager.PlaySound() error : not exist soundType (" + soundType + ") !!!");
				return(null);
			}

			// When the min interval applies, this can be an already registered sound, which
			// _AddPlayingSound then skips.
			PlayingSound	playingSound = playingSoundType.PlaySound(audioClip, volume, pitch, loop, delayed, layer, target, attachType);
			if(playingSound == null)
			{
				return(null);
			}

			_AddPlayingSound(playingSound);
			return(playingSound);
		}
		private void _AddPlayingSound(PlayingSound sound)
		{
			// Skips sources already tracked, such as a sound returned again by the min-interval
			// check, so dictionary Add cannot throw on a duplicate key.
			if(mPlayingSoundDict.ContainsKey(sound.source))
				return;

			mPlayingSoundDict.Add(sound.source, sound);
			mPlayingSoundList.Add(sound);
		}
		private void _RemovePlayingSound(PlayingSound sound)
		{
			mPlayingSoundDict.Remove(sound.source);
			mPlayingSoundList.Remove(sound);
		}
		public AudioSource PlayAudioClip(AudioClip audioClip, string soundType, float volume = 1f, float pitch = 1f, bool loop = false, float delayed = 0f, int layer = 0, Transform target = null, SoundAttachType attachType = SoundAttachType.TargetAttach)
		{
			PlayingSound	playingSound = PlaySound(audioClip, soundType, volume, pitch, loop, delayed, layer, target, attachType);
			return(playingSound != null ? playingSound.source : null);
		}
		public void StopAudioSource(AudioSource audioSource)
		{
			if(!audioSource)
				return;

			// Only sounds registered through this manager can be stopped here; unknown sources are
			// ignored.
			PlayingSound	sound = GetSound(audioSource);
			if(sound == null)
				return;

			sound.Stop();
		}
		public AudioSource GetPlayingSource(AudioClip audioClip, string soundType, int layer)
		{
			if(!audioClip)
				return(null);

			SoundType	playingSoundType = GetSoundType(soundType);
			if(playingSoundType == null)
				return(null);

			PlayingSound	playingSound = playingSoundType.GetPlayingSource(audioClip, layer);
			return(playingSound != null ? playingSound.source : null);
		}

		public void ScaleVolume(string soundType, float scale, float duration)
		{
			SoundType	playingSoundType = GetSoundType(soundType);
			if(playingSoundType == null)
				return;

			StartCoroutine(ProcessScaleVolume(playingSoundType, scale, duration));
		}
		private IEnumerator ProcessScaleVolume(SoundType soundType, float scale, float duration)
		{
			float	elapsed = 0f;
			while(elapsed < duration)
			{
				yield return(null);

				// Clamping keeps the Lerp factor at or below 1. For example, with duration 2 and
				// scale 0.5, after 1 second fadeScale is 0.75. A zero duration skips the loop and
				// applies scale at once.
				elapsed = Mathf.Min(duration, elapsed + Time.unscaledDeltaTime);

				// The fade always starts from 1, not from the type's current fadeScale.
				soundType.fadeScale = Mathf.Lerp(1f, scale, elapsed / duration) ;
				soundType.RefreshVolume();
			}

			soundType.fadeScale = scale;
			soundType.RefreshVolume();
		}

		public void ChangeSound(AudioClip audioClip, string soundType, float duration = 2f, float volume = 1f, float pitch = 1f, bool loop = true, int layer = 0, Transform target = null, SoundAttachType attachType = SoundAttachType.TargetAttach)
		{
			SoundType	playingSoundType = GetSoundType(soundType);
			if(playingSoundType == null)
				return;

			// This runs before the new clip is added, so only sounds already playing fade from 1
			// to 0 and stop. The new sound then fades in from 0 to 1 over the same duration.
			playingSoundType.FadeSound(duration, true);

			if(audioClip != null)
			{
				PlayingSound	playingSound = playingSoundType.PlaySound(audioClip, volume, pitch, loop, 0f, layer, target, attachType);
				if(playingSound == null)
				{
					LogMon.LogError("SoundManager.ChangeSound() error : SoundType.PlaySound() failed (" + audioClip + ") !!!");
					return;
				}

				// SoundType.PlaySound does not register sounds with the manager, so this is needed
				// for GetSound and the admin list to see the new music.
				_AddPlayingSound(playingSound);
				playingSound.FadeSound(duration, false);
			}
		}
		public void FadeSound(AudioSource audioSource, float fadeDuration, bool stop)
		{
			if(audioSource == null || audioSource.clip == null)
				return;
			
			PlayingSound	playingSound = GetSound(audioSource);
			if(playingSound == null)
				return;

			playingSound.FadeSound(fadeDuration, stop);
		}

		public void RefreshBGM()
		{
			if(mSoundSetup == false)
			{
				SetupSoundTypes();
			}

			if(this.debug)
				LogMon.Log("SoundManager.RefreshBGM()");

			for(int i=0;i<levelBGMs.Length;i++)
			{
				LevelBGM	levelBGM = levelBGMs[i];
				// An entry with an empty mode matches any current mode.
				if(!string.IsNullOrEmpty(levelBGM.mode))
				{
					if(currentMode != levelBGM.mode)
						continue;
				}

				// levelName is a regular expression tested against the scene name, and the first
				// matching entry in array order wins. For example, "^Stage" matches "Stage01".
				if(Regex.IsMatch(SceneManager.GetActiveScene().name, levelBGM.levelName))
				{
					if(this.debug)
						LogMon.Log("SoundManager.RefreshBGM() : Level '" + SceneManager.GetActiveScene().name + "' is matched to '" + levelBGM.levelName + "'");

					// A fixed 2-second crossfade with looping on.
					ChangeSound(levelBGM.audioClip, bgmSoundType, 2f, levelBGM.volume, levelBGM.pitch, true);

					break;
				}
			}
		}

		protected virtual void OnApplicationFocus(bool focusStatus)
		{ 
			mIsPaused = !focusStatus;
		}

		public PlayingSound GetSound(AudioSource audioSource)
		{
			PlayingSound	sound;
			if(!mPlayingSoundDict.TryGetValue(audioSource, out sound))
				return(null);

			return(sound);
		}
		
		// Sound Type

		private void SetupSoundTypes()
		{
			if(mSoundSetup)
				return;

			for(int i=0;i<soundTypeList.Count;i++)
			{
				// Type names must be unique, because Dictionary.Add throws on a repeat and setup
				// would then stay unfinished.
				mSoundTypeDict.Add(soundTypeList[i].typeName, soundTypeList[i]);
			}

			// Creates a root type for the empty name unless a listed type already uses it.
			if(mSoundTypeDict.ContainsKey(string.Empty) == false)
			{
				mSoundTypeDict.Add(string.Empty, new SoundType());
			}

			// The flag is set before linking because GetSoundType below calls SetupSoundTypes
			// whenever the flag is false; setting it later would recurse.
			mSoundSetup = true;

			for(int i=0;i<soundTypeList.Count;i++)
			{
				SoundType	sourceSoundType = soundTypeList[i];
				// An unknown or empty parentName falls back to the root. For example, parentName
				// "SFX" with no such type links the child under the empty-name type. A type that
				// resolves to itself is left without a parent.
				SoundType	targetSoundType = GetSoundType(sourceSoundType.parentName) ?? GetSoundType(string.Empty);
				if(sourceSoundType == targetSoundType)
					continue;

				sourceSoundType.parent = targetSoundType;
				targetSoundType.children.Add(sourceSoundType);
			}
		}

		protected virtual void DrawAdminSoundTypes()
		{
			UnityGUI.Label("----- Sound Types -----", string.Empty);
			
			for(int i=0;i<soundTypeList.Count;i++)
			{
				SoundType	soundType = soundTypeList[i];
				soundType.DrawAdmin();
			}
		}

		public void LoadSoundTypes()
		{
			for(int i=0;i<soundTypeList.Count;i++)
			{
				SoundType	soundType = soundTypeList[i];
				// Each type is stored under its own PlayerPrefs key as JSON holding only its
				// JsonProperty members, isMute and volumeScale.
				string	keyName = AppManager.instance.appName + "/FXManager/Sound/" + soundType.typeName;
				if(PlayerPrefs.HasKey(keyName))
				{
					string	oldSaveData = PlayerPrefs.GetString(keyName);
					JsonDotNetHelper.FromJson(soundType, oldSaveData);
				}
			}
		}
		public void SaveSoundTypes()
		{
			for(int i=0;i<soundTypeList.Count;i++)
			{
				SoundType	soundType = soundTypeList[i];
				string	keyName = AppManager.instance.appName + "/FXManager/Sound/" + soundType.typeName;
				string	saveData = JsonDotNetHelper.ToJson(soundType);
				PlayerPrefs.SetString(keyName, saveData);
			}
		}

		public SoundType GetSoundType(string soundType)
		{
			// Lazy setup lets this lookup be called before OnPostAwake has run.
			if(mSoundSetup == false)
			{
				SetupSoundTypes();
			}

			SoundType	foundSoundType;
			if(!mSoundTypeDict.TryGetValue(soundType, out foundSoundType))
				return(null);

			return(foundSoundType);
		}
	}
}
