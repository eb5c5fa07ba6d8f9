// Stand-in for PUN 1's RoomInfo and Room: a room of the in-process server (Room) and the lobby's view of one (RoomInfo).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class RoomInfo
{
    public string Name { get; internal set; }

    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    public virtual int PlayerCount { get; internal set; }

    public int MaxPlayers { get; internal set; }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal PhotonPlayer MasterClient;
    internal bool IsOpen = true, IsVisible = true;
    internal string[] LobbyKeys;
    private int _lastActor;

    public override int PlayerCount => Players.Count;

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonServer.MergeProperties(CustomProperties, propertiesToSet);
        PhotonServer.Send("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }

    internal PhotonPlayer Join(PhotonPlayer player)
    {
        player.ID = ++_lastActor;
        Players.Add(player);
        MasterClient ??= player;
        return player;
    }

    // Returns the new master client when the leaving player was master and others stay.
    internal PhotonPlayer Leave(PhotonPlayer player)
    {
        Players.Remove(player);
        if (Players.Count == 0)
        {
            PhotonServer.Rooms.Remove(this);
        }
        if (MasterClient != player)
        {
            return null;
        }
        MasterClient = Players.OrderBy(p => p.ID).FirstOrDefault();
        return MasterClient;
    }

    internal RoomInfo Listing()
    {
        var info = new RoomInfo { Name = Name, MaxPlayers = MaxPlayers, PlayerCount = PlayerCount };
        foreach (var pair in CustomProperties)
        {
            // A null key list copies every custom property into the listing. PUN lists only the
            // keys named in CustomRoomPropertiesForLobby, so it shows none when that list is not
            // set.
            if (LobbyKeys == null || LobbyKeys.Contains(pair.Key as string))
            {
                info.CustomProperties.Add(pair.Key, pair.Value);
            }
        }
        return info;
    }
}
