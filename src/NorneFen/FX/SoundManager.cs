#pragma warning disable 618

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorneFen.FX
{
	// Manages sound effect and BGM playing.
	public partial class SoundManager : ManagerBase<SoundManager>
	{
		private bool		mSoundSetup = false;
		private bool		mIsPaused = false;

		// Properties

		public string		mMode = string.Empty;	// Mode for mode sound menu

		// Sound Type

		[AdvancedList]
		public List<SoundType>	soundTypeList = new List<SoundType>();
		private Dictionary<string, SoundType>	mSoundTypeDict = new Dictionary<string, SoundType>();

		public enum SoundStatus
		{
			Ready,
			Playing,
			Stopped
		};
		public enum SoundAttachType
		{
			TargetPosition,
			TargetAttach
		}

		public class PlayingSound
		{
			public AudioSource				source;
			public SoundType				soundType;
			public SoundAttachType			attachType = SoundAttachType.TargetPosition;
			public GameObject				sourceObject;
			public int						layer;
			public SoundStatus				status = SoundStatus.Ready;
			public bool						played = false;

			public float					sourceVolume = 1f;
			 
			private float					mVolume = 1f;
			private float					mFadeScale = 1f;

			public PlayingSound()
			{

			}

			public float volume
			{
				get
				{
					return(mVolume);
				}
				set
				{
					mVolume = value;
					RefreshVolume();
				}
			}
			public float pitch
			{
				get { return(source ? source.pitch : 1f);  }
				set { if(source) source.pitch = value; }
			}
			public bool loop
			{
				get { return(source ? source.loop : false);  }
				set { if(source) source.loop = value; }
			}
			public float fadeScale
			{
				get { return(mFadeScale); }
				set
				{
					mFadeScale = value;
					RefreshVolume();
				}
			}

			public void RefreshVolume()
			{
				if(!source)
					return;

				float	volume = this.volume * this.sourceVolume * this.fadeScale;
				if(this.soundType != null)
				{
					volume *= this.soundType.resultVolumeScale;
				}
				source.volume = volume;
			}

			public void FadeSound(float fadeDuration, bool stop)
			{
				Vector2	fadeRange = stop ? Vector2.right : Vector2.up;
				SoundManager.instance.StartCoroutine(ProcessFadeSound(fadeDuration, fadeRange, stop));
			}

			public IEnumerator ProcessFadeSound(float fadeDuration, Vector2 fadeRange, bool stop)
			{
				float	elapsed = 0f;
				while(elapsed < fadeDuration)
				{
					yield return(null);

					elapsed += Time.unscaledDeltaTime;
					if(!source)
						yield break;

					this.fadeScale = Mathf.Lerp(fadeRange.x, fadeRange.y, elapsed / fadeDuration);
				}
				this.fadeScale = fadeRange.y;

				if(stop)
				{
					Stop();
				}
			}

			public void Stop()
			{
				if(this.source)
				{
					this.source.Stop();

					if(this.soundType != null)
					{
						this.soundType.playingSoundList.Remove(this);
					}
					SoundManager.instance._RemovePlayingSound(this);
				}
				this.status = SoundStatus.Stopped;

				Dispose();
			}

			public void Clear()
			{
				if(this.source)
				{
					this.source.clip = null;
				}
				if(this.sourceObject)
				{
					ObjectCacheManager.Destroy(this.sourceObject);
				}
				else
				{
					GameObject.Destroy(this.source);
				}

				this.status = SoundStatus.Ready;
				this.source = null;
				this.sourceObject = null;
				this.soundType = null;
				this.layer = 0;
				this.attachType = SoundAttachType.TargetPosition;
				this.sourceVolume = 1f;
				this.mVolume = 1f;
				this.mFadeScale = 1f;
				this.played = false;
			}

			public void Dispose()
			{
				Clear();
				ObjectPoolManager.Return(this);
			}
		}
		[System.Serializable]
		[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
		public class SoundType
		{
			[System.NonSerialized]
			public SoundType		parent = null;
			public AudioSource		audioSourceTemplate = null;
			[System.NonSerialized]	[Newtonsoft.Json.JsonProperty]
			public bool				isMute = false;
			
			public string			typeName = string.Empty;
			[SoundType]
			public string			parentName = string.Empty;
#if UNITY_EDITOR
			[ReadOnly]
			public List<string>		childNameList = new List<string>();
#endif	// #if UNITY_EDITOR
			[System.NonSerialized]
			public List<SoundType>	children = new List<SoundType>();

			private float			mVolumeScale = 1f;
			[Newtonsoft.Json.JsonProperty]
			public float volumeScale
			{
				get { return(mVolumeScale);  }
				set
				{
					mVolumeScale = value;
					RefreshVolume();
				}
			}

			private float			mFadeScale = 1f;
			public float fadeScale
			{
				get { return(mFadeScale); }
				set
				{
					mFadeScale = value;
					RefreshVolume();
				}
			}

			public bool isMuteRecursive
			{
				get
				{
					if(isMute)
						return(true);

					return(parent != null ? parent.isMuteRecursive : false);
				}
			}
			public float resultVolumeScale
			{
				get
				{
					if(isMute)
						return(0f);

					if(parent != null)
					{
						return(volumeScale * fadeScale * parent.resultVolumeScale);
					}
					return (volumeScale * fadeScale);
				}
			}

			public List<PlayingSound>	playingSoundList = new List<PlayingSound>();

			public SoundType()
			{
			}

			// Method

			public PlayingSound GetPlayingSource(AudioClip audioClip, int layer)
			{
				if(!audioClip)
					return(null);

				for(int i=0;i<playingSoundList.Count;i++)
				{
					PlayingSound	playingSound = playingSoundList[i];
					if(playingSound.source && playingSound.source.clip == audioClip)
					{
						if(layer < 0 || playingSound.layer == layer)
							return(playingSound);
					}
				}

				return(null);
			}
			public void RefreshVolume()
			{
				for(int i=0;i<playingSoundList.Count;i++)
				{
					PlayingSound	playingSound = playingSoundList[i];
					if(playingSound.source)
						playingSound.RefreshVolume();
				}

				for(int i=0;i<children.Count;i++)
				{
					children[i].RefreshVolume();
				}
			}

			public void ClearSound(int layer = -1)
			{
				for(int i=0;i<playingSoundList.Count;i++)
				{
					PlayingSound	playingSound = playingSoundList[i];
					if(layer < 0 || playingSound.layer == layer)
					{
						if(playingSound.source)
							playingSound.source.Stop();
						playingSound.status = SoundStatus.Stopped;
					}
				}

				ShrinkSounds();

				for(int i=0;i<children.Count;i++)
				{
					children[i].ClearSound(layer);
				}
			}

			public void ShrinkSounds()
			{
				for(int i=0;i<this.playingSoundList.Count;i++)
				{
					PlayingSound	playingSound = this.playingSoundList[i];
					if(playingSound.source == null)
					{
						SoundManager.instance._RemovePlayingSound(playingSound);
						this.playingSoundList.RemoveAt(i--);
						playingSound.Dispose();
						continue;
					}
					if(playingSound.source.isPlaying)
					{
						playingSound.status = SoundStatus.Playing;
					}
					else if(playingSound.status != SoundStatus.Ready)
					{
						SoundManager.instance._RemovePlayingSound(playingSound);
						this.playingSoundList.RemoveAt(i--);
						playingSound.Dispose();
						continue;
					}
					else
					{
						// 아직 플레이된 적이 없는 사운드
					}
				}
			}

			public PlayingSound PlaySound(
				AudioClip audioClip,
				float volume = 1f,
				float pitch = 1f,
				bool loop = false,
				float delayed = 0f,
				int layer = 0,
				Transform target = null,
				SoundAttachType attachType = SoundAttachType.TargetAttach)
			{
				if(!audioClip)
					return(null);

				PlayingSound	currentAdded = null;
				float			minInterval = SoundManager.instance.GetMinInterval(audioClip);
				if(minInterval > 0f)
				{
					for(int i=0;i<playingSoundList.Count;i++)
					{
						currentAdded = playingSoundList[i];
						if(currentAdded.source && currentAdded.source.clip == audioClip)
						{
							if(currentAdded.source.time < minInterval)
							{
								// Return current sound instead making new sound.
								return(currentAdded);
							}
						}
					}
				}

				GameObject	sourceObject;
				AudioSource	audioSource = SoundManager.instance.PrepareAudioClip(audioClip, target, attachType, audioSourceTemplate, out sourceObject);
				if(audioSource == null)
					return null;
				
				PlayingSound	sound = ObjectPoolManager.New<PlayingSound>();
				sound.soundType = this;
				sound.sourceObject = sourceObject;
				sound.source = audioSource;
				sound.attachType = attachType;
				sound.layer = layer;

				sound.sourceVolume = audioSource.volume;
				sound.volume = volume;
				sound.pitch = audioSource.pitch * pitch;
				sound.loop = loop;

				sound.status = SoundStatus.Playing;
				playingSoundList.Add(sound);
				
				if (delayed != 0f)
				{
					audioSource.PlayScheduled(AudioSettings.dspTime + delayed);
				}
				else
				{
					audioSource.Play();
				}

				return(sound);
			}

			public void FadeSound(float fadeDuration, bool stop, bool useSoundTypeVolume = false)
			{
				Vector2	fadeRange = stop ? Vector2.right : Vector2.up;
				
				if(useSoundTypeVolume)
				{
					SoundManager.instance.StartCoroutine(ProcessFadeSound(fadeDuration, fadeRange, stop));
				}
				else
				{
					for(int i=0;i<this.playingSoundList.Count;i++)
					{
						PlayingSound	playingSound = this.playingSoundList[i];
						playingSound.FadeSound(fadeDuration, stop);
					}
				}
			}
			public IEnumerator ProcessFadeSound(float fadeDuration, Vector2 fadeRange, bool stop)
			{
				float	elapsed = 0f;
				while(elapsed < fadeDuration)
				{
					yield return(null);

					elapsed += Time.unscaledDeltaTime;
					this.fadeScale = Mathf.Lerp(fadeRange.x, fadeRange.y, elapsed / fadeDuration);
				}
				this.fadeScale = fadeRange.y;

				if(stop)
				{
					for(int i=0;i<this.playingSoundList.Count;i++)
					{
						PlayingSound	playingSound = this.playingSoundList[i];
						if(playingSound.source)
							playingSound.source.Stop();

						playingSound.status = SoundStatus.Stopped;
					}
				}
			}

			public void DrawAdmin()
			{
				UnityGUI.Label(string.Format("{0} : volume ({1,3:#0.00}{2} < {3,3:#0.00}*{4,3:#0.00}, child ({5})", this.typeName, this.resultVolumeScale, this.isMute ? "(Muted)" : string.Empty, this.volumeScale, this.fadeScale, this.children.Count), string.Empty);
			}
		}
	}

	// Play sound effect on Click()
	[ExecuteInEditMode]
	public class SoundPlayer : MonoBehaviour, IPointerClickHandler
	{
		[SoundType]
		public string		soundType = string.Empty;	// Sound Type for SoundManager
		public AudioClip	audioClip = null;			// Sound to play
		public bool playOnStart = false;				// Play on start ?
		public bool playOnEnabled = true;				// Play on enabled ?
		public bool destroyOnEnd = true;				// Destroy this game object after starting play ?
		[EditorButton("RefreshSelectable", "", "", false, 0f, true, true)]
		public bool refreshSelectable = false;

		public float delay = 0f;							// Delay time before play
		[Range(0f, 1f)]
		public float volume = 1f;						// Volume for play
		[Range(0f, 2f)]
		public float pitch = 1f;						// Pitch for play

		public Selectable selectable = null;
		public bool loop = false;

		protected AudioSource	mAudioSource = null;

		public void RefreshSelectable()
		{
			Selectable	selectable = GetComponent<Selectable>();
			if(selectable)
			{
				this.playOnStart = false;
				this.playOnEnabled = false;
				this.destroyOnEnd = false;
			}

			if(selectable != this.selectable)
			{
				this.selectable = selectable;
			}
		}

		protected virtual void Awake()
		{
			if(Application.isPlaying == false)
			{
				RefreshSelectable();
			}
		}
		protected virtual void Start()
		{
			if(Application.isPlaying)
			{
				if(playOnStart)
					PlaySound();
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if(selectable && selectable.enabled && selectable.interactable)
			{
				PlaySound();
			}
		}

		public void PlaySound()
		{
			_PlaySound();
		}
		protected virtual AudioSource _PlaySound()
		{
			mAudioSource = SoundManager.instance.PlayAudioClip(this.audioClip, this.soundType, this.volume, this.pitch, this.loop, this.delay);
			if(this.destroyOnEnd)
			{
				Destroy(this.gameObject);
			}
			return(mAudioSource);
		}

		protected virtual void OnEnable()
		{
			if(Application.isPlaying)
			{
				if(this.playOnEnabled)
					PlaySound();
			}
		}

		protected virtual void OnDisable()
		{
			if(Application.isPlaying == false)
				return;

			if(SoundManager.instance == null)
				return;

			if(mAudioSource && !this.destroyOnEnd)
			{
				SoundManager.instance.FadeSound(mAudioSource, 1f, true);
			}
		}
	}
}
