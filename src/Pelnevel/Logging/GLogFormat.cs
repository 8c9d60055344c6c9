/*
 * Combinable bit flags; All is the union of the four single bits, 1|2|4|8 = 15.
 */
using System;

namespace Pelnevel.Logging
{
	[System.Flags]
	public enum GLogFormat
	{
		Classname = 1,
		Group = 2,
		TimeStamp = 4,
		Type = 8,
		All = Classname | Group | TimeStamp | Type,
	}
}
