// Stand-in for Unity's UnityEngine.Profiling.Profiler: the profiler switch and its log file, and
// the memory figures, read from this process (the managed heap for Unity's Mono heap). No
// profile is recorded: the log file is never written.
using System;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static bool enabled { get; set; }

		public static string logFile { get; set; } = string.Empty;

		public static bool enableBinaryLog { get; set; }

		/// <summary>Bytes of the managed heap in use.</summary>
		public static long usedHeapSize
		{
			get { return GC.GetTotalMemory(false); }
		}

		/// <summary>Bytes of memory in use by the process.</summary>
		public static long GetTotalAllocatedMemory()
		{
			return Environment.WorkingSet;
		}

		/// <summary>Bytes of memory the process has reserved.</summary>
		public static long GetTotalReservedMemory()
		{
			using (Process process = Process.GetCurrentProcess())
				return Math.Max(process.PrivateMemorySize64, Environment.WorkingSet);
		}

		public static long GetTotalUnusedReservedMemory()
		{
			return Math.Max(0L, GetTotalReservedMemory() - GetTotalAllocatedMemory());
		}

		/// <summary>Bytes of the managed heap.</summary>
		public static long GetMonoHeapSize()
		{
			return GC.GetGCMemoryInfo().HeapSizeBytes;
		}

		/// <summary>Bytes of the managed heap in use.</summary>
		public static long GetMonoUsedSize()
		{
			return GC.GetTotalMemory(false);
		}
	}
}
