/*
 * Data container holding a set of console names, a settable sequence, text, sprite and time, and a
 * Clear method.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public interface IConsoleItem : IDataContainer
	{
		HashSet<string> consoles { get; }

		int sequence { get; set; }
		string text { get; set; }
		Sprite sprite { get; set; }
		float updatedTime { get; set; }

		void Clear();
	}
	
}
