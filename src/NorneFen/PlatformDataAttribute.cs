/*
 * Attribute that passes PlatformManager and its GetDataNameList method name to
 * KeySelectionAttribute.
 */
using UnityEngine;

namespace NorneFen
{
	public class PlatformDataAttribute : KeySelectionAttribute
	{
		public PlatformDataAttribute() : base(typeof(PlatformManager), "GetDataNameList", false, true)
		{
		}
	}
}
