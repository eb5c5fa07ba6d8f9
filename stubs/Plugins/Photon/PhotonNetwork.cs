// Stand-in for PUN 1's PhotonNetwork: the client of the in-process server in PhotonServer; answers come as PUN callbacks on a later frame.
using System;
using System.Linq;
using UnityEngine;

public static class PhotonNetwork
{
    private static int _lastViewId;

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(string.Empty, -1);

    public static PhotonPlayer[] playerList => room?.Players.ToArray() ?? new[] { player };

    public static Room room { get; private set; }

    public static bool connected => connectionStateDetailed != ClientState.PeerCreated && connectionStateDetailed != ClientState.Disconnected;

    /// <summary>
    /// In PUN 1 this is the server's clock, shared by all clients in a room; this stub returns the
    /// local Time.time, which starts at zero with the app.
    /// </summary>
    public static double time => Time.time;

    public static bool isMasterClient => room != null && room.MasterClient == player;

    public static bool autoJoinLobby { get; set; } = true;

    public static string playerName
    {
        get => player.NickName;
        set => player.NickName = value;
    }

    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;

    public static AuthenticationValues AuthValues { get; set; }

    public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();

    public static bool isMessageQueueRunning { get; set; } = true;

    #region Connection

    /// <summary>
    /// PUN 1 takes the server, region and app id from PhotonServerSettings; this stub ignores them
    /// and the game version and always uses eu.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion) => Connect(CloudRegionCode.eu);

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) => Connect(region);

    private static bool Connect(CloudRegionCode region)
    {
        if (connected)
        {
            return false;
        }
        PhotonServer.Region = region.ToString();
        player.UserId = AuthValues?.UserId ?? Guid.NewGuid().ToString();
        PhotonServer.Send("OnConnectedToPhoton");
        ToMaster();
        return true;
    }

    // PUN 1 sends OnConnectedToMaster only when it does not join the lobby by itself.
    private static void ToMaster()
    {
        if (autoJoinLobby)
        {
            connectionStateDetailed = ClientState.JoinedLobby;
            PhotonServer.Send("OnJoinedLobby");
            PhotonServer.Send("OnReceivedRoomListUpdate");
        }
        else
        {
            connectionStateDetailed = ClientState.ConnectedToMaster;
            PhotonServer.Send("OnConnectedToMaster");
        }
    }

    public static void Disconnect()
    {
        if (connected)
        {
            Drop();
            PhotonServer.Send("OnDisconnectedFromPhoton");
        }
    }

    internal static void Drop()
    {
        ExitRoom();
        connectionStateDetailed = ClientState.Disconnected;
    }

    #endregion

    #region Rooms

    public static RoomInfo[] GetRoomList()
    {
        return connectionStateDetailed == ClientState.JoinedLobby
            ? PhotonServer.Rooms.Where(r => r.IsVisible && r.IsOpen && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)).Select(r => r.Listing()).ToArray()
            : new RoomInfo[0];
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!OnMaster())
        {
            return false;
        }
        roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        if (PhotonServer.Rooms.Any(r => r.Name == roomName))
        {
            PhotonServer.Send("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
            return true;
        }
        roomOptions ??= new RoomOptions();
        var created = new Room
        {
            Name = roomName,
            MaxPlayers = roomOptions.MaxPlayers,
            IsOpen = roomOptions.IsOpen,
            IsVisible = roomOptions.IsVisible,
            LobbyKeys = roomOptions.CustomRoomPropertiesForLobby ?? new string[0]
        };
        PhotonServer.MergeProperties(created.CustomProperties, roomOptions.CustomRoomProperties);
        PhotonServer.Rooms.Add(created);
        Enter(created);
        PhotonServer.Send("OnCreatedRoom");
        PhotonServer.Send("OnJoinedRoom");
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!OnMaster())
        {
            return false;
        }
        var target = PhotonServer.Rooms.FirstOrDefault(r => r.Name == roomName);
        if (target == null || !target.IsOpen || (target.MaxPlayers > 0 && target.PlayerCount >= target.MaxPlayers))
        {
            var failure = target == null ? new object[] { (short)32758, "Game does not exist" }
                : !target.IsOpen ? new object[] { (short)32764, "Game closed" }
                : new object[] { (short)32765, "Game full" };
            PhotonServer.Send("OnPhotonJoinRoomFailed", failure);
            return true;
        }
        Enter(target);
        PhotonServer.Send("OnJoinedRoom");
        return true;
    }

    /// <summary>
    /// becomeInactive is ignored here; in PUN 1 it keeps the player as inactive for a later rejoin
    /// when the room allows it.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (room == null)
        {
            return false;
        }
        ExitRoom();
        PhotonServer.Send("OnLeftRoom");
        ToMaster();
        return true;
    }

    private static bool OnMaster() => room == null && connected;

    private static void Enter(Room joined)
    {
        joined.Join(player);
        room = joined;
        connectionStateDetailed = ClientState.Joined;
    }

    private static void ExitRoom()
    {
        room?.Leave(player);
        room = null;
        player.ID = -1;
    }

    #endregion

    // The in-process server answers on the next frame: one frame is the round trip.
    public static int GetPing() => Mathf.CeilToInt(Time.deltaTime * 1000f);

    public static int AllocateViewID() => Math.Max(player.ID, 0) * 1000 + ++_lastViewId;

    internal static void Reset()
    {
        player = new PhotonPlayer(string.Empty, -1);
        room = null;
        connectionStateDetailed = ClientState.PeerCreated;
        autoJoinLobby = true;
        AuthValues = null;
        isMessageQueueRunning = true;
        _lastViewId = 0;
    }
}
