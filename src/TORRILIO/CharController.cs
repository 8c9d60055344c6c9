/*
 * Lets a character act in the game on top of the GDK base controller: it keeps a current target
 * actor and a lock flag, starts and stops an attached AI instance, queues attack skills, and turns
 * move, attack, skill and teleport requests into actions on the actor. Changing the target always
 * empties the attack-skill queue and ends any lock, so targeting, skill queueing and attacking
 * share that state. Action callbacks chain behaviour: a finished skill resumes the attack, and a
 * teleport stops the AI and then either rechecks it or removes a non-self character. Status, scene
 * and inventory events of the attached character are subscribed in OnChangeCharacter and moved
 * when the character changes. A coroutine gathers nearby characters, optionally path-finds to
 * each, and sorts pooled results by priority, distance and path cost.
 */
using NorneFen;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using NorneFen.Network;
using NorneFen.GDK;

namespace TORRILIO
{
    /// <summary>
    /// Unity component listed in the Add Component menu under TORRILIO; it also serves the map
    /// system through IMapObject.
    /// </summary>
    [AddComponentMenu("TORRILIO/CharController")]
    public class CharController : NorneFen.GDK.CharController, NorneFen.GDK.IMapObject
    {
        /// <summary>
        /// Serialized icon prefab returned by the virtual mapIconPrefab property, which subclasses
        /// may override.
        /// </summary>
        public NorneFen.GDK.MapIcon _mapIconPrefab;

        /// <summary>
        /// If left unassigned, Awake fills it with an AIInstance found on the same GameObject.
        /// </summary>
        [NorneFen.ComponentSelector(typeof(AIInstance))]
        public AIInstance aiInstance;

        /// <summary>
        /// Current target; it is changed only through the targetActor setter, so the targeter
        /// registration on the target stays in step with it.
        /// </summary>
        private CharacterActor mTargetActor;
        private bool mTargetLockced;

        /// <summary>
        /// Per-map info for IMapObject, exposed through mapInfoDict; ClearMapInfo is called on it
        /// in OnDestroy and OnReturnToCache.
        /// </summary>
        private Dictionary<NorneFen.GDK.Map, NorneFen.GDK.MapObjectInfo> mMapInfoDict = new Dictionary<NorneFen.GDK.Map, NorneFen.GDK.MapObjectInfo>();
        public Dictionary<NorneFen.GDK.Map, NorneFen.GDK.MapObjectInfo> mapInfoDict { get { return mMapInfoDict; } }

        /// <summary>
        /// List form of the map info, exposed through mapInfoList.
        /// </summary>
        private List<NorneFen.GDK.MapObjectInfo> mMapInfoList = new List<NorneFen.GDK.MapObjectInfo>();
        public List<NorneFen.GDK.MapObjectInfo> mapInfoList { get { return mMapInfoList; } }

        public virtual NorneFen.GDK.MapIcon mapIconPrefab { get { return _mapIconPrefab; } }
        /// <summary>
        /// Both map flags default to false here; subclasses can override them.
        /// </summary>
        public virtual bool isMapPivot { get { return false; } }
        public virtual bool rotateMapObject { get { return false; } }

        /// <summary>
        /// Empty map hooks for subclasses.
        /// </summary>
        public virtual void OnAddedMap(NorneFen.GDK.Map map)
        {
        }

        public virtual void OnRemovedMap(NorneFen.GDK.Map map)
        {
        }

        /// <summary>
        /// Hides the base property with the TORRILIO Character type; the getter yields null when
        /// the base character is not a TORRILIO Character.
        /// </summary>
        public new Character character
        {
            get
            {
                return base.character as Character;
            }
            set
            {
                base.character = value;
            }
        }

        /// <summary>
        /// Read-only typed view of the base actor; null when the base actor is not a
        /// CharacterActor.
        /// </summary>
        public new CharacterActor actor
        {
            get
            {
                return base.actor as CharacterActor;
            }
        }

        /// <summary>
        /// Set true by PlayGame and false by StopGame and OnReturnToCache.
        /// </summary>
        public bool isPlayingGame { get; private set; }
        /// <summary>
        /// Set by PlayAi and cleared by StopAi(true); CheckPlayAi starts the AI only while it is
        /// true.
        /// </summary>
        public bool isEnabledAi { get; private set; }
        /// <summary>
        /// Null when there is no actor.
        /// </summary>
        public virtual Scene combatScene { get { return actor ? actor.scene : null; } }

        /// <summary>
        /// Raised with the previous target after every real target change, after the
        /// OnChangeTargetActor hook runs.
        /// </summary>
        public EventDelegates1<CharacterActor> onChangeTargetActor = new EventDelegates1<CharacterActor>();

