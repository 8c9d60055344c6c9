// Stand-in for Unity's UnityEngine.SystemInfo: the device the player runs on, read from this
// machine (the operating system, the processor, the memory). The device's unique identifier is
// derived from the machine id of the operating system, or else from a random id kept in a file
// under Application.persistentDataPath, so that it stays the same on this machine.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string sDeviceUniqueIdentifier;

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		/// <summary>The product name the firmware gives, else the kind of machine.</summary>
		public static string deviceModel
		{
			get
			{
				string model = ReadLine("/sys/class/dmi/id/product_name");
				return string.IsNullOrEmpty(model) ? "PC" : model;
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture; }
		}

		public static string processorType
		{
			get
			{
				string model = CpuInfo("model name");
				return string.IsNullOrEmpty(model) ? RuntimeInformation.ProcessArchitecture.ToString() : model;
			}
		}

		/// <summary>In MHz; 0 where the machine does not say.</summary>
		public static int processorFrequency
		{
			get
			{
				double mhz;
				return double.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mhz) ? (int)Math.Round(mhz) : 0;
			}
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		/// <summary>In megabytes.</summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		/// <summary>In megabytes; this machine has no graphics device.</summary>
		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		/// <summary>The same hex string each time on this machine.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (sDeviceUniqueIdentifier == null)
					sDeviceUniqueIdentifier = MakeDeviceUniqueIdentifier();
				return sDeviceUniqueIdentifier;
			}
		}

		static string MakeDeviceUniqueIdentifier()
		{
			string seed = ReadLine("/etc/machine-id");
			if (string.IsNullOrEmpty(seed))
				seed = ReadLine("/var/lib/dbus/machine-id");
			if (string.IsNullOrEmpty(seed))
			{
				string path = Path.Combine(Application.persistentDataPath, "device-id");
				seed = ReadLine(path);
				if (string.IsNullOrEmpty(seed))
				{
					seed = Guid.NewGuid().ToString("N");
					File.WriteAllText(path, seed);
				}
			}

			using (SHA1 sha = SHA1.Create())
			{
				StringBuilder hex = new StringBuilder();
				foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(seed)))
					hex.Append(b.ToString("x2"));
				return hex.ToString();
			}
		}

		static string ReadLine(string path)
		{
			try
			{
				return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>The value of the first line of /proc/cpuinfo with that key, or null.</summary>
		static string CpuInfo(string key)
		{
			try
			{
				if (!File.Exists("/proc/cpuinfo"))
					return null;
				foreach (string line in File.ReadLines("/proc/cpuinfo"))
				{
					int colon = line.IndexOf(':');
					if (colon > 0 && line.Substring(0, colon).Trim() == key)
						return line.Substring(colon + 1).Trim();
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
	}
}
