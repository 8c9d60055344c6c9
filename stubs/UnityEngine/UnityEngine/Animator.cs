// Stand-in for Unity's UnityEngine.Animator: the state-machine animation player. It keeps the
// parameters set on it and plays one state at a time, whose time grows with the game clock at
// the Animator's speed while it is enabled and active. Its controller's clips are its states (see
// RuntimeAnimatorController): it starts in the default state; a state named after a clip plays
// it for the clip's length, in passes when the clip loops, and sends each of the clip's events as
// a message to the scripts of the Animator's game object when its time passes; a state that does
// not loop goes back to the default state in the frame after its pass ends; a trigger named
// after a state goes to it from its start, in the Animator's next update. Other triggers stay
// set until reset. Play and CrossFade go to a state at once; a state with no clip lasts a
// second. Rebind forgets the parameters and the state.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		const string kLayerName = "Base Layer";
		/// <summary>Seconds of one pass of a state that has no clip.</summary>
		const float kStateLength = 1f;

		static uint[] sCrcTable;

		readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();
		readonly HashSet<string> mTriggers = new HashSet<string>();
		string mStateName;
		float mStateTime;

		public Animator()
		{
			UnityPlayer.AddEngineUpdate(this);
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed { get; set; } = 1f;

		public AnimatorCullingMode cullingMode { get; set; }

		/// <summary>The id of a parameter or state name: the CRC-32 of its UTF-8 bytes.</summary>
		public static int StringToHash(string name)
		{
			if (sCrcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				sCrcTable = table;
			}

			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
				crc = sCrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return unchecked((int)(crc ^ 0xFFFFFFFFu));
		}

		#region Parameters
		T Get<T>(string name)
		{
			object value;
			return name != null && mParameters.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}

		public void SetTrigger(string name)
		{
			mParameters[name] = true;
			mTriggers.Add(name);
		}

		public void ResetTrigger(string name)
		{
			mParameters[name] = false;
			mTriggers.Remove(name);
		}

		public void SetBool(string name, bool value)
		{
			mParameters[name] = value;
		}

		/// <summary>A bool parameter, or whether a trigger is set.</summary>
		public bool GetBool(string name)
		{
			return Get<bool>(name);
		}

		public void SetFloat(string name, float value)
		{
			mParameters[name] = value;
		}

		public float GetFloat(string name)
		{
			return Get<float>(name);
		}

		public void SetInteger(string name, int value)
		{
			mParameters[name] = value;
		}

		public int GetInteger(string name)
		{
			return Get<int>(name);
		}
		#endregion

		#region States
		AnimationClip FindClip(string stateName)
		{
			return runtimeAnimatorController != null ? runtimeAnimatorController.FindClip(stateName) : null;
		}

		/// <summary>Seconds of one pass of the state: its clip's length.</summary>
		float StateLength(AnimationClip clip)
		{
			return clip != null && clip.length > 0f ? clip.length : kStateLength;
		}

		/// <summary>The controller's first clip names the default state.</summary>
		string defaultState
		{
			get
			{
				AnimationClip[] clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
				return clips != null && clips.Length > 0 ? clips[0].name : null;
			}
		}

		/// <summary>Plays the state from its start, unless it is the state playing already.</summary>
		public void Play(string stateName)
		{
			if (stateName != mStateName)
				Play(stateName, -1, 0f);
		}

		/// <summary>Plays the state from that point of its first pass.</summary>
		public void Play(string stateName, int layer, float normalizedTime)
		{
			mStateName = stateName;
			mStateTime = normalizedTime * StateLength(FindClip(stateName));
		}

		/// <summary>Goes to the state; with nothing to blend, at once.</summary>
		public void CrossFade(string stateName, float normalizedTransitionDuration)
		{
			Play(stateName);
		}

		/// <summary>Forgets the parameters and the state played, as a new Animator.</summary>
		public void Rebind()
		{
			mParameters.Clear();
			mTriggers.Clear();
			mStateName = null;
			mStateTime = 0f;
		}

		/// <summary>The state played (with no name and no hashes before any state).</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (mStateName == null && defaultState != null)
				Play(defaultState);

			AnimationClip clip = FindClip(mStateName);
			return new AnimatorStateInfo(mStateName, kLayerName, StateLength(clip), mStateTime / StateLength(clip));
		}

		/// <summary>
		/// Goes to the state a trigger names, or back to the default state after a pass that does
		/// not loop, then plays on, sending the clip's events that the time passes.
		/// </summary>
		internal override void EngineUpdate()
		{
			foreach (string trigger in mTriggers)
			{
				if (FindClip(trigger) != null)
				{
					ResetTrigger(trigger);
					Play(trigger, -1, 0f);
					break;
				}
			}

			AnimationClip clip = FindClip(mStateName);
			bool ended = (clip == null || !clip.isLooping) && mStateTime >= StateLength(clip);
			if ((mStateName == null || ended) && defaultState != null && mStateName != defaultState)
			{
				Play(defaultState);
				clip = FindClip(mStateName);
			}

			if (mStateName == null)
				return;

			float from = mStateTime;
			mStateTime += Time.deltaTime * speed;
			if (clip != null)
				SendEvents(clip, from, mStateTime);
		}

		/// <summary>Sends the clip's events whose time lies from the state's time before up to its time now.</summary>
		void SendEvents(AnimationClip clip, float from, float to)
		{
			float length = StateLength(clip);
			int lastPass = clip.isLooping ? (int)(to / length) : 0;
			foreach (AnimationEvent evt in clip.mEvents.ToArray())
			{
				for (int pass = clip.isLooping ? (int)(from / length) : 0; pass <= lastPass; pass++)
				{
					float time = pass * length + evt.time;
					if (time >= from && time < to)
						gameObject.SendMessage(evt.functionName, null, SendMessageOptions.RequireReceiver);
				}
			}
		}
		#endregion
	}
}
