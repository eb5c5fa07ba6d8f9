/*
 * Keeps the lobby's player panel in step with PhotonNetwork.playerList. While the panel is enabled
 * it polls once a second and creates a LobbyPlayerUI row for each player who has no row yet. Rows
 * are matched by GameObject name, NickName followed by ID, which LobbyPlayerUI.Init sets. Rows
 * take themselves out of the list through RemoveUIPlayer when their player leaves, so polling here
 * only adds rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class LobbyUI: bl_PhotonHelper 
{   
    [Header("References")]
    [SerializeField] Transform _playersPanel;
    [SerializeField] GameObject _playerLobbyPrefab;
    [SerializeField] Text _mapNameTxt;

    [Header("Settings")]
	List<LobbyPlayerUI> _cachePlayerLobby = new List<LobbyPlayerUI>();

	protected override void OnEnable () 
	{
		base.OnEnable ();

		// First runs after one second, then every second until OnDisable cancels it.
		InvokeRepeating ("UpdateLobbyInterface", 1, 1);

        string mapName = RoomProperties.GetSceneName(PhotonNetwork.room);
        _mapNameTxt.text = mapName;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();

        CancelInvoke("UpdateLobbyInterface");
	}

    public void UpdateLobbyInterface()
    {
        var playerList = PhotonNetwork.playerList;
        for (int i = 0; i < playerList.Length; i++)
        {
            if (!ExistPlayerOnLobbyList(playerList[i]))
            {
                AddPlayerUI(playerList[i]);
            }
        }
    }

    LobbyPlayerUI GetPlayerLobbyUI(PhotonPlayer player)
	{
		foreach (var item in _cachePlayerLobby) 
		{
            if (item.gameObject.name == (player.NickName + player.ID))
            {
                return item;
            }
		}
		return null;
	}

    bool ExistPlayerOnLobbyList(PhotonPlayer player)
    {
        foreach (var item in _cachePlayerLobby)
        {
            if (item.gameObject.name == (player.NickName + player.ID))
            {
                return true;
            }
        }
        return false;
    }

    void AddPlayerUI(PhotonPlayer player)
    {
        GameObject go = Instantiate(_playerLobbyPrefab);
        // Init names the GameObject, and ExistPlayerOnLobbyList matches on that name in the next
        // poll.
        go.GetComponent<LobbyPlayerUI>().Init(player, this);

        // Passing false keeps the prefab's local layout values instead of its world position.
        go.transform.SetParent(_playersPanel, false);

        _cachePlayerLobby.Add(go.GetComponent<LobbyPlayerUI>());
    }

    public void RemoveUIPlayer(LobbyPlayerUI pui)
    {
        if (_cachePlayerLobby.Contains(pui))
        {
            _cachePlayerLobby.Remove(pui);
        }
    }
}
