/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
	public class ResourceSetup : MonoBehaviour
	{
	}
}