        [DataObservable]
        public CharacterActor targetActor
        {
            get
            {
                return mTargetActor;
            }
            set
            {
                // Assigning the same target or this controller's own actor does nothing, so the
                // current target stays as it was.
                if ((mTargetActor == value) || (value == actor))
                {
                    return;
                }

                // Every real change, including to null, empties the queued attack skills, so a
                // skill queued for the old target is not popped by AttackActor against the new
                // one.
                ClearAttackSkills();
                var preTarget = this.mTargetActor;
                this.mTargetActor = value;

                // The old target is told to drop this controller before the new one registers it,
                // so only one actor lists this controller as a targeter.
                if (preTarget)
                {
                    preTarget.RemoveTargeter(this);
                }

                if (this.mTargetActor)
                {
                    mTargetActor.AddTargeter(this);
                }

                // A new target always starts unlocked; this runs after the assignment, so the
                // targetLocked setter already sees the new value.
                if (targetLocked)
                {
                    targetLocked = false;
                }

                // Hook first, then the public event; both receive the previous target.
                OnChangeTargetActor(preTarget);

                onChangeTargetActor.Invoke(preTarget);

                // Debug-only warning for the local self character when it switches away from a
                // target it could still attack.
                if (AppManager.debugMode && D.selfCharacter == character && mTargetActor && preTarget && character.IsAttackable(preTarget, true, true, true))
                {
                    LogMon.LogWarning(StringBuilderExtensions.Concat("CharController.set_targetActor : Character(", character.characterName, "), Old(", preTarget ? preTarget.character.templateName : string.Empty, " : ", preTarget ? preTarget.character.status.ToString() : "None",
                        ") -> New(", mTargetActor ? mTargetActor.character.templateName : string.Empty, "), CurrentAction(", actor.currentActionType.ToString(), "), PreviousAction(", actor.previousAction, ")"), null);
                }
            }
        }

        [DataObservable]
        public bool targetLocked
        {
            get
            {
                return mTargetLockced;
            }
            set
            {
                // A lock cannot exist without a target: any value is forced to false while
                // targetActor is null or destroyed.
                if (!targetActor)
                {
                    value = false;
                }

                // Stores the value in the backing field through CheckUpdateData under the name
                // "targetLocked".
                this.CheckUpdateData("targetLocked", ref mTargetLockced, value);
            }
        }

        [DataObservable]
        public bool hasTargetActor
        {
            get
            {
                // Uses Unity's implicit bool conversion, so a destroyed target counts as none.
                return targetActor;
            }
        }

        /// <summary>
        /// Always true here; subclasses can override it.
        /// </summary>
        public virtual bool isMovable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Empty hooks for subclasses; the inventory ones are subscribed to the character's
        /// inventory in OnChangeCharacter.
        /// </summary>
        protected virtual void OnChangeTargetActor(CharacterActor oldTarget)
        {
        }

        protected virtual void OnChangeInventoryItem(NorneFen.GDK.ItemBag itemBag, int index, NorneFen.GDK.Item item)
        {
        }

        protected virtual void OnChangeInventoryItemCount(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item item, int deltaCount)
        {
        }

        protected virtual void OnStopChase(CharacterActor target)
        {
        }

        protected virtual void OnRemoveAggro(Character enemy)
        {
        }

        protected virtual void OnPlayGame()
        {
        }

        protected virtual void OnStopGame()
        {
        }

        protected virtual void OnCounterAttack(CharacterActor attacker)
        {
        }

