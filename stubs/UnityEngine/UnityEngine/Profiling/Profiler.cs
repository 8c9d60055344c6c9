// Stand-in for Unity's UnityEngine.Profiling.Profiler: the profiler switch and its log file, and
// the memory figures, read from this process (the managed heap for Unity's Mono heap). No sample
// is taken: a session that stops with a log file set writes there the frames it ran and the
// memory at its end, as text, and the same figures in binary to the log file's ".data" file when
// the binary log is on.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		static bool sEnabled;
		static int sStartFrame;

		/// <summary>Turned off, a session with a log file writes it.</summary>
		public static bool enabled
		{
			get { return sEnabled; }
			set
			{
				if (sEnabled == value)
					return;
				sEnabled = value;
				if (value)
					sStartFrame = Time.frameCount;
				else if (!string.IsNullOrEmpty(logFile))
					WriteLog();
			}
		}

		static void WriteLog()
		{
			long[] figures = { sStartFrame, Time.frameCount, GetTotalAllocatedMemory(), GetMonoUsedSize() };
			File.WriteAllText(logFile, string.Format("Frames {0} to {1}\nTotal allocated memory {2}\nMono used size {3}\n", figures[0], figures[1], figures[2], figures[3]));
			if (!enableBinaryLog)
				return;
			using (BinaryWriter writer = new BinaryWriter(File.Create(logFile + ".data")))
			{
				foreach (long figure in figures)
					writer.Write(figure);
			}
		}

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
