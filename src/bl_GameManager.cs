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
        PropController player = Instantiate(m_propPlayerPrefab);
        player.transform.SetPositionAndRotation(m_deltaSpawn.position, m_deltaSpawn.rotation);
        _Join(Team.Delta);
        player.ChangeShape(propName);
        GameUI.Instance.SetShape(true);
    }

    [PunRPC]
    void JoinRecon()
    {
        GameObject player = Instantiate(m_hunterPrefab);
        player.transform.SetPositionAndRotation(m_reconSpawn.position, m_reconSpawn.rotation);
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
    }

    void _Join(Team team)
    {
        PhotonNetwork.player.SetTeam(team);
        PhotonNetwork.player.SetPlaying(true);
        isAlive = true;
    }
}
