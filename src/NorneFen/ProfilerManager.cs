/*
 * Admin panel controls for Unity's Profiler, plus memory readouts and upload of the profiler's
 * binary log. With useLogFile on, Start Profiler writes the log to logFileName under
 * persistentDataPath. ProcessSendProfilerData stops profiling, reads that file and its ".data"
 * companion, then posts each one in turn through ProcessSendData. ProcessSendData updates
 * uploadProgress every frame and appends each outcome to uploadResult for OnDrawAdmin to show.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Profiling;

namespace NorneFen
{
	public class ProfilerManager : ManagerBase<ProfilerManager>
	{
		public const string PROFILE_FILE_NAME = "profiler";

		public bool useLogFile = false;
		
		public string logFileName
		{
			get
			{
				// Builds persistentDataPath plus "/profiler"; ProcessSendProfilerData also reads
				// this path with ".data" appended.
				return string.Format("{0}/{1}", Application.persistentDataPath, PROFILE_FILE_NAME);
			}
		}

		[EditorButton("AnalyzeProfilerData")]
		public bool analyzeProfilerData;

		public string profilerUploadURL = "http://203.0.113.10:7879/file_upload";
		public string uploadResult = string.Empty;
		public float uploadProgress { get; private set; }

		public override bool hasAdminContent
		{
			get
			{
				return true;
			}
		}

		public override void OnDrawAdminHeader()
		{
			base.OnDrawAdminHeader();

			useLogFile = UnityGUI.Toggle("Profile with log file", useLogFile);

			// The else-if together with the Profiler.enabled checks draws exactly one of the two
			// buttons each frame.
			if (Profiler.enabled && UnityGUI.Button("Stop Profiler"))
			{
				Profiler.enabled = false;
				Profiler.logFile = string.Empty;
			}
			else if (!Profiler.enabled && UnityGUI.Button("Start Profiler"))
			{
				// The log target and binary logging are set before enabling, so they are already
				// in place when capture begins.
				Profiler.logFile = useLogFile ? logFileName : string.Empty;
				Profiler.enableBinaryLog = true;
				Profiler.enabled = true;
			}

			if (useLogFile && UnityGUI.Button("Send Profiler Data"))
			{
				StartCoroutine(ProcessSendProfilerData());
			}
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			UnityGUI.Label("Total Allocated Memory : ", Profiler.GetTotalAllocatedMemory().ToString("N0"));
			UnityGUI.Label("Total Reserved Memory : ", Profiler.GetTotalReservedMemory().ToString("N0"));
			UnityGUI.Label("Total Unsed Reserved Memory : ", Profiler.GetTotalUnusedReservedMemory().ToString("N0"));
			UnityGUI.Label("Used Heap Size : ", Profiler.usedHeapSize.ToString("N0"));
			UnityGUI.Label("Mono Heap Size : ", Profiler.GetMonoHeapSize().ToString("N0"));
			UnityGUI.Label("Mono Used Size : ", Profiler.GetMonoUsedSize().ToString("N0"));
			UnityGUI.Label("-----------------", string.Empty);
			UnityGUI.Label("Total Allocated Memory (GC) : ", System.GC.GetTotalMemory(false).ToString("N0"));

			if (UnityGUI.Button("Collect GC"))
			{
				System.GC.Collect();
			}

			UnityGUI.Label("-----------------", string.Empty);

			// Progress is shown only mid-upload: it is 0 before the first poll and set to 1 once a
			// request finishes.
			if (uploadProgress != 0f && uploadProgress != 1f)
			{
				UnityGUI.Label("Uploading Progress", uploadProgress.ToString("P"));
			}

			if (!string.IsNullOrEmpty(uploadResult))
			{
				UnityGUI.Label("Upload Result", uploadResult);
			}
		}

		public IEnumerator ProcessSendProfilerData()
		{
			if (string.IsNullOrEmpty(profilerUploadURL))
			{
				LogMon.LogError("ProfilerManager.ProcessSendProfilerData() : no url set !!!");
				yield break;
			}

			if (Profiler.enabled)
			{
				// Stopping the profiler and clearing logFile first ends writing to the files that
				// are read next.
				Profiler.enabled = false;
				Profiler.logFile = string.Empty;
			}

			byte [] profilerFile = null;
			byte [] profilerData = null;
			// Any read failure leaves one or both arrays null, and the check below then ends the
			// coroutine without uploading or reporting.
			try
			{
				profilerFile = System.IO.File.ReadAllBytes(logFileName);
				profilerData = System.IO.File.ReadAllBytes(logFileName + ".data");
			}
			catch (System.Exception)
			{
			}

			// The name combines the logged-in user id, or an empty Guid when LoginManager is
			// absent, with Clock.Now.
			var uploadFileName = string.Format("Profiler_{0}_{1}",
				LoginManager.instance ? LoginManager.instance.selfUserId.ToString() : System.Guid.Empty.ToString(), Clock.Now.ToString());

			if (profilerFile == null || profilerData == null)
			{
				yield break;
			}

			// Cleared once per send, then appended by each upload, giving e.g. "name(Done - )
			// name.data(Error - msg) ".
			uploadResult = string.Empty;
			// Yielding a nested IEnumerator in a Unity coroutine runs it to completion first, so
			// the two uploads happen one after the other.
			yield return ProcessSendData(uploadFileName, profilerFile);
			yield return ProcessSendData(uploadFileName + ".data", profilerData);
		}
		
		IEnumerator ProcessSendData(string fileName, byte[] data)
		{
			if (debug)
			{
				LogMon.Log("ProfilerManager.ProcessSendProfilerData() : fileName (" + fileName + "), data (" + data.Length + ")");
			}

			WWWForm wwwForm = new WWWForm();
			wwwForm.AddField("uploadfile", fileName);
			wwwForm.AddBinaryData("file", data);

			WWW www = new WWW(profilerUploadURL, wwwForm);

			uploadProgress = 0f;
			
			while (true)
			{
				// Waiting a frame before each check polls the request once per frame.
				yield return null;

				uploadProgress = www.progress;
				if (www.isDone)
				{
					break;
				}
			}

			uploadResult += string.Format("{0}({1} - {2}) ", fileName, string.IsNullOrEmpty(www.error) ? "Done" : "Error",
				string.IsNullOrEmpty(www.error) ? string.Empty : www.error);
			uploadProgress = 1f;
		}
	}
}
