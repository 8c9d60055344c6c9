/*
 * Keeps at most one AudioListener enabled among registered SoundListener components and parents a
 * shared sound container under the chosen one. Components register in Awake or
 * InstantiateFromCache and unregister in OnDestroy or OnReturnToCache. Each change re-sorts the
 * static list, enables the top entry's AudioListener only if its isEnabled is true, disables the
 * rest and re-parents the container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.FX
{
	[RequireComponent(typeof(AudioListener))]
	public class SoundListener : MonoBehaviour
	{
		private static List<SoundListener> mListenerList = new List<SoundListener>();

		private static GameObject mSoundContainer;

		public AudioListener audioListener;

		public int priority;

		private bool mIsEnabled = true;

		/// <summary>
		/// Relies on RefreshListener's sort: returns the first entry that still exists and is
		/// active and enabled, or null when none is.
		/// </summary>
		public static SoundListener activeListener
		{
			get
			{
				if (SoundListener.mListenerList.Count == 0)
				{
					return null;
				}
				for (int i = 0; i < SoundListener.mListenerList.Count; i++)
				{
					if (SoundListener.mListenerList[i] && SoundListener.mListenerList[i].isActiveAndEnabled)
					{
						return SoundListener.mListenerList[i];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Creates the container lazily and keeps it across scene loads; re-parents it when it
		/// exists but is inactive in the hierarchy.
		/// </summary>
		public static GameObject soundContainer
		{
			get
			{
				if (!SoundListener.mSoundContainer)
				{
					SoundListener.mSoundContainer = new GameObject("SoundContainer");
					UnityEngine.Object.DontDestroyOnLoad(SoundListener.mSoundContainer);
					SoundListener.SetupContainer();
				}
				if (!SoundListener.mSoundContainer.activeInHierarchy)
				{
					SoundListener.SetupContainer();
				}
				return SoundListener.mSoundContainer;
			}
		}

		public bool isActive
		{
			get
			{
				return this.audioListener && this.audioListener.enabled;
			}
			set
			{
				if (this.audioListener)
				{
					this.audioListener.enabled = value;
				}
			}
		}

		/// <summary>
		/// Re-sorts and re-elects the listener only when the value actually changes.
		/// </summary>
		public bool isEnabled
		{
			get
			{
				return this.mIsEnabled;
			}
			set
			{
				if (this.mIsEnabled == value)
				{
					return;
				}
				this.mIsEnabled = value;
				SoundListener.RefreshListener();
			}
		}

		private static void SetupContainer()
		{
			if (!SoundListener.mSoundContainer)
			{
				return;
			}
			// Falls back to the SoundManager's transform, then to the scene root, when no listener
			// is active.
			if (SoundListener.activeListener)
			{
				SoundListener.mSoundContainer.transform.SetParent(SoundListener.activeListener.transform);
			}
			else if (ManagerBase<SoundManager>.instance)
			{
				SoundListener.mSoundContainer.transform.SetParent(ManagerBase<SoundManager>.instance.transform);
			}
			else
			{
				SoundListener.mSoundContainer.transform.SetParent(null);
			}
			SoundListener.mSoundContainer.transform.localPosition = Vector3.zero;
			SoundListener.mSoundContainer.transform.localRotation = Quaternion.identity;
			SoundListener.mSoundContainer.transform.localScale = Vector3.one;
		}

		private static void RefreshListener()
		{
			if (SoundListener.mListenerList.Count == 0)
			{
				return;
			}
			// Enabled entries sort first, then higher priority: with enabled priorities 5 and 2, 2
			// - 5 = -3, so priority 5 leads.
			SoundListener.mListenerList.Sort(new Comparison<SoundListener>(SoundListener.CompareListner));
			// The top entry's isEnabled is false only when every entry is disabled, and then no
			// AudioListener stays on.
			SoundListener.mListenerList[0].isActive = SoundListener.mListenerList[0].isEnabled;
			SoundListener.SetupContainer();
			for (int i = 1; i < SoundListener.mListenerList.Count; i++)
			{
				SoundListener.mListenerList[i].isActive = false;
			}
		}

		private static int CompareListner(SoundListener l1, SoundListener l2)
		{
			if (l1.isEnabled == l2.isEnabled)
			{
				return l2.priority - l1.priority;
			}
			if (l1.isEnabled)
			{
				return -1;
			}
			return 1;
		}

		protected virtual void Awake()
		{
			SoundListener.mListenerList.Add(this);
			SoundListener.RefreshListener();
		}

		protected virtual void InstantiateFromCache()
		{
			SoundListener.mListenerList.Add(this);
			SoundListener.RefreshListener();
		}

		protected virtual void OnDestroy()
		{
			SoundListener.mListenerList.Remove(this);
			SoundListener.RefreshListener();
		}

		protected virtual void OnReturnToCache()
		{
			SoundListener.mListenerList.Remove(this);
			SoundListener.RefreshListener();
		}
	}
}
