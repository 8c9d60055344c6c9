/*
 * Unity PropertyAttribute marker carrying no data of its own.
 */
using NorneFen.IAP;
using UnityEngine;

namespace NorneFen.IAP
{
	public class IAPProductMapperAttribute : PropertyAttribute
	{
		public IAPProductMapperAttribute()
			: base()
		{
		}
	}
}
