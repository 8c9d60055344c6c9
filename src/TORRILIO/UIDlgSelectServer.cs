/*
 * Sets up the server list from the login options. A custom user ID typed as a GUID takes priority
 * and loads the custom-ID scene. Otherwise the new-game toggle chooses between the new-game scene
 * and the town scene. Both option callbacks just recompute these settings.
 */
using System;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
    public class UIDlgSelectServer : DlgCommon
    {
        public UIServerList uiServerList;
        public Toggle toggleNewGame;
        public Toggle toggleSaveCustomId;
        public InputField inputCustomId;
        public string townSceneName = "Town";
        public string newGameSceneName = "NewGame";
        public string customIdSceneName = "Restart";

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            if (uiServerList)
            {
                uiServerList.ClearList(isDestroying);
            }
        }

        public void OnChangeNewGame()
        {
            RefreshServerList();
        }

        public void OnChangeCustomId()
        {
            RefreshServerList();
        }

        public void RefreshServerList()
        {
            try
            {
                // new Guid throws on text that is not a valid GUID, including empty text. The
                // catch turns any such input into Guid.Empty, which means no custom ID.
                uiServerList.customUserId = inputCustomId ? new System.Guid(inputCustomId.text) : System.Guid.Empty;
            }
            catch (Exception)
            {
                uiServerList.customUserId = System.Guid.Empty;
            }

            if (uiServerList.customUserId != System.Guid.Empty)
            {
                // Whether to save the ID is written only when a custom ID is present, so it keeps
                // its old value otherwise.
                uiServerList.saveCustomUserId = toggleSaveCustomId && toggleSaveCustomId.isOn;
                uiServerList.loadSceneOnClick = customIdSceneName;
            }
            else if (toggleNewGame && toggleNewGame.isOn)
            {
                uiServerList.loadSceneOnClick = newGameSceneName;
            }
            else
            {
                uiServerList.loadSceneOnClick = townSceneName;
            }
        }
    }
}
