/*
 * Starts the authentication sequence when the scene starts, if a manager exists, no run is active
 * and not every step has already succeeded.
 */
using UnityEngine;

namespace NorneFen
{
	public class AuthStarter : MonoBehaviour {

		public bool autoAuthStart = true;

		protected virtual void Start()
		{
			if ( !AuthProcessManager.instance ) {
				return;
			}

			if ( autoAuthStart && !AuthProcessManager.instance.isProcessing && !AuthProcessManager.instance.isAllAuthSuccess ) {
				AuthProcessManager.instance.PlayAuthProcess();
			}
		}
	}
}
