//============================================================
public enum AuthModeOption
{
    /// <summary>
    /// Auth is 0, the value of an unassigned field of this enum.
    /// </summary>
    Auth = 0,
    AuthOnce = 1,
    AuthOnceWss = 2,
}

//============================================================
public enum ConnectionState
{
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Disconnecting = 3,
    InitializingApplication = 4,
}

//============================================================
public static class EncryptionDataParameters
{
    /// <summary>
    /// These are byte consts, so each value is copied into every place that uses it at compile
    /// time.
    /// </summary>
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

//============================================================
public enum EncryptionMode
{
    /// <summary>
    /// DatagramEncryption is 10, not 1, so casts and comparisons must use these exact numbers.
    /// </summary>
    PayloadEncryption = 0,
    DatagramEncryption = 10,
}

//============================================================
public enum JoinMode : byte
{
    /// <summary>
    /// The enum is backed by byte, so every value fits in one byte when cast.
    /// </summary>
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3,
}

//============================================================
internal enum JoinType
{
    /// <summary>
    /// The enum is internal, so only this assembly can name these join kinds.
    /// </summary>
    CreateRoom = 0,
    JoinRoom = 1,
    JoinRandomRoom = 2,
    JoinOrCreateRoom = 3,
}

//============================================================
public enum LobbyType : byte
{
    /// <summary>
    /// No member has the value 1. Casting 1 to LobbyType gives an unnamed value, not an error.
    /// </summary>
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3,
}

//============================================================
public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2,
}

//============================================================
public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2,
}

//============================================================
public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4,
}

//============================================================
public enum OwnershipOption
{
    Fixed = 0,
    Takeover = 1,
    Request = 2,
}

//============================================================
public enum PhotonLogLevel
{
    ErrorsOnly = 0,
    Informational = 1,
    Full = 2,
}

//============================================================
[System.Flags]
public enum PropertyTypeFlag : byte
{
    /// <summary>
    /// GameAndActor is Game | Actor (1 | 2 = 3), so HasFlag(Game) and HasFlag(Actor) are both true
    /// for it.
    /// </summary>
    None = 0,
    Game = 1,
    Actor = 2,
    GameAndActor = 3,
}

//============================================================
public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2,
}

//============================================================
public enum ServerConnection
{
    MasterServer = 0,
    GameServer = 1,
    NameServer = 2,
}

//============================================================
public enum ViewSynchronization
{
    /// <summary>
    /// Off is 0, so a default ViewSynchronization field means Off.
    /// </summary>
    Off = 0,
    ReliableDeltaCompressed = 1,
    Unreliable = 2,
    UnreliableOnChange = 3,
}
