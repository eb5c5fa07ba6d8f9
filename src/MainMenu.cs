/*
 * Drives the main menu of a Photon multiplayer game, taking the player from startup to a loaded
 * game scene. Awake and GetPlayerName obtain a player name, either from Photon, from the saved
 * profile, or by registering through ApiManager. OnEnterName then connects to Photon, and the
 * lobby callback opens the main menu. From there AutoMatch, CreateRoom or password entry joins or
 * creates a room, and OnJoinedRoom loads that room's scene. Throughout, a ConnectionChecker
 * singleton reports state changes, and _Reconnect keeps retrying Photon until the state leaves
 * Disconnected, then returns to the main menu.
 */
using PropHunt;
using PropHunt.Advertisement;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RSG;
using System.Collections;

public class MainMenu : bl_PhotonHelper
{
    #region Public Variables
    [HeaderAttribute("Photon")]
    public string AppVersion = "1.0";
    /// <summary>
    /// Period in seconds of the repeating room list refresh; it is read once in Awake, so later
    /// changes do not alter the schedule.
    /// </summary>
    public float UpdateServerListEach = 2f;

    [HeaderAttribute("Levels Manager")]
    public List<AllScenes> m_scenes = new List<AllScenes>();

    #endregion


    #region Private Variables
    [SerializeField]
    private MenuUI _interface;
    string playerName;
    private List<GameObject> CacheRoomList = new List<GameObject>();

    private string CachePlayerName = string.Empty;
    [HeaderAttribute("Room Options")]
    private string[] GameModes;//list name of all game modes
    int CurrentGameMode = 0;
    [SerializeField]
    private GameObject PhotonGamePrefab;
    private int CurrentScene;
    private AudioSource BackSource;
    /// <summary>
    /// Room picked in the room list, held between CheckRoomPassword and OnEnterPassword.
    /// </summary>
    RoomInfo checkingRoom;

    private int _currentWindowId;
    /// <summary>
    /// Set only by _CheckDisconnected after a timeout kick; while true, _Reconnect skips its
    /// delayed error message because a disconnection message is already shown.
    /// </summary>
    private bool _isDisconnected;
    /// <summary>
    /// Guards AutoMatch against repeated presses; OnPhotonJoinRoomFailed clears it.
    /// </summary>
    private bool isSeekingMatch;

    /// <summary>
    /// Running reconnection coroutine, or null; _Reconnect clears it when it ends, so Start can
    /// tell whether one is active.
    /// </summary>
    private Coroutine _reconnection;

    #endregion

    void Awake()
    {
        //Show mouse
        bl_UtilityHelper.LockCursor(false);

        //Setting the frame rate
        Application.targetFrameRate = 60;

        //Automaticly request join public lobby
        //This is necessary if you want see rooms list
        PhotonNetwork.autoJoinLobby = true;
        //Get all game mode list name
        GameModes = System.Enum.GetNames(typeof(GameMode));

        //if singleton not exit yes
        if (FindObjectOfType<bl_PhotonGame>() == null)
        {
            //spawn it
            Instantiate(PhotonGamePrefab);
        }

        // Called after the bl_PhotonGame singleton is ensured, since the later menu code reads
        // bl_PhotonGame.Instance.
        GetPlayerName();

        // Looked up by method name; the first refresh comes after 1 second, then one every
        // UpdateServerListEach seconds.
        InvokeRepeating("UpdateServerList", 1, UpdateServerListEach);
    }

    private void Start()
    {
        // Runs before the reconnect check so that _isDisconnected is already set when _Reconnect
        // decides whether to show its message.
        _CheckDisconnected();
        Singleton<ConnectionChecker>.Instance.changed.AddListener(_ConnectionChanged);
        if(Singleton<ConnectionChecker>.Instance.m_currentState == ConnectionState.Disconnected)
        {
            if (_reconnection == null)
            {
                _reconnection = StartCoroutine(_Reconnect());
            }
        }

        // At most one ad event fires per visit, and its flag is cleared afterwards so that
        // returning to the menu does not repeat it.
        if (bl_PhotonGame.Instance.justLaunched)
        {
            AdManager.AppLaunch();
            bl_PhotonGame.Instance.justLaunched = false;
        }
        else if(bl_PhotonGame.Instance.hasLeave)
        {
            AdManager.GameLeave();
            bl_PhotonGame.Instance.hasLeave = false;
        }
    }

    private void OnDestroy()
    {
        Singleton<ConnectionChecker>.Instance.changed.RemoveListener(_ConnectionChanged);
    }

