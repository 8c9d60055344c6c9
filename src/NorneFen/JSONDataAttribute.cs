/*
 * Marker attribute for properties and fields; it declares no members.
 */
namespace NorneFen
{
	using System;

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class JSONDataAttribute : Attribute
	{
	}
}
