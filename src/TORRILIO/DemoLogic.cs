/*
 * Drives a demo session: Awake points the game at demo asset bundles and a dummy network client,
 * OnCreatedSelfPlayer builds one character per preset, and ProcessSelectCharacter waits until
 * selectedPreset, set from the preset UI, names an existing character before applying that preset
 * and selecting it.
 */
using UnityEngine;

using NorneFen.GDK;

using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen.FX;

namespace TORRILIO
{
    public class DemoLogic : SceneLogic
    {
        public List<DemoPreset> demoPresetList = new List<DemoPreset>();

        public int selectedPreset { get; set; }

        public Player selfPlayer { get; private set; }

        public bool needSelectCharacter { get; private set; }

        public string demoAssetBundleURL = "http://demoassets.example/demo/";

        public SoundStitch bgmPrefab;

        protected SoundStitch mBGM;

        protected override void Awake()
        {
            // In simulation mode no download URL is set; all of these settings are made before
            // base.Awake so they are already in place when the base setup runs.
            if (!NorneFen.AssetBundleManager.isSimulationMode)
            {
                NorneFen.ManagerBase<NorneFen.AssetBundleManager>.instance.customDownloadURL = demoAssetBundleURL;
            }

            NorneFen.ManagerBase<NorneFen.Network.NetworkManager>.instance.clientType = "Dummy";

            SceneSpawnManager.useLocalOtherPlayer = true;

            base.Awake();

            if (bgmPrefab && bgmPrefab.isValid)
            {
                // The clone is kept so it can be stopped once a character has been chosen.
                mBGM = bgmPrefab.PlaySoundClone();
            }

            NorneFen.ManagerBase<NorneFen.UI.DialogManager>.instance.CloseAllDialogs();
            NorneFen.ManagerBase<NorneFen.UI.DialogManager>.instance.EndLoadingScene(string.Empty);

            AppManager.instance.isDemo = true;
        }

        public override void OnEnterLogic()
        {
            base.OnEnterLogic();

            // -1 means no preset chosen; the selection coroutine keeps waiting on any negative
            // value.
            selectedPreset = -1;
            selfPlayer = null;
            needSelectCharacter = false;

            NorneFen.ManagerBase<NorneFen.UI.DialogManager>.instance.EndLoadingScene();
        }

        protected override void OnCreatedSelfPlayer(Player player)
        {
            base.OnCreatedSelfPlayer(player);

            selfPlayer = player;

            // Existing characters are cleared so that each preset with a template adds one
            // character in list order, letting the same index address both demoPresetList and
            // characterList.
            player.ClearCharacters(true);

            for (int i = 0; i < demoPresetList.Count; ++i)
            {
                demoPresetList[i].SetupCharacter(player);
            }
        }

        protected override IEnumerator ProcessSelectCharacter(Player player)
        {
            NorneFen.ManagerBase<NorneFen.UI.DialogManager>.instance.EndLoadingScene();

            needSelectCharacter = true;

            // Polls once per frame: with three characters, -1 or 3 keep waiting and 2 continues.
            while (selectedPreset < 0 || selectedPreset >= player.characterList.Count)
                yield return null;

            needSelectCharacter = false;

            var preset = demoPresetList[selectedPreset];

            if (!preset.useTutorial)
                NorneFen.ManagerBase<TutorialManager>.instance.skipTutorial = true;

            // The preset is applied before SelectCharacter, so name, cc and master level are
            // already set when the character is selected.
            preset.SelectPreset(player.characterList[selectedPreset] as Character);
            player.SelectCharacter(player.characterList[selectedPreset].instanceId);

            if (mBGM)
            {
                mBGM.Stop();
            }
        }
    }
}
