/*
 * Adds a confirmed quit flow to the framework's app manager. PlayQuit, or Escape when no tutorial
 * is playing, opens one shared quit dialog. In a town scene that dialog also offers auto play.
 * Auto play runs ProcessSendPlayAuto: pick a scene, simulate locally with a tick-based seed, log
 * the result and send an UpdateAutoRequest. OnResponseAutoPlay then either starts a counted-down
 * quit or restores the dialog with a failure note. The dialog's userData first holds its text from
 * before the progress notes, and later holds the Quit button that the countdown relabels. In demo
 * builds, quitting outside DemoIntro restarts into DemoIntro instead.
 */
using System;
using System.Collections;
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace TORRILIO
{
	public class AppManager : global::NorneFen.AppManager
	{
		private bool mIsDemo;
		public static AppManager instance => global::NorneFen.AppManager.instance as AppManager;

		public static bool isTool => SceneTool.isPlaying || ResourceVisualizer.instance || !Application.isPlaying;
		[DataObservable]
		public bool isDemo
		{
			get => mIsDemo;
			// CheckUpdateData stores the value and notifies observers of "isDemo".
			set => this.CheckUpdateData("isDemo", ref mIsDemo, value);
		}
		public UIDlgCommon quitDialog { get; private set; }

		/// <summary>
		/// True from the moment the quit dialog opens until its close has been requested.
		/// </summary>
		public bool isPlayingQuit => quitDialog && !quitDialog.closeCalled;

		protected override IEnumerator ProcessQuit(float flushTimeout, float minDelay = 0)
		{
			// Only a demo outside the DemoIntro scene is redirected; from DemoIntro, a demo quits
			// like any other build.
			if(!isDemo)
			{
				yield return base.ProcessQuit(flushTimeout, minDelay);
			}
			else
			{
				var activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
				if(activeScene.name == "DemoIntro")
					yield return base.ProcessQuit(flushTimeout, minDelay);
				else
				{
					restartSceneName = "DemoIntro";
					yield return ProcessRestart();
				}
			}
		}

		protected virtual void LateUpdate()
		{
			if(TutorialManager.instance && TutorialManager.instance.isPlayingTutorial)
				return;

			if(Input.GetKeyDown(KeyCode.Escape))
			{
				// Skipped when DialogManager recorded handling Escape at this frame's time, so one
				// press is not used twice.
				if(!DialogManager.instance || DialogManager.instance.escapeProcessedTime != Time.time)
				{
					PlayQuit();
				}
			}
		}

		public void PlayBugReport()
		{
			// Calls made on an AppManager that is not the static instance are forwarded to it.
			if(instance != this)
			{
				instance.PlayBugReport();
			}
			else
			{
				ErrorManager.instance.SendErrorReport(D.selfCharacter);
			}
		}

		public void PlayQuit()
		{
			if(instance != this)
			{
				instance.PlayQuit();
			}
			else if(quitDialog) return;
			else
			{
				// Only reached when no quit dialog is open, so repeated calls never stack dialogs.
				quitDialog = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
				quitDialog.closeWithParent = false;

				quitDialog.title = "Dialog/Quit/Title";
				quitDialog.text = LocalizationManager.instance.Get("Dialog/Quit/Content/Common");
				quitDialog.AddLabelButton("Button/Cancel", true);
				quitDialog.AddLabelButton("Button/OK", true, OnClickQuit);

				SceneManager.instance.RefreshAutoPlayableScenes();
				// The Play Auto choice and its extra text appear only when the player's current
				// scene is a town.
				if(D.selfScene && D.selfScene.sceneOptions.isTown)
				{
					quitDialog.text += global::NorneFen.TextUtility.kNewLine + LocalizationManager.instance.Get("Dialog/Quit/Content/Town");
					quitDialog.AddLabelButton("Button/PlayAuto", false, OnClickPlayAuto);
				}
			}
		}

		public void OnClickQuit(DialogBase dlg, object arg)
		{
			if(quitDialog)
			{
				quitDialog.CloseDialog();
				// Cleared before quitting so PlayQuit will not treat the closing dialog as still
				// open.
				quitDialog = null;
			}
			StartCoroutine(ProcessQuit(5.0f));
		}

		public void OnClickPlayAuto(DialogBase dlg, object arg)
		{
			// Without a player character there is nothing to hand over, so the click is ignored.
			if(!D.selfCharacter) return;
			if(quitDialog)
			{
				quitDialog.disableButtons = true;
				// The text is saved before the progress line is added, so later status lines
				// replace it instead of piling up.
				quitDialog.userData = quitDialog.text;
				quitDialog.text = quitDialog.text + TextUtility.kNewLine + LocalizationManager.instance.Get("Dialog/Quit/Content/PlayAuto");
			}
			StartCoroutine(ProcessSendPlayAuto());
		}

		IEnumerator ProcessSendPlayAuto()
		{
			SceneManager.instance.RefreshAutoPlayableScenes();

			var popupMessage = UIManager.instance.AddPopupMessage("Message/PrepareAutoPlay");

			// Pending network data is flushed, bounded by restartFlushTimeout, before the scene
			// list is shown.
			yield return NetworkDataContainerExtension.ProcessFlushNetworkData(restartFlushTimeout);

			popupMessage.Stop();

			var dialog = DialogManager.instance.OpenDialog<UIDlgSelectScene>("SelectScene");
			dialog.autoPlayableScenes = true;
			yield return dialog.ProcessSelectScene(false, true);

			var scene = dialog && dialog.selectedDone ? dialog.selectedScene : null;
			// A cancelled selection, or a scene whose portal requirements are not met, closes both
			// dialogs and ends the attempt.
			if(!scene || !scene.portalRequirements.isSatisfied)
			{
				if(dialog && !dialog.closeCalled) dialog.CloseDialog();
				if(quitDialog) quitDialog.CloseDialog();
				quitDialog = null;
				yield break;
			}

			if(dialog && !dialog.closeCalled) dialog.CloseDialog();

			if(AppManager.debugMode) LogMon.Log("AppManager.ProcessSendPlayAuto() : Scene (" + scene.templateName + ")");
			// MinValue stands for an inactive PK timer, both in the logs and in the request.
			var pkTimerEnd = D.selfCharacter.pkTimer.isActive ? D.selfCharacter.pkTimer.endUtcTime : DateTime.MinValue;
			// The cast keeps only the low 32 bits of the tick count, so the seed may be negative.
			var simulationSeed = (int)Clock.UtcNow.Ticks;
			// Requirements are consumed before the simulation. The log that follows then records
			// bag and ticket counts after that.
			scene.portalRequirements.Consume(D.selfCharacter);
			D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "AutoPlay.Send", string.Empty,
				"HuntingBag", D.selfCharacter.huntingBag.occupiedSlots.ToString(),
				"EntranceTicket", D.selfCharacter.entranceTicketTimer.chargeCount.ToString(),
				"PKTimerEnd", pkTimerEnd.ToString(),
				"SimulationSeed", simulationSeed.ToString())
				.AddLogValues(scene, "Scene")
				.AddLogValues(D.selfCharacter, "Character");

			DialogManager.instance.StartWaiting("SendAutoRequest", 0.0f);

			yield return null;

			D.selfCharacter.loginUser.readOnly = true;

			// Iterators cannot take out parameters, so the simulation writes its result into this
			// one-element array.
			var simulationResult = new SimulationResult[1] { new SimulationResult() };
			yield return AutoManager.instance.ProcessSimulate(D.selfCharacter, scene, Clock.UtcNow, 0.0f, simulationSeed, 0.1f, true, simulationResult);

			if(quitDialog)
			{
				// The saved original text plus the "sending" line replaces the earlier progress
				// text.
				quitDialog.text = quitDialog.userData as string + TextUtility.kNewLine + LocalizationManager.instance.Get("Dialog/Quit/Content/SendingAuto");
			}

			SystemLogRequest.Send2(D.selfCharacter.instanceId, NetworkSystemLogLevel.Information, "AutoPlay.Send.Simulation", string.Empty,
				"Scene.TemplateName", scene._templateName,
				"EndReason", simulationResult[0].endReason,
				"HuntingBag", simulationResult[0].huntingBag.ToString(),
				"MonsterCount", simulationResult[0].monsterCount.ToString(),
				"HPPotion", simulationResult[0].hpPotionDelta.ToString(),
				"MPPotion", simulationResult[0].mpPotionDelta.ToString(),
				"EXP", simulationResult[0].deltaEXP.ToString(),
				"Elapsed", simulationResult[0].elapsedMSeconds.ToString(),
				"SimulationTime", simulationResult[0].simulationTime.ToString(),
				"EntranceTicket", D.selfCharacter.entranceTicketTimer.chargeCount.ToString(),
				"PKTimerEnd", pkTimerEnd.ToString(),
				"SimulationSeed", simulationSeed.ToString());

			yield return null;

			// The same seed and simulation time that were logged are sent to the server.
			UpdateAutoRequest.Send(D.selfCharacter.userId, D.selfCharacter.instanceId, D.selfCharacter.templateId, scene.templateId,
				D.selfCharacter.pkTimer.isActive ? D.selfCharacter.pkTimer.endUtcTime : DateTime.MinValue,
				simulationSeed, simulationResult[0].simulationTime, OnResponseAutoPlay);
		}

		void OnResponseAutoPlay(RequestPacket request, ResponsePacket response)
		{
			// The waiting indicator is always ended first, whatever the error code.
			DialogManager.instance.EndWaiting("SendAutoRequest");

			if(response.errorCode == NetworkErrorCode.OK)
			{
				if(quitDialog)
				{
					if(quitDialog.objectClose) quitDialog.objectClose.SetActive(false);
					quitDialog.text = "Dialog/Quit/Content/SuccessAuto";
					quitDialog.closeOnEscape = false;
					quitDialog.ClearButtons();
					// userData now holds the Quit button instead of the saved text, and
					// ProcessDelayedQuit reads it from there.
					quitDialog.userData = quitDialog.AddLabelButton("Button/Quit", false, OnClickQuitDelay);
					StartCoroutine(ProcessDelayedQuit(5.0f));
				}
				else
				{
					if(quitDialog)
					{
						quitDialog.CloseDialog();
					}
					quitDialog = null;
					StartCoroutine(ProcessQuit(1.0f));
				}
			}
			else if(quitDialog)
			{
				// On failure the buttons work again and the text becomes the original plus a
				// failure line.
				quitDialog.disableButtons = false;
				quitDialog.text = quitDialog.userData as string + TextUtility.kNewLine + LocalizationManager.instance.Get("Dialog/Quit/Content/FailedAuto");
			}
		}

		public void OnClickQuitDelay(DialogBase dlg, object arg)
		{
			// Quits right away without waiting for the countdown.
			StartCoroutine(ProcessQuit(1.0f));
		}

		/// <summary>
		/// Suppresses the framework's quitting dialog and starts ProcessQuit alongside, using
		/// minDelay as both timeout and minimum delay. It counts down the Quit button label.
		/// Closing the quit dialog during the countdown calls Application.Quit. Afterwards the flag
		/// is restored and the dialog is closed.
		/// </summary>
		protected IEnumerator ProcessDelayedQuit(float minDelay)
		{
			DialogManager.instance.EndWaiting(string.Empty);

			var useQuittingDialog = DialogManager.instance.useQuittingDialog;
			DialogManager.instance.useQuittingDialog = false;
			if(DialogManager.instance.quittingDialogInstance)
			{
				DialogManager.instance.quittingDialogInstance.CloseDialog();
			}

			StartCoroutine(ProcessQuit(minDelay, minDelay));

			if(quitDialog)
			{
				quitDialog.onCloseDialog.Add(OnConfirmQuitApp);
			}
			DialogButton button = quitDialog ? quitDialog.userData as DialogButton : null;
			var delay = minDelay;
			while(delay > 0.0f)
			{
				// With delay 4.2, the label shows "Quit" and a 4200 ms span formatted by
				// TimerManager.
				if(button && button.text) button.text.text = LocalizationManager.instance.Get("Button/Quit") + " (" + TimerManager.instance.ToString(new TimeSpan(0, 0, 0, 0, (int)(delay * 1000.0f))) + ")";
				yield return null;
				// Unscaled time keeps the countdown in real seconds even when the time scale
				// changes.
				delay -= Time.unscaledDeltaTime;
			}
			if(DialogManager.instance) DialogManager.instance.useQuittingDialog = useQuittingDialog;

			if(quitDialog)
			{
				// The handler is removed first, so this closing does not call Application.Quit
				// itself.
				quitDialog.onCloseDialog.Remove(OnConfirmQuitApp);
				quitDialog.CloseDialog();
			}
			quitDialog = null;
		}

		void OnConfirmQuitApp(DialogBase dlg)
		{
			Application.Quit();
		}
	}
}
