// Stand-in for Photon's ExitGames.Client.Photon.SupportClass: here only its background calls,
// a thread that calls a method at an interval until the method returns false or the calls are
// stopped by the id that starting them gave.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ExitGames.Client.Photon
{
	public static class SupportClass
	{
		private static readonly object sLock = new object();
		private static readonly Dictionary<byte, CancellationTokenSource> sCalls = new Dictionary<byte, CancellationTokenSource>();
		private static byte sLastId = 0;

		/// <summary>
		/// Calls the method every millisecondsInterval on a background thread until it returns
		/// false. Returns the id for StopBackgroundCalls; never 0, which stands for no calls.
		/// </summary>
		public static byte StartBackgroundCalls(Func<bool> myThread, int millisecondsInterval, string taskName)
		{
			CancellationTokenSource stop = new CancellationTokenSource();
			byte id;
			lock (sLock)
			{
				id = NextId();
				sCalls[id] = stop;
			}

			Thread thread = new Thread(() => RunCalls(id, myThread, Math.Max(1, millisecondsInterval), stop.Token));
			thread.IsBackground = true;
			thread.Name = string.IsNullOrEmpty(taskName) ? "BackgroundCalls " + id : taskName;
			thread.Start();
			return id;
		}

		/// <summary>
		/// Stops the calls of that id after the one running, if any; it does not wait for them.
		/// Returns whether calls of that id were running.
		/// </summary>
		public static bool StopBackgroundCalls(byte id)
		{
			CancellationTokenSource stop;
			lock (sLock)
			{
				if (!sCalls.TryGetValue(id, out stop))
					return false;
				sCalls.Remove(id);
			}
			stop.Cancel();
			return true;
		}

		private static byte NextId()
		{
			do
			{
				sLastId = (byte)(sLastId == byte.MaxValue ? 1 : sLastId + 1);
			}
			while (sCalls.ContainsKey(sLastId));
			return sLastId;
		}

		private static void RunCalls(byte id, Func<bool> method, int interval, CancellationToken stop)
		{
			try
			{
				while (!stop.IsCancellationRequested)
				{
					if (!method())
						break;
					if (stop.WaitHandle.WaitOne(interval))
						break;
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
			finally
			{
				lock (sLock)
				{
					CancellationTokenSource current;
					if (sCalls.TryGetValue(id, out current) && current.Token == stop)
						sCalls.Remove(id);
				}
			}
		}
	}
}
