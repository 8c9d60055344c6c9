/*
 * Layout control with parameterless Save and Apply methods.
 */
using UnityEngine;

namespace NorneFen.UI
{
	public interface ILayoutControl
	{
		void Save();
		void Apply();
	}	
}
