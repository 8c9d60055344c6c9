/*
 * Subclasses EnumDelegates over Factor with float values, passing the object type to the base and
 * turning each Factor into an int by a direct cast.
 */
using UnityEngine;
using System;

using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
	public class FactorDelegates : EnumDelegates<System.Object, float, Factor>
	{
		public FactorDelegates(Type objectType)
			: base(objectType)
		{
		}

		public override int ValueToInt(Factor enumValue) { return (int)enumValue; }
	}


}
