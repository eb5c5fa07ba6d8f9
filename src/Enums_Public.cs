/*
 * Byte-backed and int-backed enums for lobby, matchmaking, join, ownership and synchronization
 * options, some with explicit fixed numbers.
 */
using System;

public enum LobbyType : byte
{
    Default = 0,

    /// <summary>
    /// The values are explicit and 1 is skipped, so SqlLobby is 2 and AsyncRandomLobby is 3.
    /// </summary>
    SqlLobby = 2,
    AsyncRandomLobby = 3,
}

public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}
public enum ReceiverGroup : byte
{
	/// <summary>
	/// There are no explicit values: Others is 0, All is 1 and MasterClient is 2, so reordering
	/// changes them.
	/// </summary>
	Others,

	All,

	MasterClient
}
public enum JoinMode : byte
{
    Default,
    CreateIfNotExists,
    JoinOrRejoin,
    RejoinOnly
}

internal enum JoinType
{
	CreateRoom, 
	JoinRoom, 
	JoinRandomRoom, 
	JoinOrCreateRoom 
}


[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0,
    Game = 1 << 0,
    Actor = 1 << 1,
    /// <summary>
    /// These are bit flags: Game (1) | Actor (2) gives GameAndActor = 3.
    /// </summary>
    GameAndActor = Game | Actor,
}

/// <summary>Enumerates options for ownership transfers (when joining, leaving, transfering or taking over objects).</summary>
public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All,
}

public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All,
}

public enum ViewSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable,
    UnreliableOnChange
}
