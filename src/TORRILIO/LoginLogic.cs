/*
 * Chooses the login path on Awake. It first optionally preselects a server address, then either
 * opens the server selection dialog or shows the "Login" loading screen and loads the town scene.
 * OnDestroy closes that loading screen.
 */
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORRILIO
{
    public class LoginLogic : MonoBehaviour
    {
        [ServerAddress]
        public string defaultServerAddress;

        [DialogType]
        public string dialogSelectServer;

        [SceneLevel]
        public string townScene;

        public bool showOnlyDebugBuild = true;

        protected virtual void Awake()
        {
            // The preset is applied only when an address is given and both NetworkManager and its
            // networkAddress exist.
            if (!string.IsNullOrEmpty(defaultServerAddress) && NetworkManager.instance && NetworkManager.instance.networkAddress)
            {
                NetworkManager.instance.networkAddress.selectedAddressName = defaultServerAddress;
            }

            // In debug builds (or every build when showOnlyDebugBuild is off) the server dialog shows;
            // otherwise, or with an empty dialog name, go straight to the town.
            if ((!showOnlyDebugBuild || Debug.isDebugBuild) && !string.IsNullOrEmpty(dialogSelectServer))
            {
                DialogManager.instance._OpenDialog(dialogSelectServer);
            }
            else if (!string.IsNullOrEmpty(townScene))
            {
                // Single mode unloads this scene, which destroys this component, and OnDestroy
                // then ends the "Login" loading screen under the same key.
                DialogManager.instance.StartLoadingScene("Login");
                Navigation.instance.LoadSceneAsync(townScene, LoadSceneMode.Single);
            }
        }

        protected virtual void OnDestroy()
        {
            // When no DialogManager instance exists at teardown, the call is skipped.
            if (DialogManager.instance)
            {
                DialogManager.instance.EndLoadingScene("Login");
            }
        }
    }
}
