// Stand-in for PUN 1's small types: enums, [PunRPC], IPunObservable, option and settings classes, PhotonStream, Extensions.
using System;
using IDictionary = System.Collections.IDictionary;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PunRPC : Attribute
{
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

/// <summary>
/// Only four of PUN's targets are here (no MasterClient, OthersBuffered or AllBufferedViaServer),
/// but each keeps PUN's number.
/// </summary>
public enum PhotonTargets
{
    All = 0,
    Others = 1,
    AllBuffered = 3,
    AllViaServer = 5
}

public enum ClientState
{
    PeerCreated,
    JoinedLobby,
    Joined,
    Disconnected,
    ConnectedToMaster
}

public enum DisconnectCause
{
    DisconnectByServerTimeout
}

public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    ru = 11,
    rue = 12
}

public class AuthenticationValues
{
    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }

    public string UserId { get; set; }
}

public class TypedLobby
{
}

public class ServerSettings
{
    public string AppID = "local-in-process-server";
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public Hashtable CustomRoomProperties;
    public bool CleanupCacheOnLeave = true;
    public string[] CustomRoomPropertiesForLobby;
    public bool PublishUserId;
}

/// <summary>
/// Empty here. PUN's PhotonMessageInfo carries the sender, the photon view and a timestamp.
/// </summary>
public struct PhotonMessageInfo
{
}

public class PhotonStream
{
    private readonly List<object> _values;
    private int _next;

    public PhotonStream(bool write, object[] incoming)
    {
        isWriting = write;
        _values = new List<object>(incoming ?? new object[0]);
    }

    public bool isWriting { get; }

    public void SendNext(object obj) => _values.Add(obj);

    public object ReceiveNext() => _values[_next++];

    internal object[] ToArray() => _values.ToArray();
}

public static class Extensions
{
    public static void Merge(this IDictionary target, IDictionary addHash)
    {
        foreach (var key in addHash.Keys)
        {
            target[key] = addHash[key];
        }
    }

    public static bool AlmostEquals(this float target, float second, float floatDiff) => Math.Abs(target - second) < floatDiff;
}
