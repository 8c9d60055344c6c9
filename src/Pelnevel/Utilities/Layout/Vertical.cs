using System;
using UnityEngine;

namespace Pelnevel.Utilities.Layout
{
	/// <summary>
	/// A GUILayout vertical group in a style for a using block: begun when made, ended when
	/// disposed.
	/// </summary>
	public class Vertical : IDisposable
	{
		public Vertical(GUIStyle style)
		{
			GUILayout.BeginVertical(style);
		}

		public void Dispose()
		{
			GUILayout.EndVertical();
		}
	}
}
