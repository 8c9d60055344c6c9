/*
 * Formats a TimeSpan with localized templates chosen by size: it uses the largest unit, of a day,
 * an hour or a minute, that the span reaches and that has a template set. Otherwise it falls back
 * to the seconds template and then to TimeSpan.ToString. Each template receives a fixed list of
 * positional arguments, the whole and fractional value of its unit followed by the smaller parts,
 * so a format string picks fields by index. formatName serves as both key and value for key
 * selection.
 */
using UnityEngine;
using System;

using NorneFen;

namespace NorneFen
{
	[Serializable]
	public class TimeDisplayFormat : IKeySelection
	{
		public string formatName;

		[Localization]
		public string timeFormat_Days;
		[Localization]
		public string timeFormat_Hours;
		[Localization]
		public string timeFormat_Minutes;
		[Localization]
		public string timeFormat_Seconds;

		public TimeDisplayFormat()
		{
		}

		public string selectionKey
		{
			get { return formatName; }
		}

		public object selectionValue
		{
			get { return formatName; }
		}

		/// <summary>
		/// Without a LocalizationManager, the default TimeSpan text is returned.
		/// </summary>
		public virtual string ToString( TimeSpan timeSpan )
		{
			if( !LocalizationManager.instance )
				return timeSpan.ToString();

			string sign = string.Empty;

			// Negative spans are formatted by their magnitude, and a leading minus is put before
			// the template's output.
			if( timeSpan < TimeSpan.Zero )
			{
				sign = "-";
				timeSpan = -timeSpan;
			}

			// Example: 1 day 2 h 30 min passes 1, 1.104…, 2, 2.5, 30, 30.0, 0, 0.0, 0. Here 2.5 is
			// TotalHours 26.5 minus 24, and the minutes fraction is 1590 minus 26×60.
			if( timeSpan.TotalDays >= 1 && !string.IsNullOrEmpty( timeFormat_Days ) )
			{
				return sign + LocalizationManager.instance.Format( timeFormat_Days, (int)timeSpan.TotalDays,			// DD
				                                                  					timeSpan.TotalDays,					// DD.FF
				                                                  					timeSpan.Hours,						// HH
				                                                  					timeSpan.TotalHours - (int)timeSpan.TotalDays*24,	// HH.FF
				                                                  					timeSpan.Minutes,					// mm
				                                                  					(timeSpan.TotalMinutes - (int)timeSpan.TotalHours*60),	// mm.FF
				                                                  					timeSpan.Seconds,					// ss
				                                                  					(timeSpan.TotalSeconds - (int)timeSpan.TotalMinutes*60),		// ss.FF
				                                                  					timeSpan.Milliseconds );			// fff
			}
			else if( timeSpan.TotalHours >= 1 && !string.IsNullOrEmpty( timeFormat_Hours ) )
			{
				return sign + LocalizationManager.instance.Format( timeFormat_Hours, (int)timeSpan.TotalHours,			// HH
				                                                  					 timeSpan.TotalHours,				// HH.FF
				                                                  					 timeSpan.Minutes,					// mm
				                                                  					 (timeSpan.TotalMinutes - (int)timeSpan.TotalHours*60),	// mm.FF
				                                                  					 timeSpan.Seconds,					// ss
				                                                  					 (timeSpan.TotalSeconds - (int)timeSpan.TotalMinutes*60),		// ss.FF
				                                                  					 timeSpan.Milliseconds );			// fff
			}
			else if( timeSpan.TotalMinutes >= 1 && !string.IsNullOrEmpty( timeFormat_Minutes ) )
			{
				return sign + LocalizationManager.instance.Format( timeFormat_Minutes, (int)timeSpan.TotalMinutes,		// mm
				                                                  				   	   timeSpan.TotalMinutes,		// mm.FF
				                                                  				   	   timeSpan.Seconds,			// ss
				                                                  				   	   (timeSpan.TotalSeconds - (int)timeSpan.TotalMinutes*60),	// ss.FF
				                                                  				   	   timeSpan.Milliseconds );			// fff
			}
			else if( !string.IsNullOrEmpty( timeFormat_Seconds ) )
			{
				return sign + LocalizationManager.instance.Format( timeFormat_Seconds, (int)timeSpan.TotalSeconds,		// ss
				                                                  				   	   timeSpan.TotalSeconds,		// ss.FF
				                                                  				   	   timeSpan.Milliseconds );		// fff
			}
			else
			{
				return timeSpan.ToString();
			}
		}
	}
}
