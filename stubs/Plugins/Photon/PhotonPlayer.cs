// Stand-in for PUN 1's PhotonPlayer: a player of the in-process server with its custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal PhotonPlayer(string nickName, int id)
    {
        NickName = nickName;
        ID = id;
    }

    public string NickName { get; set; }

    public int ID { get; internal set; }

    public string UserId { get; internal set; }

    public Hashtable CustomProperties { get; } = new Hashtable();

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonServer.MergeProperties(CustomProperties, propertiesToSet);
        PhotonServer.Send("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
    }

    public override string ToString() => $"#{ID:00} '{NickName}'";
}
