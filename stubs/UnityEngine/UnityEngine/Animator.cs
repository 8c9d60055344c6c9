// Stand-in for Unity's UnityEngine.Animator: the state-machine animation player. The stand-in
// has no state machines or clips: an Animator keeps the parameters set on it (triggers stay set
// until reset, as no transition consumes them) and plays the state that Play or CrossFade names,
// whose normalized time grows with the game clock at the Animator's speed while it is enabled and
// active, one pass of a state lasting a second. Rebind forgets the parameters and the state.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		const string kLayerName = "Base Layer";
		/// <summary>Seconds of one pass of any state, as the stand-in has no clips to measure.</summary>
		const float kStateLength = 1f;

		static uint[] sCrcTable;

		readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();
		string mStateName;
		float mStateTime;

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
		}

		public void ResetTrigger(string name)
		{
			mParameters[name] = false;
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
			mStateTime = normalizedTime * kStateLength;
			UnityPlayer.AddEngineUpdate(this);
		}

		/// <summary>Goes to the state; with no clips to blend, at once.</summary>
		public void CrossFade(string stateName, float normalizedTransitionDuration)
		{
			Play(stateName);
		}

		/// <summary>Forgets the parameters and the state played, as a new Animator.</summary>
		public void Rebind()
		{
			mParameters.Clear();
			mStateName = null;
			mStateTime = 0f;
		}

		/// <summary>The state played (with no name and no hashes before any Play).</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			UnityPlayer.AddEngineUpdate(this);
			return new AnimatorStateInfo(mStateName, kLayerName, kStateLength, mStateTime / kStateLength);
		}

		internal override void EngineUpdate()
		{
			mStateTime += Time.deltaTime * speed;
		}
		#endregion
	}
}
