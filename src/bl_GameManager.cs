using UnityEngine;

/// <summary>
/// The game's own take on the kit's game manager. Sits beside bl_RoomSettings, whose PhotonView
/// carries the team RPCs; each spawns the local player for its team.
/// </summary>
public class bl_GameManager : MonoBehaviour
{
    public static bool isAlive;
    public static Team WonTeam;

    public PropController m_propPlayerPrefab;
    public GameObject m_hunterPrefab;
    public Transform m_deltaSpawn;
    public Transform m_reconSpawn;
    public bl_SpectatorCamera m_spectatorCamera;

    void Awake()
    {
        // The menu stops the queue while the level loads.
        PhotonNetwork.isMessageQueueRunning = true;
    }

    void OnEnable()
    {
        bl_EventHandler.OnRoundEnd += OnRoundEnd;
    }

    void OnDisable()
    {
        bl_EventHandler.OnRoundEnd -= OnRoundEnd;
    }

    void OnRoundEnd()
    {
        WonTeam = GetComponent<bl_RoomSettings>().GetWinner;
    }

    [PunRPC]
    void JoinDelta(string propName)
    {
        PropController player = _Spawn(m_propPlayerPrefab.gameObject, m_deltaSpawn, Team.Delta).GetComponent<PropController>();
        _Join(Team.Delta);
        player.ChangeShape(propName);
        GameUI.Instance.SetShape(true);
    }

    [PunRPC]
    void JoinRecon()
    {
        _Spawn(m_hunterPrefab, m_reconSpawn, Team.Recon);
        _Join(Team.Recon);
    }

    [PunRPC]
    void JoinSpectator()
    {
        PhotonNetwork.player.SetPlaying(false);
        isAlive = false;
        // A spectator may follow anyone.
        m_spectatorCamera.m_team = Team.All;
        m_spectatorCamera.gameObject.SetActive(true);
        // The panel that names whom the camera follows.
        GameUI.Instance.SpectatorUI.gameObject.SetActive(true);
    }

    GameObject _Spawn(GameObject prefab, Transform spawn, Team team)
    {
        // As PhotonNetwork.Instantiate does, the copy's view has this player's ID before its Awake.
        PhotonView view = prefab.GetComponent<PhotonView>();
        view.viewID = PhotonNetwork.AllocateViewID();
        GameObject player = Instantiate(prefab, spawn.position, spawn.rotation);
        view.viewID = 0;
        player.GetComponent<bl_PlayerSettings>().m_Team = team;
        return player;
    }

    void _Join(Team team)
    {
        PhotonNetwork.player.SetTeam(team);
        PhotonNetwork.player.SetPlaying(true);
        isAlive = true;
    }
}
