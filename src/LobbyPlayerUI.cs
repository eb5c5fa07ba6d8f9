/*
 * Shows one player's row in the room lobby: the name with role, the ping and a ready colour.
 * LobbyUI creates each row and calls Init, which caches the player, names the GameObject NickName
 * followed by ID so LobbyUI can find it again, and draws the row from the player's custom
 * properties. For the local player, a coroutine writes PhotonNetwork.GetPing() into the "Ping"
 * property every second, and that change comes back through OnPhotonPlayerPropertiesChanged. When
 * the cached player disconnects, the row removes itself from LobbyUI's list and destroys its
 * GameObject.
 */
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LobbyPlayerUI : bl_PhotonHelper
{
    /// <summary>
    /// Text colour taken in Init before any ready colouring; a ready remote player's name goes back
    /// to it.
    /// </summary>
    Color _normalColor;
    public Color m_playerColor = Color.green;
    public Color m_inactiveColor = Color.gray;

    [SerializeField] UI.Text NameText;
    [SerializeField] UI.Text PingText;

    private bool _isPlayer;
    PhotonPlayer cachePlayer;
    LobbyUI _interface;


    public void Init(PhotonPlayer player, LobbyUI uir)
    {
        cachePlayer = player;
        gameObject.name = player.NickName + player.ID;
        _interface = uir;
        isInitialized = true;

        // Must be read before _Update, which may recolour NameText.
        _normalColor = NameText.color;
        // Compared by ID, so this is true only on the local player's own row.
        _isPlayer = player.ID == PhotonNetwork.player.ID;

        _Update();

        if (cachePlayer == PhotonNetwork.player)
        {
            StartCoroutine(_UpdatePing(1));
        }
    }

    public void Refresh()
    {
        // A null player means OnPhotonPlayerDisconnected cleared it; the row leaves LobbyUI's list
        // before its GameObject is destroyed.
        if (cachePlayer == null)
        {
            _interface.RemoveUIPlayer(this);
            Destroy(this.gameObject);
            return;
        }

        _Update();
    }

    public void OnClick()
    {
        // Clicking your own row does nothing; any other row opens the scoreboard pop-up for that
        // player.
        if (cachePlayer.ID != PhotonNetwork.player.ID)
            GameUI.Instance.OpenScoreboardPopUp(true, cachePlayer);
    }

    bool isInitialized = false;
    protected override void OnEnable()
    {
        base.OnEnable();

        if (cachePlayer == null && isInitialized)
        {
            Destroy(this.gameObject);
            isInitialized = true;
        }
    }

    public void Destroy()
    {
        Destroy(this.gameObject);
    }

    #region Photon CallBacks
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (otherPlayer == cachePlayer)
        {
            cachePlayer = null;
            Refresh();
        }
    }
    
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // Photon passes the player at index 0 and the changed properties at index 1; only those
        // keys are applied, so values missing from the update leave the row as it was.
        PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
        if (player == cachePlayer)
        {
            Hashtable props = playerAndUpdatedProps[1] as Hashtable;
            _Update(props);
        }
    }
    #endregion

    void _Update(Hashtable playerProps = null)
    {
        // Without an update hashtable, the cached player's full custom properties are used, as in
        // Init and Refresh.
        if(playerProps == null)
        {
            playerProps = cachePlayer.CustomProperties;
        }

        NameText.text = PlayerProperties.NickNameAndRole(cachePlayer);

        if (playerProps.ContainsKey("Ping"))
        {
            PingText.text = playerProps["Ping"].ToString();
        }

        // When Ready is true, the local row takes m_playerColor and other rows keep their original
        // colour; when false, the name greys to m_inactiveColor. Without a "Ready" key the colour
        // is left unchanged.
        if (playerProps.ContainsKey("Ready"))
        {
            var ready = (bool)playerProps["Ready"];
            Color color = _isPlayer ? m_playerColor : _normalColor;
            NameText.color = ready ? color : m_inactiveColor;
        }
    }

    IEnumerator _UpdatePing(float period)
    {
        // One WaitForSeconds is reused on every pass; the loop ends only when the coroutine is
        // stopped along with this component's GameObject.
        WaitForSeconds wait = new WaitForSeconds(period);
        while (true)
        {
            int ping = PhotonNetwork.GetPing();
            Hashtable props = new Hashtable();
            props["Ping"] = ping;
            cachePlayer.SetCustomProperties(props);

            yield return wait;
        }
    }
}
