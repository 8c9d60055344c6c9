using System;
using UnityEngine;

namespace Pelnevel.Utilities.Layout
{
	/// <summary>
	/// A GUILayout horizontal group for a using block: begun when made, ended when disposed.
	/// </summary>
	public class Horizontal : IDisposable
	{
		public Horizontal()
		{
			GUILayout.BeginHorizontal();
		}

		public void Dispose()
		{
			GUILayout.EndHorizontal();
		}
	}
}
