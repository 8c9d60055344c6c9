using System;
using System.Collections.Generic;

namespace TORRILIO
{
	/// <summary>
	/// Base of one kind of scene setting, T being the kind itself. ignoreExport holds the checks
	/// that others add to have a setting of kind T left out of the export: a check that returns
	/// true skips it.
	/// </summary>
	public abstract class SceneSettingGeneric<T> where T : SceneSettingGeneric<T>
	{
		public static List<Func<T, bool>> ignoreExport = new List<Func<T, bool>>();
	}
}
