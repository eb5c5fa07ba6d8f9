// Stand-in for the FPS kit's bl_RoomInfo (a row of the menu's room list) and bl_RoomMenu (the level's menu settings).
using UnityEngine;
using UnityEngine.UI;

public class bl_RoomInfo : MonoBehaviour
{
    public Text RoomNameText;
    public Text PlayersText;
    public Text MapNameText;

    private RoomInfo _room;

    public void GetInfo(RoomInfo room)
    {
        _room = room;
        RoomNameText.text = room.Name;
        PlayersText.text = string.Format("{0}/{1}", room.PlayerCount, room.MaxPlayers);
        MapNameText.text = (string)room.CustomProperties[RoomProperties.Keys.SceneDisplayName];
    }

    // The row's join button.
    public void EnterRoom()
    {
        if (string.IsNullOrEmpty((string)_room.CustomProperties[RoomProperties.Keys.RoomPassword]))
        {
            FindObjectOfType<MenuUI>().OnJoinRoom();
            PhotonNetwork.JoinRoom(_room.Name);
        }
        else
        {
            FindObjectOfType<MainMenu>().CheckRoomPassword(_room);
        }
    }
}

public class bl_RoomMenu : MonoBehaviour
{
    public float m_sensitive
    {
        get { return Settings.m_sensitive; }
    }
}
