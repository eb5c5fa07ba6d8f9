/*
 * Drives the main menu: switching windows, editing host-room settings, listing rooms, name and
 * password entry, kick and connection messages, and background music. Each room setting is an
 * index into a serialized options array; the arrow buttons step that index and wrap at both ends.
 * RoomProps turns the current indices, or random ones for random creation, into the Photon room
 * properties hashtable. Names, passwords, the server choice and quitting are passed on to MainMenu
 * (_lobby). MenusUI holds one window per MenuState value and is indexed by the enum's integer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UI = UnityEngine.UI ;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MenuUI : MonoBehaviour
{
    #region Public members
    [SerializeField] MainMenu _lobby;
    public GameObject FadeImage;

    [SerializeField] UI.Text PhotonStatusText;
    [SerializeField] UI.Text PlayerNameText;
    [SerializeField] GameObject RoomInfoPrefab;
    [SerializeField] GameObject PhotonStaticticsUI;
    [SerializeField] GameObject EnterPasswordUI;
    [SerializeField] GameObject PingKickMessageUI;
    [SerializeField] GameObject AFKKickMessageUI;
    [SerializeField] GameObject SeekingMatchUI;
    [SerializeField] Transform RoomListPanel;
    [SerializeField] CanvasGroup CanvasGroupRoot;

    [SerializeField] UI.Text MaxPlayerText;
    [SerializeField] UI.Text RoundTimeText;
    [SerializeField] UI.Text GameModeText;
    [SerializeField] UI.Text MaxKillsText;
    [SerializeField] UI.Text MaxPingText;
    [SerializeField] UI.Text MapNameText;
    [SerializeField] UI.Text RoomPasswordLogText;
    [SerializeField] UI.Text NoRoomText;
    [SerializeField] UI.Image MapPreviewImage;
    [SerializeField] UI.InputField PlayerNameField;
    [SerializeField] UI.InputField RoomNameField;
    [SerializeField] UI.InputField PassWordField;
    [SerializeField] GameObject KickMessageUI;
    [SerializeField] ConnectionErrorMessages DisconnectMessages;
    [SerializeField] GameObject GdprWindow;

    #endregion

    #region Opctions Properties
    string hostName;
    int _maxPlayersSelected;
    int _roomTimeSelected;
    int _roomKillsSelected;
    int _maxPingSelected;
    string[] _gameModes;
    int _gameModeSelected;
    [Header("Room Options")]
    [SerializeField] string RoomNamePrefix = "BelranixRoom {0}";
    /// <summary>
    /// Every selected index starts at 0, so the first entry of each array is the default; room
    /// times are in seconds and are shown divided by 60.
    /// </summary>
    [SerializeField] int[] _maxPlayersOptions = new int[] { 6, 2, 4, 8 };
    [SerializeField] int[] _roomTimeOptions = new int[] { 600, 300, 900, 1200 };
    [SerializeField] int[] _roomKillsOptions = new int[] { 50, 100, 150, 200 };
    [SerializeField] int[] _maxPingOptions = new int[] { 100, 200, 500, 1000 };

    public bool GamePerRounds;
    public bool AutoTeamSelection;
    public bool FriendlyFire;
    public GameObject MaxPingMessageUI;
    #endregion

    /// <summary>
    /// Only the Fade coroutine changes alpha, counting seconds up from 0.
    /// </summary>
    float alpha = 2;
    List<GameObject> CacheRoomList = new List<GameObject>();
    /// <summary>
    /// Index into _lobby.m_scenes for the map chosen in the host window.
    /// </summary>
    int CurrentScene;

    [Header("Audio")]
    [SerializeField] AudioClip BackgroundSound;
    AudioSource BackSource;

    [Header("References")]
    public List<GameObject> MenusUI = new List<GameObject>();
    /// <summary>
    /// Index of the active MenusUI window; GoBack reads it to decide where Escape leads.
    /// </summary>
    int _currentWindowId;
    int m_WeaponFov;


    void Start()
    {
        // Random.Range with ints excludes the upper bound, so the default room name gets a number
        // from 10 to 998.
        hostName = string.Format(RoomNamePrefix, UnityEngine.Random.Range(10, 999));
        RoomNameField.text = hostName;

        // Game modes are the GameMode enum names in declaration order; RoomProps parses the chosen
        // name back into the enum.
        _gameModes = System.Enum.GetNames(typeof(GameMode));

        if (BackgroundSound != null)
        {
            BackSource = gameObject.AddComponent<AudioSource>();
            BackSource.clip = BackgroundSound;
            // Volume starts at 0 so that FadeAudioBack(true) can raise it after Play.
            BackSource.volume = 0;
            BackSource.playOnAwake = false;
            BackSource.loop = true;
        }

        _CheckPingKick();

        if (BackgroundSound != null)
        {
            StartCoroutine(FadeAudioBack(true));
        }

        FadeImage.SetActive(false);
    }

    /// <summary>
    /// Escape is polled here, once a frame.
    /// </summary>
    void Update()
    {
        if (PhotonNetwork.connected)
        {
            PlayerNameText.text = PhotonNetwork.player.NickName;
        }
        _HandleBack();
    }

    public void ChangeAutoTeamSelection(bool b)
    {
        AutoTeamSelection = b;
    }

    public void ChangeFriendlyFire(bool b)
    {
        FriendlyFire = b;
    }

    public void ChangeGamePerRound(bool b)
    {
        GamePerRounds = b;
    }

    public void ChangeRoomName(string t)
    {
        hostName = t;
    }

    /// <summary>
    /// Steps by one and wraps: going back from index 0 lands on the last mode, and going past the
    /// last mode lands on 0.
    /// </summary>
    public void ChangeGameMode(bool plus)
    {

        int add = plus ? 1 : -1;
        _gameModeSelected += add;
        if (_gameModeSelected < 0)
            _gameModeSelected = (_gameModes.Length - 1);
        else if (_gameModeSelected >= _gameModes.Length)
            _gameModeSelected = 0;

        GameModeText.text = _gameModes[_gameModeSelected];
    }

    /// <summary>
    /// Same wrap-around over MainMenu's scene list; the name and the preview sprite come from the
    /// same entry.
    /// </summary>
    public void ChangeMap(bool plus)
    {
        int add = plus ? 1 : -1;
        CurrentScene += add;
        if (CurrentScene < 0)
            CurrentScene = (_lobby.m_scenes.Count - 1);
        else if (CurrentScene >= _lobby.m_scenes.Count)
            CurrentScene = 0;

        MapNameText.text = _lobby.m_scenes[CurrentScene].m_name;
        MapPreviewImage.sprite = _lobby.m_scenes[CurrentScene].m_Preview;
    }

    public void ChangeMaxPlayer(bool plus)
    {
        int add = plus ? 1 : -1;
        _maxPlayersSelected += add;
        if (_maxPlayersSelected < 0)
            _maxPlayersSelected = (_maxPlayersOptions.Length - 1);
        else if (_maxPlayersSelected >= _maxPlayersOptions.Length)
            _maxPlayersSelected = 0;

        MaxPlayerText.text = string.Format("{0} {1}", _maxPlayersOptions[_maxPlayersSelected], bl_GameTexts.Players);
    }

    public void ChangeRoundTime(bool plus)
    {
        int add = plus ? 1 : -1;
        _roomTimeSelected += add;
        if (_roomTimeSelected < 0)
            _roomTimeSelected = (_roomTimeOptions.Length - 1);
        else if (_roomTimeSelected >= _roomTimeOptions.Length)
            _roomTimeSelected = 0;

        // Integer division shows whole minutes, so 600 s reads "10 Minutes" and 90 s would read 1.
        RoundTimeText.text = (_roomTimeOptions[_roomTimeSelected] / 60) + " Minutes";
    }

    public void ChangeMaxKills(bool plus)
    {
        int add = plus ? 1 : -1;
        _roomKillsSelected += add;
        if (_roomKillsSelected < 0)
            _roomKillsSelected = (_roomKillsOptions.Length - 1);
        else if (_roomKillsSelected >= _roomKillsOptions.Length)
            _roomKillsSelected = 0;

        MaxKillsText.text = _roomKillsOptions[_roomKillsSelected] + " Kills";
    }

    /// <summary>
    /// Also wraps at both ends: forward from the last entry returns to 0, and back from 0 goes to
    /// the last. With the four default options, forward from index 3 gives 0, which is 100 ms.
    /// </summary>
    public void ChangeMaxPing(bool forward)
    {
        if (forward)  //next
        {
            if (_maxPingSelected >= _maxPingOptions.Length - 1)
            {
                _maxPingSelected = 0;
            }
            else
            {
                _maxPingSelected += 1 % _maxPingOptions.Length;
            }
        }
        else //back
        {
            if (_maxPingSelected > 0)
            {
                _maxPingSelected -= 1 % _maxPingOptions.Length;
            }
            else
            {
                _maxPingSelected = _maxPingOptions.Length - 1;
            }
        }

        MaxPingText.text = string.Format("{0} ms", _maxPingOptions[_maxPingSelected]);
    }

    public void ChangeServerCloud(int id)
    {
        _lobby.ChangeServerCloud(id);
    }

    #region Events
    public void OnPlayerNameEnter(InputField field = null)
    {
        // A null field or empty text ignores the submit, so no fade starts and the name is not
        // changed.
        if (field == null || string.IsNullOrEmpty(field.text))
            return;

        string n = field.text;
        // Newlines are stripped before the name goes to MainMenu, and the field is emptied after
        // reading.
        n = n.Replace("\n", string.Empty);
        field.text = string.Empty;

        StartCoroutine(Fade(MenuState.MainMenu));
        _lobby.OnEnterName(n);
    }

    public void OnRoomPasswordEnter(InputField pass)
    {
        _lobby.OnEnterPassword(pass.text);
    }

    [EnumAction(typeof(MenuState))]
    public void ChangeWindow(int w)
    {
        _ChangeWindow((MenuState)w);
    }

    public void QuitGame(bool b)
    {
        if(b == true)
        {
            _lobby.QuitGame();
        }
        else
        {
            // Declining to quit returns to the main menu window.
            StartCoroutine(Fade(MenuState.MainMenu, 3.2f));
            _ChangeWindow(MenuState.MainMenu);
        }
        
    }

    public void CloseKickMessage()
    {
        KickMessageUI.SetActive(false);
        MaxPingMessageUI.SetActive(false);
        PingKickMessageUI.SetActive(false);
        // Clearing hasPingKick on the shared bl_PhotonGame instance keeps _CheckPingKick from
        // showing the ping message on a later menu load.
        bl_PhotonGame.Instance.hasPingKick = false;
    }

    public void SetPlayerName(string name)
    {
        PlayerNameField.text = name;
    }

    public void ChangeWindow(MenuState w)
    {
        _ChangeWindow(w);
    }

    public void UpdateServerList(RoomInfo[] ri)
    {
        // Every previous room entry is destroyed before rebuilding, so the list shows only the
        // latest array.
        if (CacheRoomList.Count > 0)
        {
            foreach (var item in CacheRoomList)
            {
                Destroy(item);
            }
            CacheRoomList.Clear();
        }

        if (ri.Length > 0)
        {
            NoRoomText.text = string.Empty;
            for (int i = 0; i < ri.Length; i++)
            {
                var cg = Instantiate(RoomInfoPrefab);
                CacheRoomList.Add(cg);
                // Each entry fills itself from its RoomInfo and is then parented under
                // RoomListPanel without keeping its world position.
                cg.GetComponent<bl_RoomInfo>().GetInfo(ri[i]);
                cg.transform.SetParent(RoomListPanel, false);
            }
        }
        else
        {
            NoRoomText.text = bl_GameTexts.NoRoomsCreated;
        }
    }

    public void OnAutoMatch()
    {
        StartCoroutine(_AutoMatchIE());
    }

    /// <summary>
    /// Turns on the fade overlay with its Animator at double speed and, if Start set up music,
    /// fades the music out.
    /// </summary>
    public void OnJoinRoom()
    {
        FadeImage.SetActive(true);
        FadeImage.GetComponent<Animator>().speed = 2;
        if (BackSource != null)
        {
            StartCoroutine(FadeAudioBack(false));
        }
    }

    public void OnRoomPasswordWrong()
    {
        RoomPasswordLogText.text = "Wrong room password";
    }

    /// <summary>
    /// The EnterPassword entry of MenusUI is the team password window.
    /// </summary>
    public void ShowTeamPassField()
    {
        // Opened by the enum's integer value, so MenusUI must be ordered like MenuState.
        MenusUI[(int)MenuState.EnterPassword].SetActive(true);
    }

    public void CloseTeamPassField()
    {
        MenusUI[(int)MenuState.EnterPassword].SetActive(false);
    }

    public void ShowRoomPassField()
    {
        RoomPasswordLogText.text = "This room is private and require a password to join.";
        // Room passwords use the separate EnterPasswordUI object, not the MenusUI entry.
        EnterPasswordUI.SetActive(true);
    }

    public void CloseRoomPassField()
    {
        EnterPasswordUI.SetActive(false);
    }

    public void Fade()
    {
        StartCoroutine(Fade(MenuState.MainMenu));
    }

    public void SetFade(bool state)
    {
        FadeImage.SetActive(state);
    }
    #endregion

    #region Level Option
    [System.Serializable]
    public class LevelUI
    {
        public GameObject Root;
        public Image Icon;
        public Text LevelNameText;
    }
    #endregion

    #region Private Members
    void _CheckPingKick()
    {
        // The "Kick" PlayerPrefs flag is read and then reset to 0 right away, so the kick message
        // appears only on the first menu load after the flag was set.
        var pK = PlayerPrefs.GetInt("Kick", 0) == 1 ? true : false;
        KickMessageUI.SetActive(pK);
        PingKickMessageUI.SetActive(bl_PhotonGame.Instance.hasPingKick);
        PlayerPrefs.SetInt("Kick", 0);
        // The AFK flag is cleared as soon as its message shows, while the ping flag stays set
        // until CloseKickMessage.
        if (bl_PhotonGame.Instance.hasAFKKick)
        {
            AFKKickMessageUI.SetActive(true);
            bl_PhotonGame.Instance.hasAFKKick = false;
        }
    }

    public void ShowGdpr()
    {
        GdprWindow.gameObject.SetActive(true);
    }

    public void HideGdpr()
    {
        GdprWindow.gameObject.SetActive(false);
    }

    public void ShowMoreGames()
    {
        // Calls OpenBrowser with "menu" on the first PromoSDK found in the scene, then logs a
        // more_games segue.
        var ps = FindObjectOfType<PromoSDK>();
        ps.OpenBrowser("menu");
        PropHunt.Metrica.Segue(PropHunt.Metrica.SegueDestination.more_games);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// These getters read the options arrays at the current indices; roomName and roomPassword read
    /// the input fields directly, so typed edits reach them without ChangeRoomName.
    /// </summary>
    public int roomMaxPlayers
    {
        get { return _maxPlayersOptions[_maxPlayersSelected]; }
    }

    public int roomTime
    {
        get { return (_roomTimeOptions[_roomTimeSelected]); }
    }

    public int roomKills
    {
        get { return _roomKillsOptions[_roomKillsSelected]; }
    }

    public int roomMaxPing
    {
        get { return _maxPingOptions[_maxPingSelected]; }
    }

    public string roomGameMode
    {
        get { return _gameModes[_gameModeSelected]; }
    }

    public string roomName
    {
        get { return RoomNameField.text; }
    }

    public string roomPassword
    {
        get { return PassWordField.text; }
    }

    /// <returns>room config</returns>
    public Hashtable RoomProps(RoomCreateMode creationMode = RoomCreateMode.fromUI)
    {
        // In random mode the map, time and game mode are drawn from their option arrays, and round
        // style is always Cycle.
        int scene = creationMode == RoomCreateMode.random ? UnityEngine.Random.Range(0, _lobby.m_scenes.Count) : CurrentScene;
        int roomTime = creationMode == RoomCreateMode.random ? UnityEngine.Random.Range(0, _roomTimeOptions.Length) : _roomTimeSelected;
        int gmMode = creationMode == RoomCreateMode.random ? UnityEngine.Random.Range(0, _gameModes.Length) : _gameModeSelected;
        // Cycle means per-round play and OneMacht the other style, mapped from GamePerRounds when
        // creating from the UI.
        RoundStyle roundsStyle = creationMode == RoomCreateMode.random ? RoundStyle.Cycle : GamePerRounds ? RoundStyle.Cycle : RoundStyle.OneMacht;

        Hashtable roomProp = new Hashtable();
        // GameMode is stored as the enum value parsed from its name, not as the string shown in
        // the UI.
        roomProp.Add("GameMode", (GameMode)Enum.Parse(typeof(GameMode), _gameModes[gmMode]));
        roomProp.Add("SceneName", _lobby.m_scenes[scene].m_SceneName);
        roomProp.Add("GamePerRounds", roundsStyle);
        roomProp.Add("LevelName", _lobby.m_scenes[scene].m_name);
        roomProp.Add("MaxPing", _maxPingOptions[_maxPingOptions.Length - 1]);
        roomProp.Add("RoomPassword", PassWordField.text);
        // New rooms start in the lobby state at round 1.
        roomProp.Add("State", RoomState.lobby);
        roomProp.Add("RoundNumber", 1);
        // Photon's Merge adds or overwrites, so game-config keys win over same-named keys set
        // above.
        roomProp.Merge(PropHunt.Globals.gameConfig.RoomProps(scene + 1)); // by build index: the levels follow the menu (0)
        return roomProp;
    }

    public void ShowConnectionErrorMessage(ConnectionError error)
    {
        // GetMessageWindow can return null for an error with no window, and then nothing is shown.
        var mw = DisconnectMessages.GetMessageWindow(error);
        if (mw != null)
        {
            mw.gameObject.SetActive(true);
        }
    }

    public void ShowDisconnectionMessage()
    {
        DisconnectMessages.m_disconnectedMessage.gameObject.SetActive(true);
    }

    public void CloseConnectionErrorMessage()
    {
        bl_PhotonGame.Instance.hasTimeoutKick = false;
        DisconnectMessages.CloseWindow();
    }
    #endregion

    #region Selectors
    void _SetUpUI()
    {
        MaxPlayerText.text = string.Format("{0} {1}", _maxPlayersOptions[_maxPlayersSelected], bl_GameTexts.Players);
        RoundTimeText.text = (_roomTimeOptions[_roomTimeSelected] / 60) + " Minutes";
        GameModeText.text = _gameModes[_gameModeSelected];
        MaxKillsText.text = _roomKillsOptions[_roomKillsSelected] + " Kills";
        MapNameText.text = _lobby.m_scenes[CurrentScene].m_name;
        MapPreviewImage.sprite = _lobby.m_scenes[CurrentScene].m_Preview;
        MaxPingText.text = string.Format("{0} ms", _maxPingOptions[_maxPingSelected]);
    }
    #endregion

    #region Coroutine
    IEnumerator _AutoMatchIE()
    {
        SeekingMatchUI.SetActive(true);
        yield return new WaitForSeconds(2);
        SeekingMatchUI.SetActive(false);
    }

    void _ChangeWindow(MenuState window)
    {
        // Each window switch restarts the 3 s Fade timer. The loop then activates only the MenusUI
        // entry whose index equals the enum value and hides all others.
        StartCoroutine(Fade(MenuState.MainMenu, 3));
        int g = (int)window;
        for(int i =0; i < MenusUI.Count; i++)
        {
            MenusUI[i].SetActive(i == g);
        }
        _currentWindowId = g;

        // Entering Options or Shop also notifies the ad manager and logs a navigation event; other
        // windows only switch.
        switch (window)
        {
            case MenuState.Options:
                PropHunt.Advertisement.AdManager.SettingsEnter(null);
                PropHunt.Metrica.Segue(PropHunt.Metrica.SegueDestination.settings);
                break;
            case MenuState.Shop:
                PropHunt.Advertisement.AdManager.ShopEnter(null);
                PropHunt.Metrica.Segue(PropHunt.Metrica.SegueDestination.shop);
                break;
        }
    }

    void _HandleBack()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GoBack();
        }
    }


    /// <summary>
    /// The HostRoom, Options and Exit windows go back to the main menu, and the main menu goes to
    /// Exit. Other windows ignore Escape.
    /// </summary>
    public void GoBack()
    {
        int[] toMainMenu = new int[] { (int)MenuState.HostRoom, (int)MenuState.Options, (int)MenuState.Exit };
        int[] toExit = new int[] { (int)MenuState.MainMenu };
        if (toMainMenu.Contains(_currentWindowId))
        {
            _ChangeWindow(MenuState.MainMenu);
        }
        else if (toExit.Contains(_currentWindowId))
        {
            _ChangeWindow(MenuState.Exit);
        }
    }

    /// <summary>
    /// Counts alpha from 0 up to t seconds of frame time, one frame per step; a second Fade started
    /// meanwhile resets the shared alpha to 0.
    /// </summary>
    IEnumerator Fade(MenuState t_state, float t = 2)
    {
        alpha = 0;
        while (alpha < t)
        {
            alpha += Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator FadeAudioBack(bool up)
    {
        if (up)
        {
            BackSource.Play();
            // Fading in adds 1% of volume per second, so reaching a BackgroundVolume of 0.5 takes
            // about 50 s. Fading out removes 0.5 per second, so a volume of 1 empties in 2 s.
            while (BackSource.volume < Settings.BackgroundVolume)
            {
                BackSource.volume += Time.deltaTime * 0.01f;
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            while (BackSource.volume > 0)
            {
                BackSource.volume -= Time.deltaTime * 0.5f;
                yield return new WaitForEndOfFrame();
            }
        }
    }
    #endregion
}
