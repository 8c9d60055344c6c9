using System;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// A DateTime that Unity can serialize (as its ticks and kind), for fields set in the
	/// Inspector.
	/// </summary>
	[Serializable]
	public struct SerializableDateTime
	{
		[SerializeField]
		private long mTicks;
		[SerializeField]
		private DateTimeKind mKind;

		public DateTime dateTime
		{
			get { return new DateTime(mTicks, mKind); }
			set
			{
				mTicks = value.Ticks;
				mKind = value.Kind;
			}
		}
	}
}
