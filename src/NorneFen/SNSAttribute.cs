/*
 * Empty Unity PropertyAttribute marker that carries no data of its own.
 */
using UnityEngine;
namespace NorneFen
{
	public class SNSAttribute : PropertyAttribute
	{
		public SNSAttribute()
		{
		}
	}
}