    private void GetPlayerName()
    {
        // A name already held by PhotonNetwork means the player has been through this before, so
        // the menu opens without any API calls.
        if (string.IsNullOrEmpty(PhotonNetwork.playerName))
        {
            var savedCredentials = UserCredentials.Load();
            IPromise<PlayerInfo> register;
            // With no saved credentials, a server-chosen name is fetched and then registered. The
            // register call returns the PlayerInfo that both later handlers receive.
            if(savedCredentials == null)
            {
                register = ApiManager.SendRequest<string>(Request.getName)
                .Then<PlayerInfo>((name) =>
                {
                    var args = new Dictionary<string, string>();
                    args["name"] = name;
                    return ApiManager.SendRequest<PlayerInfo>(Request.register, args);
                });
                // Credentials are saved from the registration result so that the next launch takes
                // the profile branch instead.
                register.Then((res) => { UserCredentials.Save(res.uid, res.token); });
            }
            else
            {
                register = ApiManager.SendRequest<PlayerInfo>(Request.profile);
            }
            // Both branches end here: the username from register or profile starts the Photon
            // connection, and a failure anywhere in the chain shows the API error.
            register.Then((res) => { OnEnterName(res.username); })
                .Catch(e => _interface.ShowConnectionErrorMessage(ConnectionError.api));
        }
        else GoToMainMenu();
    }