        /// <summary>
        /// Default reaction to damage, reached through _Damaged: counter-attack the attacker's
        /// actor when there is an attacker.
        /// </summary>
        protected virtual void OnDamaged(Character attacker, Damage damage)
        {
            if (attacker)
            {
                CounterAttack(attacker.actor);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Falls back to a sibling component only when nothing was assigned in the inspector.
            if (!aiInstance)
            {
                aiInstance = GetComponent<AIInstance>();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Map info is cleared after the base teardown.
            this.ClearMapInfo();
        }

        protected override void InstantiateFromCache()
        {
            base.InstantiateFromCache();
        }

        /// <summary>
        /// Before the base returns this object to the cache, the AI is disabled, the target is
        /// cleared (which also unregisters this controller and empties the skill queue), the game
        /// flag is reset and the map info is cleared.
        /// </summary>
        protected override void OnReturnToCache()
        {
            StopAi(true);
            targetActor = null;
            isPlayingGame = false;

            this.ClearMapInfo();

            base.OnReturnToCache();
        }

        /// <summary>
        /// Fixed delegate subscribed to actor.onChangeScene, so OnChangeCharacter can add and
        /// remove the same handler while subclasses still override OnChangeScene.
        /// </summary>
        private void _ChangedScene(ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
        {
            OnChangeScene(sceneObject, oldScene);
        }

        protected virtual void OnChangeScene(ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
        {
            // After a scene change the map icon is shown unless the character is dead.
            this.ToggleMapIcon(null, !(character.status == CharacterStatus.Dead));
        }

        protected virtual void OnChangeStatus(Character character, CharacterStatus oldStatus)
        {
            // Only status changes of this controller's own character are handled.
            if (this.character == character)
            {
                this.ToggleMapIcon(null, !(character.status == CharacterStatus.Dead));

                if (character.status == CharacterStatus.Dead)
                {
                    // On death the collider is switched off before the actor dissolves with
                    // argument 2.
                    if (actor.collider)
                    {
                        actor.collider.enabled = false;
                    }
                    actor.Dissolve(2);
                }
            }
        }

        public override void OnExecuteAction(ActionInstanceBase actionInstance)
        {
            // Debug label showing the running action's name.
            if (character.showDebugString)
            {
                character.debugString = "Action (" + actionInstance.action.actionName + ")";
            }

            base.OnExecuteAction(actionInstance);

            var action = actionInstance.action as TORRILIO.Action;
            var targetActor = actionInstance.target as CharacterActor;

            // Starting a teleport disables the AI and drops the target; OnEndAction decides what
            // happens after it.
            if (action.actionType == ActionType.Teleport)
            {
                StopAi(true);
                this.targetActor = null;
            }
        }

        public override void OnEndAction(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            base.OnEndAction(actionInstance);

            var action = actionInstance.action as TORRILIO.Action;
            // When a teleport ends, the self player goes through CheckPlayAi, which plays the AI
            // only if isEnabledAi is true and the character is alive; any other character is
            // removed through CharacterManager with arguments true and 10.
            if (action.actionType == ActionType.Teleport)
            {
                if (character.isSelfPlayer)
                {
                    CheckPlayAi();
                }
                else
                {
                    CharacterManager.instance.RemoveInstance(character, true, 10);
                }
            }
            else if (action.actionType == ActionType.Skill && targetActor && !(actor.hasNextAction) && character.IsAttackable(targetActor, true, true, true))
            {
                // When a skill ends with no next action queued and the target is still attackable,
                // attacking resumes without clearing actions; AttackActor pops any next queued
                // skill first.
                AttackActor(targetActor, false);
            }
        }

        public override void OnExecutedAction(ActionInstanceBase actionInstance)
        {
            // Dead characters gain no aggro.
            if (character.status == CharacterStatus.Dead)
            {
                return;
            }

            // Each attack action whose source has a character adds 2 of aggro time toward that
            // source.
            if (actionInstance.IsAttackAction() && actionInstance.source.character)
            {
                character.AddAggroTime(actionInstance.source as Actor, 2f);
            }
        }

        protected override void OnChangeCharacter(NorneFen.GDK.Character _oldCharacter)
        {
            // The base swaps the character first; the event subscriptions are then moved from the
            // old character to the new one.
            base.OnChangeCharacter(_oldCharacter);

            var oldCharacter = _oldCharacter as TORRILIO.Character;

            // Unsubscribes status, scene and inventory handlers from the old character, touching
            // its actor and inventory only when they exist.
            if (oldCharacter)
            {
                oldCharacter.onChangeStatus.Remove(OnChangeStatus);
                if (oldCharacter.actor)
                {
                    oldCharacter.actor.onChangeScene.Remove(_ChangedScene);
                }

                if (oldCharacter.itemInventory)
                {
                    oldCharacter.itemInventory.onChangeItem.Remove(OnChangeInventoryItem);
                    oldCharacter.itemInventory.onChangeItemCount.Remove(OnChangeInventoryItemCount);
                }
            }

            // Subscribes the same handlers on the new character; the scene handler is added only
            // if the character already has an actor.
            if (character)
            {
                character.onChangeStatus.Add(OnChangeStatus);
                if (character.actor)
                {
                    character.actor.onChangeScene.Add(_ChangedScene);
                }

                if (character.itemInventory)
                {
                    character.itemInventory.onChangeItem.Add(OnChangeInventoryItem);
                    character.itemInventory.onChangeItemCount.Add(OnChangeInventoryItemCount);
                }
            }
        }
        /// <summary>
        /// Called once per dropped item, after its dropper ids are stamped.
        /// </summary>
        protected virtual void OnDropItem(TORRILIO.Item item, Character killer, bool isSimulation)
        {
        }

        /// <summary>
        /// Shared empty list returned by the default SpawnDropItems; every caller gets this same
        /// instance.
        /// </summary>
        private static List<Item> mEmptyItems = new List<Item>();

        /// <summary>
        /// FIFO queue of attack skills without duplicates, filled by QueueAttackSkill and consumed
        /// by AttackActor.
        /// </summary>
        protected List<SkillAttack> mQueuedAttackSkills = new List<SkillAttack>();

        /// <summary>
        /// Items handed out by DropItems and emptied at the end of each call.
        /// </summary>
        protected List<Item> mDropItems = new List<Item>();

        /// <summary>
        /// Simulation means the killer is a player whose playerController is simulating; in that
        /// case the items go straight to the killer instead of being dropped.
        /// </summary>
        public virtual void DropItems(Character killer, float rateScale = 1f, bool updateCombatHistory = true)
        {
            var isSimulation = killer && killer.isPlayer && killer.playerController.isSimulating;

            // Each item is stamped with this character's template and instance ids before the
            // OnDropItem hook.
            for (int i = 0; i < mDropItems.Count; i++)
            {
                var item = mDropItems[i];
                item.dropperTemplateId = character.templateId;
                item.dropperInstanceId = character.instanceId;

                OnDropItem(item, killer, isSimulation);

                // In simulation each item is made pickable, time-stamped and picked up; the second
                // argument is true only for the last item, so with 3 items it is true at index 2.
                // A refused pickup is trashed with a "Simulation.Pickup" record.
                if (killer && killer.isPlayer && isSimulation)
                {
                    item.canPickup = true;
                    item.droppedTime = Time.time;
                    if (!killer.PickupItem(item, i == mDropItems.Count - 1))
                    {
                        item.Trash(killer, ItemStatus.Dropped, NetworkSystemLogLevel.Information, "Simulation.Pickup", string.Empty, new string[]{"Character", killer.debugInfo});
                    }
                }
            }

            // Only non-simulated kills pass the list to character.DropItems; the list is cleared
            // in both cases.
            if (!isSimulation)
            {
                character.DropItems(killer, true, true, mDropItems);
            }
            mDropItems.Clear();
        }

        /// <summary>
        /// Default drops nothing; adding to the returned list would change the shared static
        /// instance.
        /// </summary>
        public virtual List<Item> SpawnDropItems(Character killer, float rateScale, Scene scene = null)
        {
            return mEmptyItems;
        }

        /// <summary>
        /// Sets the game flag, enables and checks the AI, runs the hook, then starts the pet's
        /// controller as well.
        /// </summary>
        public void PlayGame()
        {
            if (character.showDebugString)
            {
                character.debugString = "PlayGame";
            }
            isPlayingGame = true;

            PlayAi();

            OnPlayGame();

            if (character.pet)
            {
                character.pet.controller.PlayGame();
            }
        }
        /// <summary>
        /// Clears the game flag, disables the AI, runs the hook, forcibly clears all actions
        /// including non-cancellable ones, then stops the pet's controller.
        /// </summary>
        public void StopGame()
        {
            if (character.showDebugString)
            {
                character.debugString = "StopGame";
            }
            isPlayingGame = false;
            StopAi(true);

            OnStopGame();
            Stop(true, true);

            if (character.pet)
            {
                character.pet.controller.StopGame();
            }
        }

        /// <summary>
        /// Public entry that forwards to the OnRemoveAggro hook.
        /// </summary>
        public void RemovedAggro(Character enemy)
        {
            OnRemoveAggro(enemy);
        }

        /// <summary>
        /// A null target is ignored; the current target is cleared only if it is the one given, and
        /// the hook runs in both cases.
        /// </summary>
        public void StopChase(CharacterActor target)
        {
            if (!target)
            {
                return;
            }

            if (targetActor == target)
            {
                targetActor = null;
            }

            OnStopChase(target);
        }

        /// <summary>
        /// While the target is locked, only attacks from player characters trigger a
        /// counter-attack.
        /// </summary>
        public void CounterAttack(CharacterActor attacker)
        {
            if (targetLocked && !attacker.character.isPlayer)
            {
                return;
            }

            OnCounterAttack(attacker);
        }

        /// <summary>
        /// Rejection order: pets, actors without a character or marked untargettable, actors
        /// outside a scene, dead characters; in debug each rejection shows a message with argument
        /// 5.
        /// </summary>
        public virtual bool CanBeTarget(Actor actor)
        {
            if (actor.actorType == ActorType.Pet)
            {
                return false;
            }

            if (!actor.character || actor.unTargettable)
            {
                if (actor.debug)
                {
                    actor.PlayGameMessage("unTargettable", 5);
                }
                return false;
            }
            
            if (!actor.scene)
            {
                if (actor.debug)
                {
                    actor.PlayGameMessage("Not in scene", 5);
                }
                return false;
            }

            if (actor.character.status == CharacterStatus.Dead)
            {
                if (actor.debug)
                {
                    actor.PlayGameMessage("Dead", 5);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// With disableAi false the running AI stops but isEnabledAi stays true, so a later
        /// CheckPlayAi can restart it; the target is always cleared.
        /// </summary>
        public virtual void StopAi(bool disableAi = true)
        {
            if (actor.debug)
            {
                LogMon.Log("CharController.StopAi () : " + character.characterName);
            }

            if (disableAi)
            {
                isEnabledAi = false;
            }
            targetActor = null;
            if (aiInstance && aiInstance.isPlaying)
            {
                aiInstance.Stop();
            }
        }

        /// <summary>
        /// Enables the AI and starts it through the same checks as CheckPlayAi.
        /// </summary>
        public void PlayAi()
        {
            isEnabledAi = true;
            CheckPlayAi();
        }

        /// <summary>
        /// Does nothing while the AI is disabled; a dead character disables it instead; otherwise
        /// it plays the AI if it is not already playing.
        /// </summary>
        public virtual void CheckPlayAi()
        {
            if (actor.debug)
            {
                LogMon.Log("CharController.CheckPlayAi () : " + character.characterName);
            }

            if (!isEnabledAi)
            {
                return;
            }

            if (character.status == CharacterStatus.Dead)
            {
                StopAi(true);
                return;
            }

            if (aiInstance && !aiInstance.isPlaying)
            {
                aiInstance.Play();
            }
        }

        /// <summary>
        /// Returns false for an unusable skill or one already queued; otherwise appends it and
        /// returns true.
        /// </summary>
        public bool QueueAttackSkill(SkillAttack skill)
        {
            if (!skill.isUsable)
            {
                return false;
            }

            if (mQueuedAttackSkills.IndexOf(skill) >= 0)
            {
                return false;
            }

            mQueuedAttackSkills.Add(skill);

            return true;
        }

        /// <summary>
        /// Peeks at the oldest queued skill, or pops it when remove is true; returns null on an
        /// empty queue.
        /// </summary>
        public SkillAttack GetNextAttackSkill(bool remove = false)
        {
            if (mQueuedAttackSkills.Count == 0)
            {
                return null;
            }

            var skill = mQueuedAttackSkills[0];
            if (remove)
            {
                mQueuedAttackSkills.RemoveAt(0);
            }
            
            return skill;
        }

        public void ClearAttackSkills()
        {
            mQueuedAttackSkills.Clear();
        }

        public virtual bool IsMovableToward(CharacterActor targetActor)
        {
            return true;
        }

        /// <summary>
        /// Returns the move action now in charge, either the updated current move or a new one, or
        /// null when no move was issued.
        /// </summary>
        public ActionInstanceBase MoveTo(Vector3 position, CharacterActor targetActor = null, bool stoppable = true, bool direction = false, bool forceStop = false)
        {
            if (actor.debug)
            {
                LogMon.Log("CharController.MoveTo() : position - " + position, this);
            }

            ActionInstanceBase result = null;

            // A running move forces a stop, but a running skill never does, even when the caller
            // asked for it.
            forceStop = forceStop || actor.currentActionType == ActionType.Move;
            if (actor.currentActionType == ActionType.Skill)
            {
                forceStop = false;
            }

            // Moving to the current position issues nothing and returns null.
            if (actor && (position != transform.position))
            {
                actor.ClearQueuedActions(false);
                // In direction mode the position is used as a direction; a current directional
                // move is updated in place instead of being replaced.
                if (direction)
                {
                    if (actor.currentActionType == ActionType.Move)
                    {
                        var actionMove = actor.currentAction as ActionInstanceMove;
                        if (actionMove.isDirection)
                        {
                            actionMove.direction = position;
                            actionMove.stoppable = stoppable;
                            return actionMove;
                        }
                    }

                    // Otherwise a new directional move is prepared, flagged and started, replacing
                    // the current actions.
                    result = actor.Prepare(ActionType.Move, targetActor, position);
                    result.stoppable = stoppable;
                    (result as ActionInstanceMove).isDirection = direction;
                    (result as ActionInstanceMove).direction = position;
                    actor.ClearAndExecute(result, forceStop);
                }
                else
                {
                    // In point mode a current point move is retargeted by overwriting its arg.
                    if (actor.currentActionType == ActionType.Move)
                    {
                        var actionMove = actor.currentAction as ActionInstanceMove;
                        if (!actionMove.isDirection)
                        {
                            actionMove.arg = position;
                            actionMove.stoppable = stoppable;
                            return actionMove;
                        }
                    }

                    // ClearAndExecute may return null, so stoppable is set only on a real action.
                    result = actor.ClearAndExecute(ActionType.Move, targetActor, position, forceStop);
                    if (result != null)
                    {
                        result.stoppable = stoppable;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pops the next queued skill and casts it; for an action skill the method returns there,
        /// whether or not CastSkill accepted it, while a non-action skill fires and the basic
        /// attack still follows.
        /// </summary>
        public void AttackActor(Actor target, bool clearAction = true)
        {
            SkillAttack skillAttack = GetNextAttackSkill(true);
            if (skillAttack)
            {
                CastSkill(target, skillAttack, clearAction);
                if (skillAttack.isAction)
                {
                    return;
                }
            }

            // An attack already running on the same target is not restarted.
            if (actor.currentActionType == ActionType.Attack)
            {
                if (actor.currentAction.target == target)
                {
                    return;
                }
            }

            if (actor.debug)
            {
                LogMon.Log("CharController.AttackActor() : target - " + target.name, this);
            }

            // clearAction true replaces the action queue; false goes through Execute instead.
            if (clearAction)
            {
                actor.ClearAndExecute(ActionType.Attack, target);
            }
            else
            {
                actor.Execute(ActionType.Attack, target);
            }
        }

        /// <summary>
        /// Teleport to a named target in the scene; the position starts as
        /// Character.INVALID_POSITION and is replaced once the name is found.
        /// </summary>
        public ActionInstanceBase TeleportTo(System.Guid sceneId, string targetName, bool immediate, bool force, float castingTime = 0f)
        {
            return TeleportTo(sceneId, targetName, Character.INVALID_POSITION, immediate, force, castingTime);
        }

        /// <summary>
        /// Teleport to an explicit position with no target name.
        /// </summary>
        public ActionInstanceBase TeleportTo(System.Guid sceneId, Vector3 targetPosition, bool immediate, bool force, float castingTime)
        {
            return TeleportTo(sceneId, string.Empty, targetPosition, immediate, force, castingTime);
        }

        /// <summary>
        /// Uses the scene's default teleport target name, or an empty name when there is none; a
        /// missing scene template logs an error and returns null.
        /// </summary>
        public ActionInstanceBase TeleportTo(System.Guid sceneId, bool immediate = false, bool force = false, float castingTime = 0f)
        {
            var scene = SceneManager.instance.GetTemplate(sceneId) as TORRILIO.Scene;
            if (!scene)
            {
                LogMon.LogError("CharController.TeleportTo() error : can't find scene (" + sceneId + ") !!!", null);
                return null;
            }

            string targetName = scene.defaultTeleportTarget ? scene.defaultTeleportTarget.objectName : string.Empty;
            return TeleportTo(sceneId, targetName, Character.INVALID_POSITION, immediate, force, castingTime);
        }

        /// <summary>
        /// Core teleport: a target name found in the scene overrides targetPosition; otherwise the
        /// given position, possibly INVALID_POSITION, is used.
        /// </summary>
        protected virtual ActionInstanceBase TeleportTo(System.Guid sceneId, string targetName, Vector3 targetPosition, bool immediate, bool force, float castingTime)
        {
            if (actor.debug)
            {
                LogMon.Log("PlayerController.TeleportTo() : scene (" + sceneId + "), target (" + (!string.IsNullOrEmpty(targetName) ? targetName : string.Empty) + "), position (" + targetPosition + ")", this);
            }

            var scene = SceneManager.instance.GetTemplate(sceneId) as TORRILIO.Scene;
            if (!scene)
            {
                LogMon.LogError("CharController.TeleportTo() error : can't find scene (" + sceneId + ") !!!", null);
                return null;
            }

            if (!string.IsNullOrEmpty(targetName))
            {
                var soTarget = scene.GetSceneObject<NorneFen.GDK.SOTeleportTarget>(targetName);
                if (soTarget != null)
                {
                    targetPosition = soTarget.targetPosition;
                }
            }

            // The teleport can be neither cancelled nor stopped once issued.
            var action = actor.Prepare(ActionType.Teleport, null, null) as ActionInstanceTeleport;
            action.cancellable = false;
            action.stoppable = false;

            action.sceneId = sceneId;
            action.targetName = targetName;
            action.targetPosition = targetPosition;
            action.castingTime = castingTime;

            // immediate clears current actions via ClearAndExecute with force; otherwise the
            // action goes through Execute. Either refusal returns null.
            if (immediate)
            {
                if (!actor.ClearAndExecute(action, force))
                {
                    return null;
                }
            }
            else if (!actor.Execute(action))
            {
                return null;
            }

            return action;
        }

        /// <summary>
        /// Returns false while any skill action runs, for a null or unusable skill, before its
        /// cooldown has passed, or while the actor is already casting this skill.
        /// </summary>
        public bool PrepareSkill(Actor target, Skill skill)
        {
            if (actor.currentActionType == ActionType.Skill)
            {
                return false;
            }
            
            if (!skill || !skill.isUsable)
            {
                return false;
            }
            
            if (!skill.passedCoolTime)
            {
                return false;
            }
            
            if (actor.IsCastingSkill(skill))
            {
                return false;
            }

            return true;
        }

        public void CastSkill(Actor target, Skill skill, bool clearAction = true, bool includeNonCancel = false)
        {
            if (!PrepareSkill(target, skill))
            {
                return;
            }

            if (actor.currentActionType == ActionType.Skill)
            {
                clearAction = false;
            }

            if (actor.debug)
            {
                LogMon.Log("CharController.CastSkill() : target - " + (target ? target.name : "<NULL>") + ", skill - " + skill.templateName, this);
            }

            // Non-action skills are used directly through UseSkill(true) instead of becoming an
            // actor action.
            if (!skill.isAction)
            {
                skill.UseSkill(true);
                return;
            }

            // clearAction true replaces current actions, passing includeNonCancel; false goes
            // through Execute instead.
            if (clearAction)
            {
                actor.ClearAndExecute(ActionType.Skill, target, skill, true, includeNonCancel);
            }
            else
            {
                actor.Execute(ActionType.Skill, target, skill);
            }
        }

        /// <summary>
        /// Full stop: empties the skill queue, clears actions, drops the target and stops a playing
        /// AI, leaving isEnabledAi unchanged.
        /// </summary>
        public virtual void Stop(bool force = false, bool includeNonCancellable = false)
        {
            if (actor.debug)
            {
                LogMon.Log("PlayerController.Stop()", this);
            }

            ClearAttackSkills();

            actor.ClearActions(force, includeNonCancellable);
            targetActor = null;

            if (aiInstance && aiInstance.isPlaying)
            {
                aiInstance.Stop();
            }
        }

        /// <summary>
        /// Clears actions only, keeping the target, skill queue and AI.
        /// </summary>
        public virtual void StopAction(bool force = false, bool includeNonCancellable = false)
        {
            actor.ClearActions(force, includeNonCancellable);
        }

        /// <summary>
        /// Pooled result of ProcessFindActor: get one with New and give it back with Dispose; Reset
        /// is the pool's reset callback.
        /// </summary>
        public class FindActorResult
        {
            public CharacterActor actor;

            public PathFindResult pathResult = new PathFindResult();
            /// <summary>
            /// Distance and cost are read from pathResult, so the straight-line case also writes
            /// its distance there.
            /// </summary>
            public float distance { get { return pathResult.distance; } }
            public float pathCost { get { return pathResult.cost; } }

            /// <summary>
            /// Higher priority sorts first.
            /// </summary>
            public int priority;

            public static FindActorResult New()
            {
                // The pool is created with 50 and registered on first use.
                var pool = NorneFen.ObjectPoolManager.GetObjectPool<FindActorResult>(false) as NorneFen.ObjectPool<FindActorResult>;
                if (pool == null)
                {
                    pool = new NorneFen.ObjectPool<FindActorResult>(50, Reset);
                    NorneFen.ObjectPoolManager.AddObjectPool(pool);
                }

                return pool.New(int.MaxValue);
            }

            public static void Reset(FindActorResult result)
            {
                result.actor = null;
                result.pathResult.Reset();
                result.priority = 0;
            }

            public void Dispose()
            {
                // Returns this object to the pool if one is registered.
                var pool = NorneFen.ObjectPoolManager.GetObjectPool<FindActorResult>(false) as NorneFen.ObjectPool<FindActorResult>;
                if (pool != null)
                {
                    pool.Return(this);
                }
            }
        }

        /// <summary>
        /// Coroutine that appends reachable living characters near this one to the caller's list,
        /// which is not cleared, then sorts the whole list; the entries are pooled objects left
        /// with the caller.
        /// </summary>
        public IEnumerator ProcessFindActor(float range, Func<CharacterActor, int> getPriority, List<FindActorResult> result)
        {
            if (!actor.scene)
            {
                yield break;
            }

            if (character.showDebugString)
            {
                character.debugString = "ProcessFindActor - Begin";
            }

            // Pooled scratch lists, given back at the end.
            var actors = NorneFen.ObjectPoolManager.New<List<CharacterActor>>(5);
            actors.Clear();
            actor.scene.GetSceneObjectsInRadius(actors, character.position, range);

            // Only ids are kept, so each character is looked up again by id, including after each
            // path-finding wait, during which it may have been removed.
            var characterIds = NorneFen.ObjectPoolManager.New<List<Guid>>(5);
            characterIds.Clear();
            for (int i = 0; i < actors.Count; i++)
            {
                characterIds.Add(actors[i].character.instanceId);
            }

            for (int i = 0; i < characterIds.Count; i++)
            {
                var characterId = characterIds[i];
                var iterCharacter = CharacterManager.instance.GetInstance(characterId) as Character;
                if (!iterCharacter)
                {
                    continue;
                }

                // Skips characters outside a scene, dead ones, this controller's own actor and
                // pets.
                if (!iterCharacter.actor.scene || iterCharacter.status == CharacterStatus.Dead)
                {
                    continue;
                }

                if (iterCharacter.actor == actor)
                {
                    continue;
                }

                if (iterCharacter.isPet)
                {
                    continue;
                }

                var findResult = FindActorResult.New();
                findResult.actor = iterCharacter.actor;
                if (getPriority != null)
                {
                    // Priority stays at whatever the pooled object holds when no getPriority is
                    // given; after Reset that is 0.
                    findResult.priority = getPriority(iterCharacter.actor);
                }

                if (character.pathMover)
                {
                    // With a path mover the coroutine waits for a path search to each candidate,
                    // across frames.
                    yield return character.pathMover.ProcessFindPath(iterCharacter.position, findResult.pathResult);

                    // If this character died during the wait, the search ends; results gathered so
                    // far are still sorted and the scratch lists returned.
                    if (character.status == CharacterStatus.Dead)
                    {
                        findResult.Dispose();
                        break;
                    }

                    try
                    {
                        // Candidates that vanished while waiting or have no reachable path are
                        // disposed and skipped.
                        iterCharacter = CharacterManager.instance.GetInstance(characterId) as Character;
                        if (!iterCharacter)
                        {
                            findResult.Dispose();
                            continue;
                        }

                        if (!findResult.pathResult.isReachable)
                        {
                            findResult.Dispose();
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception during these checks disposes the result, logs it and moves
                        // on to the next candidate.
                        findResult.Dispose();

                        LogMon.LogError(e.ToString(), this);
                        LogMon.LogError("CharController.ProcessFindActor() error : exception occured !!!", this);
                        continue;
                    }
                }
                else
                {
                    // Without a path mover, the straight-line distance is used.
                    findResult.pathResult.distance = Vector3.Distance(iterCharacter.position, character.position);
                }

                result.Add(findResult);

                if (actor.debug)
                {
                    iterCharacter.actor.PlayGameMessage("Cost : " + findResult.pathResult.cost, 3);
                }
            }

            // Sorted by CompareFindActorResult.
            result.Sort(CompareFindActorResult);

            if (character.showDebugString)
            {
                character.debugString = "ProcessFindActor - End";
            }

            NorneFen.ObjectPoolManager.Return(actors);
            NorneFen.ObjectPoolManager.Return(characterIds);
        }

        /// <summary>
        /// Orders by priority descending, then distance ascending, then path cost ascending. For
        /// priorities 2 and 5, 5 - 2 = 3, so the priority-5 entry goes first; with equal priority
        /// and distances 4 and 7, -1 puts the nearer first.
        /// </summary>
        public static int CompareFindActorResult(FindActorResult r1, FindActorResult r2)
        {
            if (r1.priority != r2.priority)
            {
                return r2.priority - r1.priority;
            }

            if (r1.distance > r2.distance)
            {
                return 1;
            }
            else
            if (r1.distance < r2.distance)
            {
                return -1;
            }

            if (r1.pathCost > r2.pathCost)
            {
                return 1;
            }
            else 
            if (r1.pathCost < r2.pathCost)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Public entry that forwards damage to OnDamaged.
        /// </summary>
        public void _Damaged(Character attacker, Damage damage)
        {
            OnDamaged(attacker, damage);
        }
    }
}
