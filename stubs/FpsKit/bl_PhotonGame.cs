// Stand-in for the FPS kit's bl_PhotonGame: the persistent object that remembers why the player came back to the menu.
using UnityEngine;
using UnityEngine.SceneManagement;

public class bl_PhotonGame : MonoBehaviour
{
    public static bl_PhotonGame Instance { get; private set; }

    public bool justLaunched { get; set; } = true;
    public bool hasLeave { get; set; }
    public bool hasTimeoutKick { get; set; }
    public bool hasPingKick { get; set; }
    public bool hasAFKKick { get; set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnLeftRoom()
    {
        hasLeave = true;
    }

    // Losing the server inside a level sends the player back to the menu, which shows the disconnection.
    private void OnDisconnectedFromPhoton()
    {
        if (SceneManager.GetActiveScene().buildIndex != 0)
        {
            hasTimeoutKick = true;
            bl_UtilityHelper.LoadLevel(0);
        }
    }
}
