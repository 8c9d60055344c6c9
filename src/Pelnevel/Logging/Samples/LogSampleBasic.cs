/*
 * Sample component that draws a row of IMGUI buttons at a vertical offset. The buttons send Info,
 * Warn and Error logs through the shared logger with this component as sender. A toggle starts or
 * stops a coroutine that logs once per second.
 */
using System.Collections;
using Pelnevel.Logging;
using UnityEngine;

namespace Pelnevel.Logging.Samples{
	public class LogSampleBasic : MonoBehaviour
	{
		public float offset;

		IEnumerator LogEverySecond() {
			int seconds = 0;
			while(true) {
				yield return new WaitForSeconds(1f);
				seconds++;

				GLogger.share.InfoFormat(this, "Sample log after {0} seconds", seconds);
			}
		}

		bool _isContinuosLogging;

		void OnGUI() {
			GUILayout.BeginArea(new Rect(0, offset, Screen.width, 100));
			GUILayout.BeginHorizontal(GUI.skin.box);

			GUILayout.Label(gameObject.name);
			GUILayout.FlexibleSpace();
			var val = GUILayout.Toggle(_isContinuosLogging, "Every seconds", GUI.skin.button, GUILayout.Width(100));
			if (val != _isContinuosLogging) {
				_isContinuosLogging = val;

				if (_isContinuosLogging) {
					// Started and stopped by name, because StopCoroutine with a string stops only
					// coroutines that were started with the same string.
					StartCoroutine( "LogEverySecond" ); 
				} else {
					StopCoroutine( "LogEverySecond" );
				}
			}

			if (GUILayout.Button("Info", GUILayout.Width(80))) {
				GLogger.share.Info(this, "This is a sample self info log");
			}
			if (GUILayout.Button("Warn", GUILayout.Width(80))) {
				GLogger.share.Warn(this, "This is a sample self warning log");
			}
			if (GUILayout.Button("Error", GUILayout.Width(80))) {
				GLogger.share.Error(this, "This is a sample self error log");
			}

			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
	}
}
