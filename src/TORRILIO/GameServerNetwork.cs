/*
 * Client-side packet bodies for the gold rank tournament, plus one auto-play result reply. Each
 * request type has a static Send that fills its fields from D.selfCharacter and hands the packet
 * to NetworkManager. Some request types also have a NewDummyResponse that builds a local reply
 * without a server. The matching response's OnPostReceive copies the outcome back onto
 * D.selfCharacter. A start reply records goldRankId, start time, scene and type. A result reply
 * either refreshes those or, once rewarded, moves them into the last* fields and clears the
 * current run. The result and update Sends read the run that those replies stored.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using UnityEngine;
using NorneFen.Network;
using TORRILIO;

namespace TORRILIO
{
    /// <summary>
    /// Reply body for an auto-play query; apart from its data fields, only RequestUserId and Clear
    /// carry behaviour.
    /// </summary>
    [PacketData("Auto", (byte)PacketType.Auto, (byte)BasePacketOp.Result)]
    public class AutoResultResponse : ResponsePacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public bool IsAutoPlayed;
        [PacketDataMember(4)]
        public Guid SceneId;
        [PacketDataMember(5)]
        public DateTime RegisterTime;
        [PacketDataMember(6)]
        public DateTime StartTime;
        [PacketDataMember(7)]
        public DateTime LastUpdatedTime;
        [PacketDataMember(8)]
        public int SimulationSeed;
        [PacketDataMember(9)]
        public float SimulationTime;
        [PacketDataMember(10)]
        public float SimulatedTime;
        [PacketDataMember(11)]
        public CombatResult CombatResult;
        [PacketDataMember(12)]
        public Guid OtherCharacterTemplate;
        [PacketDataMember(13)]
        public Guid OtherCharacterId;
        [PacketDataMember(14)]
        public string OtherCharacterName;
        [PacketDataMember(15)]
        public int OtherCharacterLevel;
        [PacketDataMember(16)]
        public int OtherCharacterKillCount;

        /// <summary>
        /// Reads the user id from the request that this reply answers; if that request body is not
        /// an AutoResultRequest, the as cast yields null and the access throws
        /// NullReferenceException.
        /// </summary>
        public Guid RequestUserId => (requestPacket.packetData as AutoResultRequest).UserId;

        /// <summary>
        /// Resets every member to its type default, with times at DateTime.MinValue and the combat
        /// result at CombatResult.None, so no value from an earlier reply carries over.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            IsAutoPlayed = false;
            SceneId = Guid.Empty;
            RegisterTime = DateTime.MinValue;
            StartTime = DateTime.MinValue;
            LastUpdatedTime = DateTime.MinValue;
            SimulationSeed = 0;
            SimulationTime = 0;
            SimulatedTime = 0;
            CombatResult = CombatResult.None;
            OtherCharacterTemplate = Guid.Empty;
            OtherCharacterId = Guid.Empty;
            OtherCharacterName = null;
            OtherCharacterLevel = 0;
            OtherCharacterKillCount = 0;
        }
    }

    /// <summary>
    /// Request to enter a gold rank tournament of a given type.
    /// </summary>
    [PacketData("StartGoldRank", (byte)PacketType.GoldRank, (byte)GoldRankOp.Start)]
    public class GoldRankStartRequest : RequestPacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public Guid SceneId;
        [PacketDataMember(4)]
        public string CharacterName;
        [PacketDataMember(5)]
        public uint CharacterLevel;
        [PacketDataMember(7)]
        public GoldRankType GoldRankType;

        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            SceneId = Guid.Empty;
            CharacterName = null;
            CharacterLevel = 0;
            GoldRankType = GoldRankType.None;
        }

        /// <summary>
        /// Returns without sending, and without ever calling onResponse, when there is no self
        /// character. The scene sent is the goldRankSceneId stored by an earlier start or result
        /// reply, so it may be Guid.Empty.
        /// </summary>
        public static void Send(GoldRankType goldRankType, Action<RequestPacket, ResponsePacket> onResponse)
        {
            if (!D.selfCharacter)
                return;

            var request = NetworkManager.instance.NewRequestPacket(typeof(GoldRankStartRequest), onResponse);
            var body = request.packetData as GoldRankStartRequest;
            body.UserId = D.selfCharacter.userId;
            body.CharacterId = D.selfCharacter.instanceId;
            body.SceneId = D.selfCharacter.goldRankSceneId;
            body.CharacterName = D.selfCharacter.characterName;
            body.CharacterLevel = (uint)D.selfCharacter.levelContainer.Level;
            body.GoldRankType = goldRankType;
            NetworkManager.instance.SendRequest(request);
        }

        /// <summary>
        /// Offline reply: always reports success with a fresh run id, the request's scene or else
        /// the first tournament scene of the rewards that suits its type, and the character alone
        /// in the competitor table.
        /// </summary>
        public override ResponsePacket NewDummyResponse()
        {
            var response = base.NewDummyResponse();
            var body = response.packetData as GoldRankStartResponse;
            // Only an empty scene is resolved; the chosen id is written back onto this request as
            // well as copied into the reply.
            if (SceneId == Guid.Empty)
            {
                // includePK decides the filter below: true accepts only PK scenes, false accepts
                // any scene that can start a tournament. Example: with includePK true and a scene
                // list of [null, normal, PK], the null and normal entries are skipped and the PK
                // scene is taken.
                var includePK = GoldRankManager.instance.GetGoldRank(GoldRankType).includePK;
                // Rewards are searched in list order and the first match ends the search; if
                // nothing matches, the scene stays Guid.Empty.
                foreach (var rewards in GoldRankManager.instance.rewardsList)
                {
                    var scene = rewards.sceneList.Find(s => s && s.sceneOptions.canStartGoldRank && (s.sceneOptions.isPKScene || !includePK));
                    if (scene)
                    {
                        SceneId = scene.templateId;
                        break;
                    }
                }
            }
            var character = CharacterManager.instance.CreateInstance(D.selfCharacter.templateId, Guid.NewGuid()) as Character;
            character.sceneId = SceneId;
            body.UserId = UserId;
            body.CharacterId = CharacterId;
            body.SceneId = SceneId;
            body.Result = true;
            body.GoldRankId = Guid.NewGuid();
            // The table starts the character at 0 gold, at the level the request carried.
            body.CompetitorInfo = Competitors(CharacterId, CharacterName, CharacterLevel, 0);
            body.GoldRankType = GoldRankType;

            return response;
        }

        /// <summary>The competitor table that holds the character alone, as RefreshCompetitors reads it.</summary>
        public static Dictionary<string, object> Competitors(Guid characterId, string name, uint level, ulong gold)
        {
            // Example: id X, name "Hero", level 7 and gold 0 give { "X": { name: "Hero", level:
            // "7", gold: "0" } }; every inner value is a string, so readers must parse level and
            // gold back into numbers.
            return new Dictionary<string, object> { { characterId.ToString(), new Dictionary<string, string> { { "name", name }, { "level", level.ToString() }, { "gold", gold.ToString() } } } };
        }
    }

    /// <summary>
    /// Reply to GoldRankStartRequest, sharing its packet type and op.
    /// </summary>
    [PacketData("GoldRank", (byte)PacketType.GoldRank, (byte)GoldRankOp.Start)]
    public class GoldRankStartResponse : ResponsePacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public Guid SceneId;
        [PacketDataMember(4)]
        public bool Result;
        [PacketDataMember(5)]
        public Guid GoldRankId;
        [PacketDataMember(6)]
        public Dictionary<string, object> CompetitorInfo;
        [PacketDataMember(8)]
        public GoldRankType GoldRankType;

        /// <summary>
        /// As with AutoResultResponse.RequestUserId, this throws if the paired request body is of
        /// another type.
        /// </summary>
        public Guid RequestUserId => (requestPacket.packetData as GoldRankStartRequest).UserId;

        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            SceneId = Guid.Empty;
            Result = false;
            GoldRankId = Guid.Empty;
            CompetitorInfo = null;
            GoldRankType = GoldRankType.None;
        }

        /// <summary>
        /// The run is stored only when the error code is OK, Result is true, a self character
        /// exists, and SceneId names a Scene template that allows gold rank starts; any other case
        /// leaves the character's tournament fields untouched.
        /// </summary>
        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);
            if (response.errorCode == NetworkErrorCode.OK)
            {
                if (Result)
                {
                    if (D.selfCharacter)
                    {
                        // Without a SceneManager, the scene is null and the run is ignored.
                        var scene = SceneManager.instance ? SceneManager.instance.GetTemplate(SceneId) as Scene : null;
                        if (scene && scene.sceneOptions.canStartGoldRank)
                        {
                            D.selfCharacter.goldRankId = GoldRankId;
                            // The start time comes from the client Clock at receipt, not from the
                            // server; a later result reply overwrites it with the server's
                            // StartTime.
                            D.selfCharacter.goldRankStartTime = Clock.UtcNow;
                            D.selfCharacter.goldRankSceneId = SceneId;
                            D.selfCharacter.goldRankType = GoldRankType;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Query for the state of the character's current run.
    /// </summary>
    [PacketData("GoldRankResult", (byte)PacketType.GoldRank, (byte)GoldRankOp.GetRank)]
    public class GoldRankResultRequest : RequestPacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public Guid SceneId;
        [PacketDataMember(4)]
        public Guid GoldRankId;

        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            SceneId = Guid.Empty;
            GoldRankId = Guid.Empty;
        }

        /// <summary>
        /// Sends an empty SceneId and the stored goldRankId, which is Guid.Empty before any start
        /// and after a rewarded result. Returns without sending, and without calling onResponse,
        /// when there is no self character.
        /// </summary>
        public static void Send(Action<RequestPacket, ResponsePacket> onResponse)
        {
            if (!D.selfCharacter)
                return;

            var request = NetworkManager.instance.NewRequestPacket(typeof(GoldRankResultRequest), onResponse);
            var body = request.packetData as GoldRankResultRequest;
            body.UserId = D.selfCharacter.userId;
            body.CharacterId = D.selfCharacter.instanceId;
            body.SceneId = Guid.Empty;
            body.GoldRankId = D.selfCharacter.goldRankId;
            NetworkManager.instance.SendRequest(request);
        }

        /// <summary>
        /// Offline reply: an empty run id is replaced with a new one; the scene, start time and
        /// type are those of the character's tournament, whose table holds the character alone.
        /// </summary>
        public override ResponsePacket NewDummyResponse()
        {
            var response = base.NewDummyResponse();
            var body = response.packetData as GoldRankResultResponse;
            var character = D.selfCharacter;
            body.UserId = UserId;
            body.CharacterId = CharacterId;
            body.SceneId = character.goldRankSceneId;
            body.GoldRankId = GoldRankId == Guid.Empty ? Guid.NewGuid() : GoldRankId;
            body.StartTime = character.goldRankStartTime;
            // Gold is set before the table is built, so both the field and the table report 0.
            body.Gold = 0;
            body.CompetitorInfo = GoldRankStartRequest.Competitors(CharacterId, character.characterName, (uint)character.levelContainer.Level, body.Gold);
            body.GoldRankType = character.goldRankType;
            return response;
        }
    }

    [PacketData("GoldRank", (byte)PacketType.GoldRank, (byte)GoldRankOp.GetRank)]
    public class GoldRankResultResponse : ResponsePacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public Guid SceneId;
        [PacketDataMember(4)]
        public Guid GoldRankId;
        [PacketDataMember(5)]
        public DateTime StartTime;
        [PacketDataMember(6)]
        public ulong Gold;
        [PacketDataMember(7)]
        public Dictionary<string, object> CompetitorInfo;
        [PacketDataMember(8)]
        public bool IsRewarded;
        [PacketDataMember(9)]
        public GoldRankType GoldRankType;

        public Guid RequestUserId => (requestPacket.packetData as GoldRankResultRequest).UserId;

        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            SceneId = Guid.Empty;
            GoldRankId = Guid.Empty;
            StartTime = DateTime.MinValue;
            Gold = 0;
            CompetitorInfo = null;
            IsRewarded = false;
            GoldRankType = GoldRankType.None;
        }

        /// <summary>
        /// Runs in three steps: convert StartTime to UTC, validate the scene, then write the run
        /// onto the character.
        /// </summary>
        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);
            // Done before the error check, so the field is UTC even on failure. A Local time is
            // converted; Utc and Unspecified kinds are left as they are.
            if (StartTime.Kind == DateTimeKind.Local)
                StartTime = StartTime.ToUniversalTime();
            if (response.errorCode == NetworkErrorCode.OK)
            {
                if (D.selfCharacter)
                {
                    var scene = SceneManager.instance ? SceneManager.instance.GetTemplate(SceneId) as Scene : null;
                    // An empty SceneId skips this check. A non-empty id that names no Scene, or
                    // names a scene that cannot start a tournament, counts as invalid.
                    if (SceneId != Guid.Empty && (!scene || !scene.sceneOptions.canStartGoldRank))
                    {
                        // An invalid scene that drops currency aborts: an error is logged and the
                        // character is not changed. Any other invalid scene only logs a warning,
                        // and the state below is still applied.
                        if (scene && scene.sceneOptions.dropCurrency)
                        {
                            LogMon.LogError("GoldRankResultResponse.OnPostReceive() error : Invalid Scene, GoldRankId (" + GoldRankId + "), GoldRankType (" + GoldRankType + "), Rewarded (" + IsRewarded + "), StartTime (" + StartTime + "), Scene (" +
                                            (scene ? scene.templateName : SceneId.ToString()) + ") !!!");
                            return;
                        }
                        else
                            LogMon.LogWarning("GoldRankResultResponse.OnPostReceive() warning : Invalid Scene, GoldRankId (" + GoldRankId + "), GoldRankType (" + GoldRankType + "), Rewarded (" + IsRewarded + "), StartTime (" + StartTime + "), Scene (" +
                                              (scene ? scene.templateName : SceneId.ToString()) + ") !!!");
                    }
                    // The type is copied in every OK case, rewarded or not.
                    D.selfCharacter.goldRankType = GoldRankType;
                    // Unrewarded: the reply becomes the current run. Rewarded: its id and start
                    // time move to lastGoldRankId and lastGoldRankStartTime, and the current id,
                    // start time and scene are cleared, so later Sends carry Guid.Empty.
                    if (!IsRewarded)
                    {
                        D.selfCharacter.goldRankId = GoldRankId;
                        D.selfCharacter.goldRankStartTime = StartTime;
                        D.selfCharacter.goldRankSceneId = SceneId;
                    }
                    else
                    {
                        D.selfCharacter.lastGoldRankId = GoldRankId;
                        D.selfCharacter.goldRankId = Guid.Empty;
                        D.selfCharacter.lastGoldRankStartTime = StartTime;
                        D.selfCharacter.goldRankStartTime = DateTime.MinValue;
                        D.selfCharacter.goldRankSceneId = Guid.Empty;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Request that reports the current run as rewarded.
    /// </summary>
    [PacketData("GoldRankUpdate", (byte)PacketType.GoldRank, (byte)GoldRankOp.Update)]
    public class GoldRankUpdateRequest : RequestPacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public Guid SceneId;
        [PacketDataMember(4)]
        public Guid GoldRankId;
        [PacketDataMember(11)]
        public bool IsRewarded;

        /// <summary>
        /// Overrides autoResend to true; the resend handling itself lives in the network layer.
        /// </summary>
        public override bool autoResend
        {
            get { return true; }
        }

        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            SceneId = Guid.Empty;
            GoldRankId = Guid.Empty;
            IsRewarded = false;
        }

        /// <summary>
        /// Takes the run id and scene from the character, so it depends on a start or result reply
        /// having stored them; IsRewarded is always sent as true.
        /// </summary>
        public static void Send(Action<RequestPacket, ResponsePacket> onResponse)
        {
            if (!D.selfCharacter)
                return;

            var request = NetworkManager.instance.NewRequestPacket(typeof(GoldRankUpdateRequest), onResponse);
            var body = request.packetData as GoldRankUpdateRequest;
            body.UserId = D.selfCharacter.userId;
            body.CharacterId = D.selfCharacter.instanceId;
            body.SceneId = D.selfCharacter.goldRankSceneId;
            body.GoldRankId = D.selfCharacter.goldRankId;
            body.IsRewarded = true;
            NetworkManager.instance.SendRequest(request);
        }

        /// <summary>
        /// The offline reply echoes this request's ids and reports GoldRankType.None.
        /// </summary>
        public override ResponsePacket NewDummyResponse()
        {
            var response = base.NewDummyResponse();
            var body = response.packetData as GoldRankUpdateResponse;
            body.UserId = UserId;
            body.CharacterId = CharacterId;
            body.SceneId = SceneId;
            body.GoldRankId = GoldRankId;
            body.GoldRankType = GoldRankType.None;
            return response;
        }
    }

    /// <summary>
    /// Reply body for the update; it defines no OnPostReceive override, so it writes nothing to the
    /// character itself.
    /// </summary>
    [PacketData("GoldRankUpdate", (byte)PacketType.GoldRank, (byte)GoldRankOp.Update)]
    public class GoldRankUpdateResponse : ResponsePacketData
    {
        [PacketDataMember(1)]
        public Guid UserId;
        [PacketDataMember(2)]
        public Guid CharacterId;
        [PacketDataMember(3)]
        public Guid SceneId;
        [PacketDataMember(5)]
        public Guid GoldRankId;
        [PacketDataMember(6)]
        public bool IsRewarded;
        [PacketDataMember(7)]
        public GoldRankType GoldRankType;

        public override void Clear()
        {
            base.Clear();
            UserId = Guid.Empty;
            CharacterId = Guid.Empty;
            SceneId = Guid.Empty;
            GoldRankId = Guid.Empty;
            GoldRankType = GoldRankType.None;
        }

    }
}
