/*
 * Serializable data records: a level's background music clip with mode, volume and pitch, and a
 * sound clip paired with an interval.
 */
using System;
using UnityEngine;

namespace NorneFen.FX
{
	[Serializable]
	public class LevelBGM
	{
		public AudioClip audioClip;

		public string levelName = string.Empty;

		public string mode = string.Empty;

		[Range(0f, 1f)]
		public float volume = 1f;

		[Range(0f, 2f)]
		public float pitch = 1f;
	}

	[Serializable]
	public class SoundConfig
	{
		public AudioClip audioClip;

		public float interval;
	}
}
