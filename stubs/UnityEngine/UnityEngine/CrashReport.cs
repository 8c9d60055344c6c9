// Stand-in for Unity's UnityEngine.CrashReport: the reports of earlier crashes of the player that
// the device kept. This player keeps none: the list is empty.
using System;

namespace UnityEngine
{
	public sealed class CrashReport
	{
		static CrashReport[] sReports = new CrashReport[0];

		readonly DateTime mTime;
		readonly string mText;

		CrashReport(DateTime time, string text)
		{
			mTime = time;
			mText = text;
		}

		/// <summary>The stored reports, oldest first.</summary>
		public static CrashReport[] reports
		{
			get { return (CrashReport[])sReports.Clone(); }
		}

		public static void RemoveAll()
		{
			sReports = new CrashReport[0];
		}

		/// <summary>When the crash happened.</summary>
		public DateTime time
		{
			get { return mTime; }
		}

		public string text
		{
			get { return mText; }
		}
	}
}
