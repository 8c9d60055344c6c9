/*
 * Picks a target actor for an AI character, first from its aggro list and otherwise through a
 * timed search that runs as a coroutine across frames. OnUpdateAction stops early when the
 * character's status is not normal, when there is no scene or the scene is a town, during an
 * attack or skill, when the target is locked, or while a search is already running. It then takes
 * the nearest valid aggro entry inside aggro range. Failing that, it starts ProcessCalcRange once
 * searchRangeTime has passed, and only if a player is near when wakeOnNearPlayer is set.
 * ProcessCalcRange widens the search in steps and ranks candidates by priority, then by distance.
 * Per-instance Data holds the isProcessingRange and stopProcessingRange flags, which OnEndAction
 * uses to call off a running search.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using NorneFen;
using NorneFen.GDK;
using NorneFen.GDK.AI;
using NorneFen.FSM;

namespace TORRILIO
{
    public class AIAction_FindTarget : AIActionBase
    {
        /// <summary>
        /// Selects which of the character's ranges GetRange reads; None yields 0, which turns off
        /// whatever feature uses that range.
        /// </summary>
        public enum RangeType
        {
            None,
            Sight,
            Attack,
            Chase,
        }

        /// <summary>
        /// Range for testing aggro entries in OnUpdateAction; a range of zero skips the aggro pass
        /// entirely.
        /// </summary>
        public RangeType aggroRangeType;
        /// <summary>
        /// Radius for the near-player check and the base radius of each search step; zero disables
        /// both the wake check and the search.
        /// </summary>
        public RangeType searchRangeType;
        /// <summary>
        /// Minimum seconds between search starts, measured against lastSearchRangeTime in the
        /// shared data.
        /// </summary>
        public float searchRangeTime = 1f;
        /// <summary>
        /// When set, a search starts only while at least one player is inside the search range,
        /// scaled for monsters.
        /// </summary>
        public bool wakeOnNearPlayer;
        /// <summary>
        /// Number of extra search steps; step j searches range * (j + 1), so range 10 with
        /// expandRange 2 searches radii 10, 20 and then 30.
        /// </summary>
        public int expandRange;

        /// <summary>
        /// Candidate actor types with their priorities; the search never picks an actor whose type
        /// is missing from this list.
        /// </summary>
        [AdvancedList("", true)]
        public TargetType[] targetTypes = new TargetType[0];
        [System.Serializable]
        public class TargetType
        {
            public ActorType actorType;
            public int priority;
        }

        /// <summary>
        /// Builds mTargetTypeDict lazily by adding every targetTypes entry keyed by actor type
        /// whenever the two counts differ, then returns the cached dictionary.
        /// </summary>
        public Dictionary<ActorType, TargetType> targetTypeDict
        {
            get
            {
                if (mTargetTypeDict.Count != targetTypes.Length)
                {
                    for(int i=0; i<targetTypes.Length; i++)
                    {
                        mTargetTypeDict.Add(targetTypes[i].actorType, targetTypes[i]);
                    }
                }
                return mTargetTypeDict;
            }
        }

        /// <summary>
        /// Reused buffer for GetMostAggroCharacters, so the aggro pass allocates no list; it is
        /// cleared before and after each use.
        /// </summary>
        private List<AggroEntry> mAggroList = new List<AggroEntry>();

        private Dictionary<ActorType, TargetType> mTargetTypeDict = new Dictionary<ActorType, TargetType>();

        /// <summary>
        /// Maps a RangeType to the character's attack range or to its sight or chase factor; None
        /// and any unlisted value return 0.
        /// </summary>
        public static float GetRange(Character character, RangeType rangeType)
        {
            switch (rangeType)
            {
                case RangeType.Attack:
                    return character.attackRange;
                case RangeType.Sight:
                    return character.factorContainer.SightRange;
                case RangeType.Chase:
                    return character.factorContainer.ChaseRange;
            }
            return 0f;
        }

        /// <summary>
        /// Each AI instance gets its own Data, which holds the search flags and a link to the
        /// shared AIData_FindTarget.
        /// </summary>
        public override NorneFen.FSM.InstanceDataBase NewInstanceData(InstanceBase instance)
        {
            return new Data();
        }

        protected override void OnStartAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            base.OnStartAction(instance, instanceData);
        }

        /// <summary>
        /// The running coroutine is not stopped here; raising stopProcessingRange makes
        /// ProcessCalcRange drop its results after its next ProcessFindActor yield and clear both
        /// flags.
        /// </summary>
        protected override void OnEndAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            base.OnEndAction(instance, instanceData);

            Data data = instanceData as Data;
            if (data.isProcessingRange)
            {
                AIInstance aiInstance = instance as AIInstance;
                data.stopProcessingRange = true;
            }
        }

        /// <summary>
        /// Runs on each AI update and starts at most one search; a target taken from the aggro list
        /// returns before any search is considered.
        /// </summary>
        protected override void OnUpdateAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            AIInstance aiInstance = instance as AIInstance;
            Character aiCharacter = aiInstance.controller.character;
            float searchRange = GetRange(aiCharacter, searchRangeType);

            base.OnUpdateAction(instance, instanceData);

            if (aiCharacter.status != CharacterStatus.Normal)
            {
                return;
            }

            var currentActionType = aiCharacter.actor.currentActionType;

            Data data = instanceData as Data;

            float aggroRange = GetRange(aiCharacter, aggroRangeType);

            if (aiCharacter.actor.scene == null || aiCharacter.actor.scene.sceneOptions.isTown == true)
            {
                return;
            }

            // No retargeting while attacking or casting a skill, or while the controller has
            // locked its target.
            if (currentActionType == ActionType.Attack ||
                currentActionType == ActionType.Skill ||
                aiInstance.controller.targetLocked)
            {
                return;
            }

            // A search coroutine is already running and will set the target itself, so no second
            // one is started.
            if (data.isProcessingRange)
            {
                return;
            }

            // Aggro pass: among the most-aggro entries, keep the closest one that can be targeted
            // and lies strictly inside the aggro range.
            if (aggroRange > 0f && aiCharacter.aggroList.entryList.Count > 0)
            {
                float minDist = float.MaxValue;
                Character targetCharacter = null;

                mAggroList.Clear();
                aiCharacter.aggroList.GetMostAggroCharacters(mAggroList);

                for(int i=0; i<mAggroList.Count; i++)
                {
                    AggroEntry aggroEntry = mAggroList[i];
                    Character targetChar = aggroEntry.character;
                    if (targetChar == null)
                    {
                        continue;
                    }

                    if (aiCharacter.controller && aiCharacter.controller.CanBeTarget(targetChar.actor) == false)
                    {
                        continue;
                    }

                    float dist = Vector3.Distance(aiCharacter.position, targetChar.position);
                    float targetAggroRange = aggroRange;
                    
                    // For monsters the range is scaled by the target's MonsterSight factor; range
                    // 10 with MonsterSight 0.5 becomes 15, and a negative factor shrinks it.
                    if(aiCharacter.isMonster)
                    {
                        targetAggroRange = targetAggroRange * (1f + targetChar.factorContainer.MonsterSight);
                    }

                    // A target exactly at the range limit is rejected here, while the wake check
                    // below accepts one at its limit.
                    if (targetAggroRange <= dist)
                    {
                        continue;
                    }

                    // On equal distances the later entry wins, because only a strictly larger
                    // distance is skipped.
                    if (minDist < dist)
                    {
                        continue;
                    }

                    minDist = dist;
                    targetCharacter = targetChar;
                }
                mAggroList.Clear();

                // A hit from the aggro pass ends the update, so no search starts this frame.
                if (targetCharacter)
                {
                    aiInstance.targetActor = targetCharacter.actor;
                    return;
                }
            }

            // Sleep gate: if no player is inside the search range (scaled for monsters), the
            // update stops before any search.
            if (wakeOnNearPlayer && searchRange > 0f)
            {
                bool hasNearPlayer = false;
                for (int i = 0; i < CharacterManager.playerList.Count; i++)
                {
                    Character targetChar = CharacterManager.playerList[i].character;
                    float dist = Vector3.Distance(aiCharacter.position, targetChar.position);

                    float targetSearchRange = searchRange;

                    if(aiCharacter.isMonster)
                    {
                        targetSearchRange = targetSearchRange * (1f + targetChar.factorContainer.MonsterSight);
                    }

                    // Uses >=, so a player exactly at the range limit counts as near.
                    if (targetSearchRange >= dist)
                    {
                        hasNearPlayer = true;
                        break;
                    }
                }

                if (!hasNearPlayer)
                {
                    return;
                }
            }

            if (searchRange > 0f)
            {
                // Throttle: with searchRangeTime 1, a search starts at most once per second for
                // this shared data, and the timestamp is taken when the search starts, not when it
                // ends.
                if (Time.time - data.targetData.lastSearchRangeTime > searchRangeTime)
                {
                    data.targetData.lastSearchRangeTime = Time.time;

                    // Runs as a coroutine on the AI instance so the search can span frames while
                    // the path and actor queries yield.
                    aiInstance.StartCoroutine(ProcessCalcRange(aiInstance, data, searchRange));
                }
            }
        }

        /// <summary>
        /// Searches outward in steps for the best target, ranked by highest priority and then
        /// shortest distance. The current target seeds the best score, so only a strictly better
        /// candidate replaces it. Both normal exits, the cancel branch and the end of the loop,
        /// clear isProcessingRange.
        /// </summary>
        private IEnumerator ProcessCalcRange(AIInstance aiInstance, Data data, float range)
        {
            data.isProcessingRange = true;

            Character aiCharacter = aiInstance.controller.character;

            if (aiCharacter.showDebugString)
            {
                aiCharacter.debugString = "ProcessCalcRange";
            }

            // targetDist and targetPriority keep the current target's values for the change log;
            // minDist and maxPriority hold the running best.
            float targetDist = 0f;
            float targetPriority = int.MinValue;

            float minDist = float.MaxValue;
            float maxPriority = int.MinValue;
            CharacterActor targetActor = null;

            // Seeds the best score with the current target's path distance and priority, so a
            // candidate must have higher priority, or equal priority at a shorter distance.
            if (aiInstance.targetActor && aiInstance.controller.character.pathMover)
            {
                CharController.FindActorResult findResult = CharController.FindActorResult.New();
                yield return aiInstance.controller.character.pathMover.ProcessFindPath(aiInstance.targetActor.position, findResult.pathResult);

                // The target may have vanished while the path query yielded, so it is checked
                // again before its distance is used.
                if (aiInstance.targetActor)
                {
                    minDist = findResult.pathResult.distance;
                    targetDist = minDist;

                    TargetType targetType = null;
                    // If the current target's type is not listed, maxPriority stays at
                    // int.MinValue and any listed candidate outranks it.
                    if (targetTypeDict.TryGetValue(aiInstance.targetActor.actorType, out targetType))
                    {
                        maxPriority = targetType.priority;
                        targetPriority = maxPriority;
                    }
                }

                // The pooled find result is disposed whether or not the target survived the query.
                findResult.Dispose();
            }

            {
                // Searches nearer rings first and stops at the first step that yields a target, so
                // wider radii are tried only when closer ones find nothing.
                for (int j = 0; j <= expandRange; j++)
                {
                    // An earlier yield may have taken the character out of its scene, started an
                    // attack or locked a target; each of these ends the expansion.
                    if (!aiCharacter.actor.scene)
                    {
                        break;
                    }

                    if (aiCharacter.actor.currentActionType == ActionType.Attack ||
                        aiInstance.controller.targetLocked)
                    {
                        break;
                    }

                    TargetType targetType = null;

                    // Pooled list; every path through this step hands it back through
                    // ClearFindActorResults.
                    List<CharController.FindActorResult> findResultList = ObjectPoolManager.New<List<CharController.FindActorResult>>();
                    findResultList.Clear();
                    yield return aiInstance.controller.ProcessFindActor(range * (j + 1), null, findResultList);

                    // Cancellation from OnEndAction is honoured only here, right after the query
                    // yields; the results are released and both flags are reset.
                    if (data.stopProcessingRange)
                    {
                        ClearFindActorResults(findResultList);

                        data.stopProcessingRange = false;
                        data.isProcessingRange = false;

                        yield break;
                    }

                    for (int i = 0; i < findResultList.Count; i++)
                    {
                        CharController.FindActorResult findResult = findResultList[i];
                        // Skips results whose actor was destroyed or left its scene during the
                        // query.
                        if (!findResult.actor || !findResult.actor.scene)
                        {
                            continue;
                        }

                        if (targetTypeDict.TryGetValue(findResultList[i].actor.actorType, out targetType) == false)
                        {
                            if (aiCharacter.actor.debug)
                            {
                                findResult.actor.PlayGameMessage("Invalid Type");
                            }
                            continue;
                        }

                        int priority = targetType.priority;

                        if (aiCharacter.controller.CanBeTarget(findResult.actor) == false)
                        {
                            continue;
                        }
                        if (data.targetData.IsExcluded(findResult.actor))
                        {
                            if (aiCharacter.actor.debug)
                            {
                                findResult.actor.PlayGameMessage("Excluded");
                            }
                            continue;
                        }

                        // Lower priority never wins, equal priority wins only when strictly
                        // closer, and higher priority wins at any distance. For example, with a
                        // best of priority 2 at distance 8, a priority-2 actor at distance 5
                        // replaces it, but a priority-1 actor at distance 1 does not.
                        if (priority < maxPriority)
                        {
                            if (aiCharacter.actor.debug)
                            {
                                findResult.actor.PlayGameMessage("Less Priority");
                            }
                            continue;
                        }

                        if (priority > maxPriority || findResult.distance < minDist)
                        {
                            minDist = findResult.distance;
                            maxPriority = priority;
                            targetActor = findResult.actor;
                        }
                    }

                    ClearFindActorResults(findResultList);

                    // If an attack, a skill or a target lock began while this step ran, the
                    // expansion stops and the best candidate found is not applied.
                    if (aiCharacter.actor.currentActionType == ActionType.Attack ||
                        aiCharacter.actor.currentActionType == ActionType.Skill ||
                        aiInstance.controller.targetLocked)
                    {
                        break;
                    }

                    // A candidate that beat the seed is applied and the expansion ends; if none
                    // did, the next wider ring is tried.
                    if (targetActor)
                    {
                        if (aiCharacter.actor.debug)
                        {
                            targetActor.PlayGameMessage("SET TARGET !!!");
                        }

                        if (aiInstance.targetActor && aiInstance.controller.actor.debug)
                        {
                            LogMon.Log("AIAction_FindTarget.ProcessCalcRange() changed target : " +
                                aiInstance.targetActor.character.templateName + "(" + targetPriority + ", " + targetDist + ") -> " +
                                targetActor.character.templateName + "(" + maxPriority + ", " + minDist + ")");
                        }

                        aiInstance.targetActor = targetActor;
                        break;
                    }
                }
            }

            // Reached when the loop ends or breaks; a run that found nothing leaves the current
            // target unchanged.
            data.isProcessingRange = false;
        }

        /// <summary>
        /// Disposes each pooled find result, empties the list and returns it to the pool; the
        /// caller must not use the list after this call.
        /// </summary>
        private void ClearFindActorResults(List<CharController.FindActorResult> findResultList)
        {
            for (int i = 0; i < findResultList.Count; i++)
            {
                CharController.FindActorResult findResult = findResultList[i];
                findResult.Dispose();
            }

            findResultList.Clear();
            ObjectPoolManager.Return(findResultList);
        }

        /// <summary>
        /// Per-instance state: the two flags coordinate OnUpdateAction, OnEndAction and the running
        /// coroutine, and targetData casts the shared data to AIData_FindTarget for the last search
        /// time and exclusion checks.
        /// </summary>
        private class Data : AIInstanceData
        {
            public bool isProcessingRange;
            public bool stopProcessingRange;

            public override System.Type sharedDataType
            {
                get { return typeof(AIData_FindTarget); }
            }

            public AIData_FindTarget targetData
            {
                get { return sharedData as AIData_FindTarget; }
            }
        }
    }
}
