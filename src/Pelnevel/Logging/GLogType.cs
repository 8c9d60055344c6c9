/*
 * Combinable log type bits; All unions the six single bits, 1+2+4+8+16+32 = 63.
 */
using System;

namespace Pelnevel.Logging
{
	[System.Flags]
	public enum GLogType
	{
		Debug = 1,
		Info = 2,
		Warn = 4,
		Error = 8,
		Fatal = 16,
		Except = 32,
		All = Debug | Info | Warn | Error | Fatal | Except,
	}
}