    void ConnectPhoton()
    {
        // A connection starts only when not yet connected or when the client is freshly created,
        // so a repeated call while connected does nothing.
        if (!PhotonNetwork.connected || PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
        {
            // The player name is used as the Photon user id; rooms publish it through
            // PublishUserId in _CreateRoom.
            PhotonNetwork.AuthValues = new AuthenticationValues(PhotonNetwork.playerName);
            PhotonNetwork.ConnectUsingSettings(AppVersion);
            _interface.ChangeWindow(MenuState.Connecting);
        }
    }

    /// <summary>
    /// Update room list (every 'UpdateServerListEach' sec)
    /// </summary>
    void UpdateServerList()
    {
        ServerList();
    }

    public void ServerList()
    {
        _interface.UpdateServerList(PhotonNetwork.GetRoomList());
    }

    /// <summary>
    /// Call this to Change the player name in 
    /// the GUI to update player name
    /// </summary>
    public void OnEnterName(string name)
    {
        // Removes newlines typed or pasted into the name before Photon stores it.
        playerName = name.Replace("\n", string.Empty);
        _interface.Fade();
        //save the player name in Photon (This is to use in all other levels)
        PhotonNetwork.playerName = playerName;
        //Once you entered the name, you connect to photon
        ConnectPhoton();
    }

    public void AutoMatch()
    {
        // A second call is ignored until isSeekingMatch is cleared.
        if (isSeekingMatch) return;
        isSeekingMatch = true;
        _interface.OnAutoMatch();
        // _ConnectRandomRoom is passed as the callback that continues the match.
        AdManager.GameLaunch(_ConnectRandomRoom);
    }

    private void _ConnectRandomRoom()
    {
        // RoomsManager is told the next round is the first, before any join or create.
        RoomsManager.Instance.isFirstRound = true;
        var roomList = PhotonNetwork.GetRoomList();
        // Rooms are sorted by their State value, lowest first, then by the least time left in the
        // round. For example, GameStart 100, RoundTime 300 and network time 250 give 150 seconds
        // left. The sort reads lobby-visible properties, so it needs the keys in _PropKeys. It
        // runs lazily, only when First() is called.
        var ordered = roomList.OrderBy(room => {
            var props = room.CustomProperties;
            var state = (RoomState)props["State"];
            return (int)state;
         })
         .ThenBy(room => {
             var props = room.CustomProperties;
             var start = (float)props["GameStart"];
             var time = (int)props["RoundTime"];

             var remaining = start + time - PhotonNetwork.time;
             return remaining;
         });
        // An empty list creates a new room instead of joining one.
        if (roomList.Length > 0)
        {
            PhotonNetwork.JoinRoom(ordered.First().Name);
        }
        else
        {
            CreateRandomRoom();
        }
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        base.OnPhotonRandomJoinFailed(codeAndMsg);
        Debug.Log("Don't found any available room, create one automatically!");
        CreateRandomRoom();
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        // The room filled or closed after the list showed it: auto match can be tried again.
        isSeekingMatch = false;
    }

    public virtual void CreateRoom()
    {
        PhotonNetwork.playerName = playerName;
        var params_ = _interface.RoomProps(RoomCreateMode.fromUI);
        // Room name, size and properties all come from the menu UI.
        _CreateRoom(_interface.roomName, _interface.roomMaxPlayers, params_);
    }

    public void CreateRandomRoom()
    {
        // Builds a name such as "[PUBLIC] Al4821" from the first two characters of the player name
        // and a number from 0 to 9998. The player name must therefore have at least two
        // characters.
        var roomName = string.Format("[PUBLIC] {0}{1}", PhotonNetwork.playerName.Substring(0, 2), UnityEngine.Random.Range(0, 9999));
        var params_ = _interface.RoomProps(RoomCreateMode.random);
        // The room size comes from the global game config, not from the UI.
        _CreateRoom(roomName, Globals.gameConfig.maxRoomPlayers, params_);
        
    }

    protected void _CreateRoom(string roomName, int maxPlayers, ExitGames.Client.Photon.Hashtable roomProperties)
    {
        // MaxPlayers is cast to byte, so only values from 0 to 255 survive. The keys in _PropKeys
        // are published to the lobby so that other clients' room lists can read them for sorting
        // and password checks.
        PhotonNetwork.CreateRoom(roomName, new RoomOptions()
        {
            MaxPlayers = (byte)maxPlayers,
            IsVisible = true,
            IsOpen = true,
            CustomRoomProperties = roomProperties,
            CleanupCacheOnLeave = true,
            CustomRoomPropertiesForLobby = _PropKeys,
            PublishUserId = true

        }, null);
        // The UI switches to the joining state right away; the scene loads later, from
        // OnJoinedRoom.
        _interface.OnJoinRoom();
    }

    public void CheckRoomPassword(RoomInfo room)
    {
        checkingRoom = room;
        _interface.ShowRoomPassField();
    }

    public void OnEnterPassword(string pass)
    {
        if (checkingRoom == null)
        {
           Debug.Log("Checking room is not assigned more!");
            return;
        }
        // A join needs a matching password, a free slot and a ping below the room's MaxPing. With
        // a right password but too high a ping, nothing happens and no message is shown.
        if ((string)checkingRoom.CustomProperties["RoomPassword"] == pass && checkingRoom.PlayerCount < checkingRoom.MaxPlayers)
        {
            if (PhotonNetwork.GetPing() < (int)checkingRoom.CustomProperties["MaxPing"] && checkingRoom.PlayerCount < checkingRoom.MaxPlayers)
            {
                //if the password is correct
                //then join in selected room
                _interface.OnJoinRoom();
                PhotonNetwork.JoinRoom(checkingRoom.Name);
            }
        }
        else
        {
            //if passwor incorrect
            _interface.OnRoomPasswordWrong();
        }
    }

    public void Disconect()
    {
        if (PhotonNetwork.connected)
            PhotonNetwork.Disconnect();
    }

    public void ChangeServerCloud(int id)
    {
        // A connected client is only disconnected here; the region switch needs a second call once
        // the disconnection is done.
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
            Debug.LogWarning("Try again, because still not disconnect");
            return;
        }

        if (PhotonNetwork.PhotonServerSettings.AppID != string.Empty)
        {
            // Ids 0 to 11 map to Photon cloud regions in this order; any other id does nothing.
            switch (id)
            {
                case 0:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.us, AppVersion);
                    break;
                case 1:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.asia, AppVersion);
                    break;
                case 2:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.au, AppVersion);
                    break;
                case 3:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.eu, AppVersion);
                    break;
                case 4:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.jp, AppVersion);
                    break;
                case 5:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.cae, AppVersion);
                    break;
                case 6:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.sa, AppVersion);
                    break;
                case 7:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.usw, AppVersion);
                    break;
                case 8:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.@in, AppVersion);
                    break;
                case 9:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.kr, AppVersion);
                    break;
                case 10:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.ru, AppVersion);
                    break;
                case 11:
                    PhotonNetwork.ConnectToRegion(CloudRegionCode.rue, AppVersion);
                    break;
            }
        }
        else
        {
            Debug.LogWarning("Need your AppId for changer server, please add it in inspector");
        }
    }

    public void LoadLocalLevel(string level)
    {
        Disconect();
        // Photon is disconnected before the local level loads.
        bl_UtilityHelper.LoadLevel(level);
    }

    public void QuitGame()
    {
        Application.Quit();
        Debug.Log("Game Exit, this only work in standalone version");
    }

    private void GoToMainMenu()
    {
        _interface.Fade();
        _interface.ChangeWindow(MenuState.MainMenu);
    }

    IEnumerator MoveToGameScene()
    {
        // Polls once per frame until Photon exposes the joined room, whose properties name the
        // scene.
        while (PhotonNetwork.room == null) //Wait untill Room is ready
        {
            yield return null;
        }
        // Stops Photon from dispatching incoming messages while the level loads, so none reach the
        // menu scene as it unloads.
        PhotonNetwork.isMessageQueueRunning = false;
        bl_UtilityHelper.LoadLevel(RoomProperties.GetRoomScene(PhotonNetwork.room)); //This loads the game mode for Master
    }


    #region Photon Callbacks
    /// <summary>
    /// when connecting to photon server
    /// </summary>
    public override void OnJoinedLobby()
    {
        Debug.Log("We joined the lobby. " + PhotonNetwork.player.UserId);
        _interface.Fade();
        _interface.ChangeWindow(MenuState.MainMenu);
    }

    public override void OnLeftLobby()
    {
        Debug.Log("We left the lobby.");
    }

    void OnReceivedRoomList()
    {
        Debug.Log("We received a new room list, total rooms: " + PhotonNetwork.GetRoomList().Length);
    }

    public override void OnReceivedRoomListUpdate()
    {
        Debug.Log("We received a room list update, total rooms now: " + PhotonNetwork.GetRoomList().Length);
    }

    /// <summary>
    /// when enter in some room
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("We have joined a room.");
        // Scene loading is moved into a coroutine because the room may not be ready inside this
        // callback.
        StartCoroutine(MoveToGameScene()); //we need wait for the PhotonNetwork.room to not be null and contain the 'GameMode' properties
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // Removes the fade on connection failure so the menu is not left dimmed.
        _interface.SetFade(false);
        Debug.LogWarning("OnFailedToConnectToPhoton: " + cause);
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        _interface.SetFade(false);
        Debug.LogWarning("OnConnectionFail: " + cause);
    }

    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();
        Debug.Log("Disconnect from cloud!");
    }

    public override void OnConnectedToPhoton()
    {
        base.OnConnectedToPhoton();
        Debug.Log("Server connection established");
    }

    #endregion

    private void _ConnectionChanged(ConnectionState newState)
    {
        switch (newState)
        {
            case ConnectionState.Connected:
                break;
            case ConnectionState.Disconnected:
                // A Disconnected report shows the checker's error at once and starts the retry
                // loop.
                _interface.ShowConnectionErrorMessage(Singleton<ConnectionChecker>.Instance.m_error);
                _reconnection = StartCoroutine(_Reconnect());
                break;
        }
    }

    private void _CheckDisconnected()
    {
        // A timeout kick set by bl_PhotonGame before returning to the menu is shown and reported
        // to Metrica once, in Start.
        if (bl_PhotonGame.Instance.hasTimeoutKick)
        {
            _isDisconnected = true;
            _interface.ShowDisconnectionMessage();
            Metrica.Diconnect(Singleton<ConnectionChecker>.Instance.m_error);
        }
    }

    public void CheckConnected()
    {
        _interface.CloseConnectionErrorMessage();
        if (Singleton<ConnectionChecker>.Instance.m_currentState == ConnectionState.Disconnected)
        {
            _interface.ShowConnectionErrorMessage(Singleton<ConnectionChecker>.Instance.m_error);
        }
    }

	/// <summary>
	/// Room properties visible in the lobby list. _ConnectRandomRoom reads State, GameStart and
	/// RoundTime, and OnEnterPassword reads RoomPassword and MaxPing, so these keys must stay
	/// listed for those lookups to work on RoomInfo.
	/// </summary>
	private static string[] _PropKeys = new string[]{ "GameStart",
		"RoundTime",
		"GameMode",
		"SceneName",
		"GamePerRounds",
		"LevelName",
		"MaxPing",
		"RoomPassword",
		"State",
		"MinPlayers"
	};

	private IEnumerator _Reconnect()
    {
        // Retries every 0.5 seconds; after 8 seconds in total, which is 16 tries, every further
        // try also shows the connection error.
        float tryPeriod = 0.5f;
        float messageTime = 8f;
        var waiting = new WaitForSeconds(tryPeriod);
        float waitTime = 0f;
        while (Singleton<ConnectionChecker>.Instance.m_currentState == ConnectionState.Disconnected)
        {
            Debug.Log("reconnecting");
            _interface.ChangeWindow(MenuState.Connecting);
            yield return waiting;
            switch (Singleton<ConnectionChecker>.Instance.m_error)
            {
                // Only a Photon error triggers a reconnect call; any other error is waited out
                // until the checker reports a new state.
                case ConnectionError.photon:
                    ConnectPhoton();
                    break;
            }
            waitTime += tryPeriod;
            if(waitTime >= messageTime && !_isDisconnected)
            {
                _interface.ShowConnectionErrorMessage(Singleton<ConnectionChecker>.Instance.m_error);
            }
        }
        // Once the checker leaves Disconnected, the loop ends, the main menu opens, and the field
        // is cleared so a new reconnection can start.
        _interface.Fade();
        _interface.ChangeWindow(MenuState.MainMenu);
        _reconnection = null;
    }

    /// <summary>
    /// Serializable so that m_scenes entries can be edited in the Inspector.
    /// </summary>
    [System.Serializable]
    public class AllScenes
    {
        //name to show in the game UI
        public string m_name;
        //name of the scene
        public string m_SceneName;
        //Preview image of the game level
        public Sprite m_Preview;
    }
}
