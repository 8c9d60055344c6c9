/*
 * Shows one dialog in the player-kill zone once the player list has at least one entry. It waits
 * for that entry, freezes the "Tutorial" time scale, then opens the dialog, waits for input and
 * closes it before unfreezing. The wait gives up when the player list, the self character or the
 * scene changes. Release also removes the time scale.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class TutorialStep_PKZone : TutorialStep
    {

        public override void Release()
        {
            base.Release();

            TimerManager.RemoveTimeScale("Tutorial");
        }

        protected override IEnumerator _ProcessTutorial()
        {
            speaker = "Jacob";

            if (!UIPlayerList.instance)
            {
                LogMon.LogError("TutorialStep_PKZone._ProcessTutorial() error : UIPlayerList.instance is NULL !!!", null);
                yield break;
            }

            Scene scene = D.selfScene;
            while (UIPlayerList.instance.playerInfoList.Count == 0)
            {
                yield return null;
                // Stops if the list or the self character is gone, or if the self scene is no
                // longer the one captured before the loop.
                if (!UIPlayerList.instance || !D.selfCharacter || scene != D.selfScene) yield break;
            }
            PlayerController otherPlayer = scene.spawnManager.otherPlayers[0];

            TimerManager.SetTimeScale("Tutorial", 0.0f);

            yield return ProcessOpenDialog("Bottom", "Tutorial/PKZone/01", true, true, true);
            yield return WaitForInput();
            yield return ProcessCloseDialog();

            TimerManager.RemoveTimeScale("Tutorial");
        }
    }
}
