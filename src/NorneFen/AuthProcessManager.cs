/*
 * Runs a configured list of authentication steps one after another inside a single coroutine, and
 * publishes the active step and the busy flag to data observers through
 * DataContainerExtension.UpdateData. Each list entry wraps a MonoBehaviour that is read as
 * IAuthProcess, and an entry whose component does not implement it is skipped with a warning. Any
 * run that follows an earlier run counts as reauthentication, so steps that succeeded and do not
 * need reauth are skipped. The restart hooks stop the run, clear each step's result and, if
 * playOnStart is set, start a new run. SkipCurrentProcess sets a shared flag that the run loop
 * checks between yields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	public class AuthProcessManager : ManagerBase<AuthProcessManager> {
		/// <summary>
		/// Set by SkipCurrentProcess and read inside the step loop; it is cleared at the start of
		/// each run and after each skipped step.
		/// </summary>
		bool mSkipProcess = false;

		[EditorButton("EditorSetup")]
		public bool editorSetup;

		[AdvancedList]
		public List<Process> authProcessList = new List<Process>();

		public bool playOnStart = true;

		[DataObservable]
		public IAuthProcess currentProcess { get; private set; }
		[DataObservable]
		public bool isProcessing { get { return currentProcess != null; } }
		public bool isProcessed { get; private set; }
		public int processedCount { get; private set; }

		/// <summary>
		/// True unless some step with a resolved IAuthProcess reports authSuccess false; an empty
		/// list counts as success.
		/// </summary>
		public bool isAllAuthSuccess
		{
			get {

				// A step whose component does not implement IAuthProcess is skipped, as in the run loop.
				for( var ixProcess = 0; ixProcess < authProcessList.Count; ++ixProcess ) {
					var tProcess = authProcessList[ixProcess].process;
					if ( tProcess != null && !tProcess.authSuccess ) {
						return false;
					}
				}

				return true;
			}
		}

		protected virtual void Start()
		{
			if ( playOnStart ) {
				PlayAuthProcess();
			}
		}

		public void PlayAuthProcess()
		{
			// Prevents a second concurrent run, judged by whether a step is currently set.
			if ( isProcessing ) {
				return;
			}

			StartCoroutine( ProcessAuthProcesses() );
		}

		protected virtual IEnumerator ProcessAuthProcesses()
		{
			// isProcessed is still true from an earlier run unless EndSession cleared it, which
			// makes this a reauthentication pass.
			var isReauth = isProcessed;

			mSkipProcess = false;
			
			currentProcess = null;
			DataContainerExtension.UpdateData( this, "currentProcess", currentProcess );
			DataContainerExtension.UpdateData( this, "isProcessing", isProcessing );
			processedCount = 0;
			isProcessed = true;

			for( var ixProcess = 0; ixProcess < authProcessList.Count; ++ixProcess ) {

				// Holds the index of the step being handled, which is the number of steps already
				// passed; after the loop it is set to the full count.
				processedCount = ixProcess;

				var tAuthProcess = authProcessList[ixProcess].process;
				if ( tAuthProcess == null ) {
					LogMon.LogWarning( "AuthProcessManager.ProcessAuthProcesses() warning : AuthProcess (index : " + ixProcess + ") is null !!!" );
					continue;
				}

				if ( !tAuthProcess.isEnabled ) {
					continue;
				}

				// On reauthentication, a step that already succeeded and does not ask for reauth
				// keeps its result and is not run again.
				if ( isReauth && !tAuthProcess.needReauth && tAuthProcess.authSuccess ) {
					continue;
				}

				currentProcess = tAuthProcess;
				DataContainerExtension.UpdateData( this, "currentProcess", currentProcess );
				DataContainerExtension.UpdateData( this, "isProcessing", isProcessing );

				if ( debug ) {
					LogMon.Log( "AuthProcess.ProcessAuthProcesses() : Enter - " + tAuthProcess.authProcessName, this );
				}

				// The step's enumerator is driven by hand rather than nested, so the skip flag can
				// be checked before each yielded value is passed on to Unity.
				var enumProc = tAuthProcess.ProcessAuthProcess();
				while( enumProc.MoveNext() ) {
					if ( mSkipProcess ) {
						break;
					}

					yield return enumProc.Current;
				}

				if ( debug ) {
					LogMon.Log( "AuthProcess.ProcessAuthProcesses() : Leave - " + tAuthProcess.authProcessName, this );
				}

				// Clearing the flag here limits the skip to the step that was running, so the
				// following steps still run.
				if ( mSkipProcess ) {
					mSkipProcess = false;
				}
			}

			processedCount = authProcessList.Count;

			currentProcess = null;
			DataContainerExtension.UpdateData( this, "currentProcess", currentProcess );
			DataContainerExtension.UpdateData( this, "isProcessing", isProcessing );
		}

		/// <summary>
		/// Stops the running sequence before a restart and clears currentProcess.
		/// </summary>
		public override IEnumerator _ProcessRestart_PrepareSerialization()
		{
			StopAllCoroutines();
			currentProcess = null;
			DataContainerExtension.UpdateData( this, "currentProcess", currentProcess );
			DataContainerExtension.UpdateData( this, "isProcessing", isProcessing );
			yield break;
		}

		public override IEnumerator _ProcessRestart_EndSession()
		{
			// Resets the run state so the next run is not treated as reauthentication, and clears
			// each step's result through ClearAuthProcess.
			isProcessed = false;
			processedCount = 0;
			for( var ixProcess = 0; ixProcess < authProcessList.Count; ++ixProcess ) {

				var tAuthProcess = authProcessList[ixProcess].process;
				if ( tAuthProcess == null ) {
					continue;
				}

				tAuthProcess.ClearAuthProcess();
			}
			yield break;
		}

		public override IEnumerator _ProcessRestart_StartSession()
		{
			if ( playOnStart ) {
				StartCoroutine( ProcessAuthProcesses() );
			}
			yield break;
		}

		public void StopAuthProcess()
		{
			StopAllCoroutines();
			currentProcess = null;
		}

		public void SkipCurrentProcess()
		{
			if ( !isProcessing ) {
				return;
			}

			mSkipProcess = true;

			// The step's own skip handler runs as well, and the run loop breaks the next time the
			// step's MoveNext returns true.
			currentProcess.SkipAuthProcess();
		}

		/// <summary>
		/// One list entry. Its component is marked with ComponentSelector for IAuthProcess, and
		/// process is null when the cast fails.
		/// </summary>
		[Serializable] public class Process
		{
			[ComponentSelector( typeof(IAuthProcess) )]
			public MonoBehaviour processComponent;

			[HideInInspector] public string processName = string.Empty;

			public IAuthProcess process
			{
				get { return processComponent as IAuthProcess; }
			}
		}
	}
}
