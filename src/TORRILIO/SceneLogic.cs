/*
 * Drives the start of a game scene through coroutine steps: wait for login, create or load the
 * self player and character, and replay offline auto-play results once per app run. It then loads
 * a scene, prepares the character, and asks for a valid name. The steps share global state through
 * D (self player, character, controller, actor, scene) and the static mFirstLoading flag.
 * ProcessInit and ProcessPrePlay read D.selfCharacter without null checks, so they rely on the
 * self character that ProcessLoad creates. Subclasses override the virtual steps to add their own
 * loading.
 */
using NorneFen;
using NorneFen.Analytics;
using NorneFen.GDK;
using NorneFen.Logic;
using NorneFen.Mail;
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TORRILIO
{
  /// <summary>
  /// Scene start logic whose status machine stays in Play once it gets there; inspector fields pick
  /// the new character template, an optional fixed scene, and whether the self character is hidden.
  /// </summary>
  public class SceneLogic : LogicStatusBase<SceneLogicStatus>
  {
    public bool testUnCommitPKEvent;
    [Localization]
    public string initialCharacterName;
    /// <summary>
    /// When true, ProcessInit asks MailManager to refresh the self character's mailbox.
    /// </summary>
    public bool refreshMailBox = true;
    /// <summary>
    /// Template id as text; it is parsed with new Guid when a new character is created, so it must
    /// hold a valid GUID string or creation throws.
    /// </summary>
    [Template(typeof(Character))]
    public string defaultCharacter;
    /// <summary>
    /// When set, ProcessLoad tries this scene before the character's saved scene and the default
    /// scene.
    /// </summary>
    [Template(typeof(Scene))]
    public Scene sceneToLoad;
    /// <summary>
    /// When true, ProcessInit moves the self actor to hideLayer, hides it from the UI and skips the
    /// position check.
    /// </summary>
    public bool hideCharacter;
    [Layer]
    public int hideLayer;

    public static SceneLogic instance
    {
      get
      {
        return LogicStatusBase<SceneLogicStatus>.instance as SceneLogic;
      }
    }

    // Events
    protected virtual void OnCreatedSelfPlayer(Player player)
    {
    }

    // Logic status
    public override bool IsSameStatus(SceneLogicStatus status1, SceneLogicStatus status2)
    {
      return status1 == status2;
    }

    protected override void Awake()
    {
      base.Awake();
    }

    protected override void Start()
    {
      base.Start();
      // Starts the status sequence as soon as the component starts.
      EnterLogic();
    }

    public override SceneLogicStatus GetNextStatus(SceneLogicStatus status)
    {
      // Play returns itself, so once the logic reaches Play it stays there; every other status
      // advances as the base class decides.
      switch (status)
      {
        case SceneLogicStatus.Play:
          return status;
        default:
          return base.GetNextStatus(status);
      }
    }

    // Process
    protected virtual IEnumerator ProcessSelectCharacter(Player player)
    {
      // Default choice is the first character, so the list must not be empty;
      // ProcessCreateSelfPlayer adds a character before calling this.
      player.SelectCharacter(player.characterList[0].instanceId);
      yield break;
    }

    private IEnumerator ProcessCreateSelfPlayer()
    {
      // Without a login the coroutine ends and leaves D.selfController unset, which ProcessLoad
      // then reports as a failure.
      if (!LoginManager.instance.isLoggedIn)
        yield break;

      // Refuses to build a second self player if one already exists in D.
      if (D.selfPlayer)
      {
        LogMon.LogError("SceneLogic.ProcessCreateSelfPlayer () error : already created selfPlayer (" + D.selfPlayer.playerName + ") !!!");
        yield break;
      }

      // Reuses a self player already registered with PlayerManager; otherwise registers a new one
      // with an empty id.
      var player = PlayerManager.instance.selfPlayer as Player;
      if (!player)
      {
        player = PlayerManager.instance.AddSelfPlayer<Player>(Guid.Empty);
      }

      // Player data must be set up before the character list is read below.
      yield return player.ProcessSetupPlayer();

      DataProxy.instance.AddLoadingLog("Message/LoadingCharacter");

      Character selfCharacter = null;
      var newCharacter = false;

      OnCreatedSelfPlayer(player);

      // Only the first character is used; if the list is empty or its first entry is not a
      // Character, a new character is built.
      if (player.characterList.Count > 0)
        selfCharacter = player.characterList[0] as Character;

      if (!selfCharacter)
      {
        var characterId = Guid.NewGuid();
        LogMon.Log("SceneLogic.ProcessCreateSelfPlayer () : Create New Character (" + characterId.ToString() + ") !!!");

        newCharacter = true;
        // The GUID for the template comes from defaultCharacter, and the new character starts with
        // an empty name.
        selfCharacter = CharacterManager.instance.CreatePlayerInstance(new Guid(defaultCharacter), characterId);
        selfCharacter.characterName = String.Empty;
        player.AddCharacter(selfCharacter, false, true);

        // A new character starts at level 1 with full points, placed in its respawn scene, and
        // both the character and the player are marked dirty.
        selfCharacter.levelContainer.Level = 1;
        selfCharacter.pointContainer.UpdateValues(false);
        selfCharacter.pointContainer.SetFull();
        selfCharacter.actor.sceneId = new Guid(selfCharacter.respawnScene);

        selfCharacter.MakeDirty();
        player.MakeDirty();
      }
      else
      {
        LogMon.Log("SceneLogic.ProcessCreateSelfPlayer () : Loaded Character (" + selfCharacter.instanceId + ") !!!");
      }

      yield return ProcessSelectCharacter(player);

      // The character actually selected replaces the one found or created above, since an override
      // of ProcessSelectCharacter may pick a different one.
      if (player.currentCharacter as Character)
        selfCharacter = player.currentCharacter as Character;

      // ProcessLoad treats a set D.selfController as proof that creation succeeded.
      D.selfController = selfCharacter.GetComponent<PlayerController>();
      D.selfController.player = player;

      // Waits for the character's data to load before validating scene data and checking the
      // equipped pet.
      while (D.selfCharacter.IsLoadingData())
        yield return null;

      if (D.selfCharacter.sceneData.networkDataStatus.isLoaded)
        D.selfCharacter.sceneData.Validate();

      // An equipped pet without its instance is logged, then waited on until the instance appears
      // or the item is gone; there is no timeout.
      var petItem = D.selfCharacter.itemEquipments.GetItem(EquipSlot.Pet) as ItemPet;
      if (petItem)
      {
        if (!petItem.isSetup || !petItem.petInstance)
        {
          LogMon.LogError("SceneLogic.ProcessCreateSelcPlayer() error : Character(" + D.selfCharacter.debugInfo + "), Item(" + petItem.debugInfo + "), IsLoadingNetworkData(" + petItem.IsLoadingNetworkData() + ") !!!");
          while (petItem && !petItem.petInstance)
            yield return null;
        }
      }

      DataProxy.instance.AddLoadingLog("Message/LoadedCharacter", false);

      // Setup runs only once data and pet are ready; default items are added only to a brand-new
      // character.
      selfCharacter.SetupCharacter();

      if (newCharacter)
      {
        selfCharacter.SetupDefaultItems();
        selfCharacter.MakeDirtySubData();
      }
    }

    private void TestUnCommitPKEvent()
    {
      D.selfCharacter.combatHistory.AddPKEvent(D.selfCharacter, SceneManager.instance.GetTemplate(D.selfCharacter.lastDungeon) as Scene, Clock.UtcNow);
    }

    protected virtual IEnumerator ProcessLoad()
    {
      // Opens the ReadyScene loading screen; OnEnterPrePlay closes it under the same key.
      DialogManager.instance.StartLoadingScene("ReadyScene");

      // Polls each frame until logged in, with no timeout.
      while (!LoginManager.instance.isLoggedIn)
        yield return null;

      // Sent to analytics as 1 when this pass created the self player, else 0.
      var playerCreated = false;
      if (!D.selfController)
      {
        playerCreated = true;
        yield return ProcessCreateSelfPlayer();

        if (!D.selfController)
        {
          LogMon.LogError("SceneLogic.ProcessLoad () error : ProcessCreateSelfPlayer () failed !!!");
          yield break;
        }
      }

      // mFirstLoading is static, so the backup, the PK commit, the auto-play replay and the rank
      // refresh happen once per app run, not once per scene.
      if (mFirstLoading)
      {
        mFirstLoading = false;
        D.selfCharacter.BackupSubDataWithSystemLog();
        D.selfCharacter.combatHistory.CommitPKingEvent(false);

        yield return ProcessPlayAuto();
        GoldRankManager.instance.RefreshRank(true);
      }

      var character = D.selfCharacter;
      DataProxy.instance.AddLoadingLog("Message/LoadingScene", true, false);
      // Any scene load already under way must finish before the loaded scene is read.
      while (SceneManager.instance.isLoadingScene)
        yield return null;

      // Fallback order: the loaded scene, then sceneToLoad, then the character's saved scene id,
      // then the default scene. For example, with nothing loaded, no sceneToLoad and an empty
      // sceneId, only the default scene is tried.
      var scene = SceneManager.instance.loadedScene as Scene;
      if (!scene && sceneToLoad)
      {
        LogMon.Log("SceneLogic.ProcessLoad () : Load Scene (" + sceneToLoad.templateName + ") !!!");
        SceneManager.instance.LoadSceneAsync(sceneToLoad.templateId, true);
        while (SceneManager.instance.isLoadingScene)
          yield return null;

        scene = SceneManager.instance.GetLoadedScene(sceneToLoad.templateId) as Scene;
      }

      if (!scene && character.actor.sceneId != Guid.Empty)
      {
        LogMon.Log("SceneLogic.ProcessLoad () : Load Character Scene (" + character.actor.sceneId.ToString() + ") !!!");
        SceneManager.instance.LoadSceneAsync(character.actor.sceneId);
        while (SceneManager.instance.isLoadingScene)
          yield return null;

        scene = SceneManager.instance.GetLoadedScene(character.actor.sceneId) as Scene;
      }

      if (!scene)
      {
        LogMon.Log("SceneLogic.ProcessLoad () : Load Default Scene (" + SceneManager.instance.defaultScene + ") !!!");
        SceneManager.instance.LoadDefaultSceneAsync();
        while (SceneManager.instance.isLoadingScene)
          yield return null;

        // defaultScene is parsed as a GUID string here; new Guid throws if it is not one.
        scene = SceneManager.instance.GetLoadedScene(new Guid(SceneManager.instance.defaultScene)) as Scene;
      }

      // On failure the coroutine ends with D.selfActor.scene unassigned.
      if (!scene)
      {
        LogMon.LogError("GameLogic.ProcessInit () error : SceneManager.LoadDefaultScene() failed !!!");
        yield break;
      }

      // In towns the character is placed at the local origin instead of its saved position.
      if (scene.sceneOptions.isTown)
        character.rootTransform.localPosition = Vector3.zero;

      DataProxy.instance.AddLoadingLog("Message/LoadedScene", false, false);

      if (AnalyticsManager.instance)
        AnalyticsManager.instance.LogEvent("LoadScene", scene._templateName, scene._templateName, playerCreated ? 1 : 0);

      // The actor joins the scene only after every load step above has succeeded.
      D.selfActor.scene = scene;
    }

    protected virtual IEnumerator ProcessPlayAuto()
    {
      // Auto-play results are not replayed inside an arena.
      if (D.selfScene && D.selfScene.sceneOptions.isArena)
        yield break;

      var character = D.selfCharacter;
      var processedAuto = false;
      var autoStartTime = DateTime.MinValue;
      Scene autoScene = null;

      DataProxy.instance.AddLoadingLog("Message/LoadingAuto", true, false);
      // Each round sends a request and waits for its reply, stopping once a reply comes back OK.
      // After a failed reply it waits for connection and login, then sends again. An OK reply that
      // fails a later check still counts as processed and ends the loop.
      while (true)
      {
        // Set before sending, so a reply delivered during Send itself still clears it.
        mWaitAutoResponse = true;

        AutoResultRequest.Send(character.userId, character.instanceId, (request, response) =>
          {
            mWaitAutoResponse = false;
            if (response.errorCode != NetworkErrorCode.OK)
              return;

            processedAuto = true;

            var autoData = response.packetData as AutoResultResponse;
            // The start time is the registration time when the server did not auto-play, else the
            // last update time; MinValue means there is nothing to replay.
            autoStartTime = DateTime.MinValue;
            if (!autoData.IsAutoPlayed)
            {
              autoStartTime = autoData.RegisterTime;
            }
            else
            {
              if (autoData.LastUpdatedTime == DateTime.MinValue)
                LogMon.LogError("SceneLogic.ProcessPlayAuto() error : LastUpdatedTime is invalid auto character (" + autoData.UserId + "." + autoData.CharacterId + ") !!!");

              autoStartTime = autoData.LastUpdatedTime;
            }

            if (autoStartTime == DateTime.MinValue)
            {
              if (AppManager.debugMode)
                LogMon.Log("SceneLogic.ProcessPlayAuto() : No AutoPlay");

              if (D.selfCharacter)
                D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "AutoPlay.Result.None");

              return;
            }

            var autoCharacter = CharacterManager.instance.GetInstance(autoData.CharacterId) as Character;
            if (!autoCharacter)
            {
              LogMon.LogError("SceneLogic.ProcessPlayAuto() error : can't find auto character (" + autoData.UserId + "." + autoData.CharacterId + ") !!!");
              return;
            }

            if (autoCharacter != character)
            {
              LogMon.LogError("SceneLogic.ProcessPlayAuto() error : auto character (" + autoCharacter.debugInfo + " is not match to requested character (" + character.debugInfo + ") !!!");
              return;
            }

            autoScene = SceneManager.instance.GetTemplate(autoData.SceneId) as Scene;
            if (!autoScene)
            {
              LogMon.LogError("SceneLogic.ProcessPlayAuto() error : can't find auto scene (" + autoData.SceneId + "), character (" + autoCharacter.debugInfo + ") !!!");
              return;
            }

            if (autoCharacter.userId != autoData.UserId)
            {
              LogMon.LogError("SceneLogic.ProcessPlayAuto() error : auto character (" + autoCharacter.debugInfo + ") userId not match (" + autoData.UserId + " != " + autoCharacter.userId + ") !!!");
              return;
            }

            var goldMailDelay = Clock.UtcNow - autoData.LastUpdatedTime;
            long elapsedMSeconds = 0L;

            if (autoCharacter.useSystemLog)
              autoCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "AutoPlay.Result", string.Empty,
                 "EntranceTicket", autoCharacter.entranceTicketTimer.chargeCount.ToString(),
                 "AutoStartTime", autoStartTime.ToString(),
                 "IsAutoPlayed", autoData.IsAutoPlayed.ToString())
                 .AddLogValues(autoScene, "Scene")
                 ;

            autoCharacter.playerController.isAutoPlaying = true;
            // A SimulatedTime of 0 skips simulation and leaves the remaining time at 0. Otherwise
            // Simulate returns the time left and sets elapsedMSeconds.
            var autoRemainTime = autoData.SimulatedTime == 0f ? 0f : AutoManager.instance.Simulate(autoCharacter, autoScene, autoStartTime, autoData.SimulatedTime, autoData.SimulationSeed, ref elapsedMSeconds, false);

            // A combat is replayed only if the reply names an opponent with id, template and name;
            // the opponent is built here as a fresh instance at the given level.
            if (autoData.CombatResult != CombatResult.None && autoData.OtherCharacterId != Guid.Empty && autoData.OtherCharacterTemplate != Guid.Empty && !string.IsNullOrEmpty(autoData.OtherCharacterName))
            {
              var otherCharacter = CharacterManager.instance.CreateInstance(autoData.OtherCharacterTemplate, autoData.OtherCharacterId) as Character;
              if (otherCharacter)
              {
                otherCharacter.characterName = autoData.OtherCharacterName;
                otherCharacter.levelContainer.Level = autoData.OtherCharacterLevel;
                AutoManager.instance.SimulateCombat(autoCharacter, autoData.CombatResult, otherCharacter, autoData.OtherCharacterKillCount, autoScene, autoStartTime, autoRemainTime);
              }
            }

            return;
          });

        while (mWaitAutoResponse)
          yield return null;

        if (processedAuto)
          break;

        while (!NetworkManager.instance.isConnected || !LoginManager.instance.isLoggedIn)
          yield return null;

        DataProxy.instance.AddLoadingLog("Message/LoadingAuto", true, false);
      }
      DataProxy.instance.AddLoadingLog("Message/LoadedAuto", false);

      // Rewards are shown only when the reply set both a start time and an auto scene.
      if (autoStartTime != DateTime.MinValue && autoScene)
        AutoManager.instance.ShowRewardItems(autoStartTime, autoScene);
    }

    protected virtual IEnumerator ProcessInit()
    {
      // A character at 0 HP is respawned first.
      if (D.selfCharacter && D.selfCharacter.pointContainer.HP == 0f)
        D.selfController.Respawn();

      if (D.selfCharacter && refreshMailBox)
        MailManager.instance.RefreshMailBox(D.selfCharacter);

      if (D.selfPlayer && SNSManager.instance)
        SNSManager.instance.RefreshSNSFriendList(D.selfPlayer.userId);

      if (hideCharacter)
      {
        D.selfCharacter.actor.transform.SetLayer(hideLayer);
        D.selfCharacter.actor.isVisibleUi = false;
      }
      else
      {
        D.selfCharacter.actor.transform.SetLayer(D.selfCharacter.gameObject.layer);
        D.selfCharacter.actor.isVisibleUi = true;

        // The pooled result starts false, so a check that never sets it counts as unreachable; its
        // value is copied before the result goes back to the pool.
        var result = ObjectPoolManager.New<IsReachableResult>(int.MaxValue);
        result.isReachable = false;
        yield return D.selfCharacter.ProcessIsValidPosition(result);

        var isReachable = result.isReachable;
        ObjectPoolManager.Return<IsReachableResult>(result);
        if (!isReachable)
        {
          LogMon.LogWarning("SceneLogic.ProcessInit() warning : self character position(" + D.selfCharacter.position.ToString() + ") is not valid, move to new position !!!");
          // An unreachable position is corrected through the path mover.
          D.selfCharacter.pathMover.ValidatePosition(5f);
        }
      }

      yield break;
    }

    protected virtual void OnEnterPrePlay()
    {
      DataProxy.instance.AddLoadingLog("Message/ReadyScene", true, false);
      // Closes the loading screen that ProcessLoad opened under the same ReadyScene key.
      DialogManager.instance.EndLoadingScene("ReadyScene");
    }

    protected virtual IEnumerator ProcessPrePlay()
    {
      // Repeats the rename until the name is valid, and each round waits until the character is
      // neither dirty nor saving. In demo builds the name is accepted after one round.
      while (!D.selfCharacter.isValidName)
      {
        yield return CharacterManager.instance.ProcessChangeCharacterName(D.selfCharacter, false);
        DialogManager.instance.StartWaiting("ChangeCharacterName", 0f);
        while (D.selfCharacter.IsDirty() || D.selfCharacter.networkDataStatus.isSavingData)
          yield return null;
        DialogManager.instance.EndWaiting("ChangeCharacterName");

        if (AppManager.instance.isDemo)
          D.selfCharacter.isValidName = true;
      }
    }

    protected virtual void OnEnterPlay()
    {
      CharacterManager.instance.PlayGame();
    }

    /// <summary>
    /// Static, so it is shared by every SceneLogic instance and subclass and flips to false only
    /// once per run.
    /// </summary>
    private static bool mFirstLoading = true;
    /// <summary>
    /// True from sending the auto-play request until its reply callback runs.
    /// </summary>
    private bool mWaitAutoResponse;
  }
}
