/*
 * Attribute that passes PlatformManager and its GetPlatformList method name to
 * KeySelectionAttribute.
 */
using UnityEngine;

namespace NorneFen
{
	public class PlatformAttribute : KeySelectionAttribute
	{
		public PlatformAttribute() : base(typeof(PlatformManager), "GetPlatformList", false, true)
		{
		}
	}
}
