/*
 * Keeps each client's round state in step with the Photon room's custom properties. A state change
 * is written to the room's State property by _ChangeStateMaster and applied on each client by
 * _ChangeStateLocal when the change callback arrives. At inGame that swaps the lobby for a
 * game-mode component, and at finishing it reports the match result. While in game, score and
 * death updates ask the game mode whether the round should end. FinishGame picks the next scene
 * index and sends it to all clients by RPC, and each client then leaves the room or loads that
 * level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using System;
using System.Linq;
using PropHunt;
using RSG;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Room settings and controller handling
/// </summary>
public class bl_RoomSettings : bl_MonoBehaviour, RoomLobby.IDelegate
{
    [Header("References")]
    [SerializeField] private GameObject TwoTeamsScoreboard;

    /// <summary>
    /// Team 1 maps to Delta and team 2 to Recon; both are refreshed from the room's Team1Score and
    /// Team2Score keys in the property callback.
    /// </summary>
    [HideInInspector] public int Team_1_Score = 0;
    [HideInInspector] public int Team_2_Score = 0;
    private bl_RoomMenu RoomMenu;
    private bl_RoundTime TimeManager;
    [HideInInspector] public GameMode m_GameMode;

    private GameUI UIReferences;
    private bl_GameData GameData;

    /// <summary>
    /// Created only when the state becomes inGame. CheckScore runs only while inGame, so it always
    /// finds a component here.
    /// </summary>
    private GameModeBase _gameMode = null;
    /// <summary>
    /// Launched with this object as its delegate, and destroyed once the round moves to inGame.
    /// </summary>
    private RoomLobby _gameLobby = null;
    /// <summary>
    /// The round state starts as lobby, and GetRoomInfo applies the room's stored state only when
    /// it differs from this value.
    /// </summary>
    private RoomState _roomState = RoomState.lobby;

    public RoomState roomState => _roomState;

    #region Initialize
    /// <summary>
    /// Returns before any reference is fetched when there is no connection or room, so every later
    /// callback that needs them assumes Awake got past this check.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // not connected yet
        if (PhotonNetwork.connected == false || PhotonNetwork.room == null) return;
        
        RoomMenu = GetComponent<bl_RoomMenu>();
        TimeManager = GetComponent<bl_RoundTime>();
        UIReferences = GameUI.Instance;
        GameData = bl_GameData.Instance;
        
        _gameLobby = GetComponent<RoomLobby>();

        // The references above must be set first, because GetRoomInfo writes into TimeManager and
        // _gameLobby.
        ResetRoom();
        GetRoomInfo();

        // Launch still reaches the lobby even if GetRoomInfo just moved to inGame, because Destroy
        // only removes it at the end of the frame.
        _gameLobby.Launch(this);

        // isFirstRound is cleared by the FinishGame RPC, so the round-end ad is skipped only for
        // the first scene loaded in a session.
        if(!RoomsManager.Instance.isFirstRound) PropHunt.Advertisement.AdManager.RoundEnd();
    }

    /// <summary>
    /// The master clears the shared room scores, while every client resets only its own player
    /// properties and removes any leftover ragdoll objects.
    /// </summary>
    public void ResetRoom()
    {
        if(PhotonNetwork.isMasterClient)
            RoomProperties.ResetScores(PhotonNetwork.room);
        
        PlayerProperties.ResetProperties(PhotonNetwork.player);

        bl_Ragdoll[] list = FindObjectsOfType<bl_Ragdoll>();
        for (int i = 0; i < list.Length; i++) { Destroy(list[i].gameObject); }
    }

    void GetRoomInfo()
    {
        var cp = PhotonNetwork.room.CustomProperties;
        m_GameMode = GetGameMode;
        TimeManager.m_RoundStyle = (RoundStyle)cp["GamePerRounds"];

        // Restores the saved volume, defaulting to full volume (1.0) when nothing is stored.
        AudioListener.volume = PlayerPrefs.GetFloat("ph.settings.volume", 1.0f);

        _gameLobby.waitTime = RoomProperties.GetLobbyDuration(PhotonNetwork.room);
        _gameLobby.minPlayers = RoomProperties.GetMinPlayers(PhotonNetwork.room);

        // A client joining mid-round finds the stored state already inGame and builds the game
        // mode at once. A stored lobby state matches the initial value and triggers nothing.
        RoomState rs = RoomProperties.GetRoomState(PhotonNetwork.room);
        if (_roomState != rs)
        {
            _ChangeStateLocal(rs);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        bl_EventHandler.OnRoundEnd += OnRoundEnd;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        bl_EventHandler.OnRoundEnd -= OnRoundEnd;
    }
    #endregion

    /// <summary>
    /// The key names checked below are the raw room property names that RoomProperties reads
    /// through GetScore.
    /// </summary>
    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        base.OnPhotonCustomRoomPropertiesChanged( propertiesThatChanged );
        
        if ( propertiesThatChanged.ContainsKey( "Team1Score" ) )
        {
            Team_1_Score = RoomProperties.GetScore( PhotonNetwork.room, Team.Delta );
        }
        if ( propertiesThatChanged.ContainsKey( "Team2Score" ) )
        {
            Team_2_Score = RoomProperties.GetScore( PhotonNetwork.room, Team.Recon );
        }

        // This is the only path by which a state written through _ChangeStateMaster takes effect
        // on each client.
        if ( propertiesThatChanged.ContainsKey( "State" ) )
        {
            RoomState newState = (RoomState) propertiesThatChanged[ "State" ];
            _ChangeStateLocal(newState);
        }

        // Runs after the state is applied, so a batch that switches to inGame already has its game
        // mode when CheckScore is called.
        if ( _roomState == RoomState.inGame )
        {
            CheckScore();
        }
    }

    /// <summary>
    /// Shows, for each team, how many players have zero deaths. For example, three Delta players
    /// with one death among them display as 2.
    /// </summary>
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        if (UIReferences != null)
        {
            var list = PhotonNetwork.playerList;
            var team1 = list.Where(x => PlayerProperties.GetPlayerTeam(x) == Team.Delta && PlayerProperties.GetDeaths(x) == 0);
            var team2 = list.Where(x => PlayerProperties.GetPlayerTeam(x) == Team.Recon && PlayerProperties.GetDeaths(x) == 0);
            UIReferences.Team1ScoreText.text = team1.Count().ToString();
            UIReferences.Team2ScoreText.text = team2.Count().ToString();
        }

        PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
        Hashtable ch = playerAndUpdatedProps[1] as Hashtable;

        // GM_PropHunt reads a wiped team from the players' deaths, so a death is checked here.
        if (ch.ContainsKey(PlayerProperties.Keys.Deaths) && _roomState == RoomState.inGame) CheckScore();

        // A player who turns Ready while a round is running is sent to spectate, and the RPC
        // targets only that player.
        if ( ch.ContainsKey("Ready") 
             && (bool) ch["Ready"] 
             && PhotonNetwork.isMasterClient 
             && _roomState == RoomState.inGame )
        {
            photonView.RPC("JoinSpectator", player);
        }
    }

    /// <summary>
    /// Only a round in progress reacts to a player leaving; in the lobby nothing is checked.
    /// </summary>
    public override void OnPhotonPlayerDisconnected( PhotonPlayer otherPlayer )
    {
        if (_roomState == RoomState.inGame)
        {
            CheckPlayers();
        }
    }

    void CheckScore()
    {
        if ( _gameMode.ShouldFinishRound() )
        {
            TimeManager.FinishRound();
        }
    }

    /// <summary>
    /// Players who are flagged playing and have zero deaths count as alive. If the last living
    /// Recon player leaves, team2 counts 0 and the round restarts.
    /// </summary>
    void CheckPlayers()
    {
        var playersAlive = PhotonNetwork.playerList.Where(x => PlayerProperties.GetPlaying(x) && PlayerProperties.GetDeaths(x) == 0); 
        var team1 = playersAlive.Where(x => PlayerProperties.GetPlayerTeam(x) == Team.Delta);
        var team2 = playersAlive.Where(x => PlayerProperties.GetPlayerTeam(x) == Team.Recon);
        if ( team1.Count() == 0 || team2.Count() == 0 )
        {
            TimeManager.RestartRound();
        }
    }

    /// <summary>
    /// Every client records the scene as played, but only the owner of this view writes the
    /// finishing state for everyone.
    /// </summary>
    void OnRoundEnd()
    {
        RoomsManager.Instance.HasPlayedLevel( RoomProperties.GetRoomScene( PhotonNetwork.room ) );

        if ( isMine )
        {
            _ChangeStateMaster(RoomState.finishing);
        }
        
        StartCoroutine(DisableUI());
    }

    public Team GetWinner => _gameMode.GetWinnerTeam();

    IEnumerator DisableUI()
    {
        yield return new WaitForSeconds(10);
    }

    /// <summary>
    /// Chooses Delta and Recon members and tells each player its side by a targeted RPC. From round
    /// 2 on, players who already had a side switch to the other one, and newcomers fill in toward
    /// the configured ratio.
    /// </summary>
    void _AssignTeams()
    {
        List<PhotonPlayer> players = PhotonNetwork.playerList.ToList();
        Extension.Shuffle(players);
        var deltaPlayers = new List<PhotonPlayer>();
        var reconPlayers = new List<PhotonPlayer>();
        float ratio = PropHunt.Globals.gameConfig.teamRatio;

        Action<List<PhotonPlayer>, List<PhotonPlayer>, float, PhotonPlayer> addToTeam = (deltaList, reconList, teamRatio, newPlayer) =>
        {
            // An empty Recon list makes this a float division by zero, giving NaN (0/0) or
            // Infinity. With NaN every comparison is false, so the first player goes to Recon when
            // the ratio is below 1. With ratio 0.5 the order is Recon, Delta, Recon, Recon, Delta.
            float current = (float)deltaList.Count / reconList.Count;
            if (current > teamRatio)
                reconList.Add(newPlayer);
            else if (current < teamRatio)
                deltaList.Add(newPlayer);
            else if (teamRatio < 1f)
                reconList.Add(newPlayer);
            else
                deltaList.Add(newPlayer);
        };

        if (RoomProperties.GetRoundNumber(PhotonNetwork.room) > 1)
        {
            var playedBefore = players.Where(x => PlayerProperties.GetPlayerTeam(x) == Team.Delta || PlayerProperties.GetPlayerTeam(x) == Team.Recon);
            var pending = players.Except(playedBefore).ToList();

            // teams swap sides every round
            foreach (var member in playedBefore)
            {
                Team team = PlayerProperties.GetPlayerTeam(member);
                if (team == Team.Recon)
                    deltaPlayers.Add(member);
                else if (team == Team.Delta)
                    reconPlayers.Add(member);
            }

            foreach (var member in pending) addToTeam(deltaPlayers, reconPlayers, ratio, member);

            // Caps are floor(n*ratio/(1+ratio)) for Delta and floor(n/(1+ratio)) for Recon. With 7
            // players and ratio 0.5 that is 2 and 4. Random members above each cap are pulled out
            // and placed again with addToTeam.
            if ((float)deltaPlayers.Count / reconPlayers.Count != ratio)
            {
                int maxDelta = Mathf.FloorToInt(players.Count / (1f / ratio + 1f));
                int maxRecon = Mathf.FloorToInt(players.Count / (ratio + 1f));
                // Newcomers placed earlier keep their side; only the members pulled off an
                // oversized team are placed again.
                pending.Clear();

                while (deltaPlayers.Count > maxDelta)
                {
                    int index = UnityEngine.Random.Range(0, deltaPlayers.Count);
                    var moved = deltaPlayers[index];
                    deltaPlayers.RemoveAt(index);
                    pending.Add(moved);
                }

                while (reconPlayers.Count > maxRecon)
                {
                    int index = UnityEngine.Random.Range(0, reconPlayers.Count);
                    var moved = reconPlayers[index];
                    reconPlayers.RemoveAt(index);
                    pending.Add(moved);
                }

                Extension.Shuffle(pending);
                foreach (var member in pending) addToTeam(deltaPlayers, reconPlayers, ratio, member);
            }
        }
        else
        {
            foreach (var member in players) addToTeam(deltaPlayers, reconPlayers, ratio, member);
        }

        // Each Delta member receives its own randomly drawn prop name, so two members may get the
        // same prop.
        SceneProps sceneProps = SceneProps.GetInstance();
        foreach (var member in deltaPlayers)
        {
            string propName = sceneProps.GetRandomProp().GetName();
            photonView.RPC("JoinDelta", member, propName);
        }

        foreach (var member in reconPlayers)
        {
            photonView.RPC("JoinRecon", member);
        }
    }

    /// <summary>
    /// Sides are sent to every player before the state moves to inGame.
    /// </summary>
    public void LaunchGame()
    {
        _AssignTeams();
        _ChangeStateMaster(RoomState.inGame);
    }

    public void SearchAnotherRoom()
    {
        // Leaves for the menu the way the -1 level does.
        FinishGame(-1, false);
    }

    /// <summary>
    /// called by master
    /// </summary>
    void _ChangeStateMaster( RoomState newState )
    {
        RoomProperties.SetRoomState( PhotonNetwork.room, newState ); // dispatches in change handler below

        if ( newState == RoomState.finishing )
        {
            PropHunt.Globals.RefreshConfig();
        }
    }

    /// <summary>
    /// _roomState is assigned only after the switch, so code reached from inside a case still sees
    /// the previous state. Lobby and other states just record the new value.
    /// </summary>
    void _ChangeStateLocal(RoomState newState)
    {
        switch ( newState )
        {
            case RoomState.inGame:
                Destroy(_gameLobby); // won't destroy immediately
                // DestroyImmediate removes the previous game mode before AddGameModeComponent
                // runs, so two game modes never sit on the object together.
                if (_gameMode != null)
                    DestroyImmediate(_gameMode);
                _gameMode = GameModeFactory.AddGameModeComponent( gameObject, GetGameMode );
                TimeManager.enabled = true;
                PropHunt.Metrica.MatchStart(PlayerProperties.GetPlayerTeam(PhotonNetwork.player),
                    RoomsManager.Instance.isFirstRound);
                break;
            case RoomState.finishing:
                // Only players flagged as playing report a result. A player with any death counts
                // as dead; otherwise the local damage manager decides between damaged and healthy.
                if (PlayerProperties.GetPlaying(PhotonNetwork.player))
                {
                    var myTeam = PlayerProperties.GetPlayerTeam(PhotonNetwork.player);
                    PropHunt.Metrica.PlayerCondition condition;
                    if (PlayerProperties.GetDeaths(PhotonNetwork.player) > 0)
                    {
                        condition = PropHunt.Metrica.PlayerCondition.dead;
                    }
                    else
                    {
                        var pdm = FindObjectsOfType<bl_PlayerDamageManager>();
                        // First throws if no damage manager here is isMine.
                        var pdmOffline = pdm.First(x => x.isMine);
                        condition = pdmOffline.isDamaged
                            ? PropHunt.Metrica.PlayerCondition.damaged
                            : PropHunt.Metrica.PlayerCondition.healthy;
                    }

                    PropHunt.Metrica.MatchEnd(myTeam, GetWinner == myTeam, condition);
                    _SaveRoundStat();
                }

                break;
        }
        
        _roomState = newState;
    }

    /// <summary>
    /// Picks the build index that every client loads next: -1 sends them to the main menu. In Cycle
    /// mode, round 1 reloads the scene as round 2, where _AssignTeams swaps sides. Round 2 moves to
    /// the next unplayed scene and resets the room to round 1 in the lobby state.
    /// </summary>
    public void FinishGame()
    {
        RoundStyle roundStyle = TimeManager.m_RoundStyle;
        int level = 0;
        switch ( roundStyle )
        {
            case RoundStyle.OneMacht:
                level = -1;
                break;
            //New round
            case RoundStyle.Rounds:
                level = SceneManager.GetActiveScene().buildIndex;
                break;
            //new random level
            case RoundStyle.Cycle:
                if (RoomProperties.GetRoundNumber( PhotonNetwork.room ) < 2)
                {
                    level = SceneManager.GetActiveScene().buildIndex;
                    RoomProperties.SetRoundNumber( PhotonNetwork.room,
                        RoomProperties.GetRoundNumber( PhotonNetwork.room ) + 1 );
                }
                else
                {
                    var levels = RoomsManager.Instance.GetOrderedLevels(); // scenes not played yet
                    var nextSceneName = levels[0]; // need at least 1 scene
                    level = -1;
                    
                    // Matches by file name without folder or extension; for example, a path ending
                    // in "/Forest.unity" compares as "Forest". If no scene matches, level stays -1
                    // and clients go to the menu.
                    for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
                    {
                        string sceneFilePath = SceneUtility.GetScenePathByBuildIndex(i);
                        int slash = sceneFilePath.LastIndexOf('/');
                        string sceneFileName = sceneFilePath.Substring( slash + 1 );
                        int dot = sceneFileName.LastIndexOf('.');
                        sceneFileName = sceneFileName.Substring( 0, dot );
                    
                        if ( sceneFileName == nextSceneName )
                        {
                            level = i;
                        }
                    }
                    
                    var props = new Hashtable();
                    
                    props["SceneName"] = levels[0];
                    props["LevelName"] = levels[0];
                    props["RoundNumber"] = 1;
                    props["State"] = RoomState.lobby;
                    
                    // Config-supplied properties for the chosen level are merged into the reset
                    // above before the single SetCustomProperties call.
                    props.Merge( Globals.gameConfig.RoomProps( level ) );
                    
                    PhotonNetwork.room.SetCustomProperties( props );
                }
                break;
        }
        
        // AllViaServer sends the choice to every client, including this one, through the server.
        photonView.RPC(nameof(FinishGame), PhotonTargets.AllViaServer, level, false);
    }

    /// <summary>
    /// Every client reloads the current scene by RPC, and the room state is then set back to lobby
    /// for the reloaded round.
    /// </summary>
    public void RestartGame()
    {
        var buildIndex = SceneManager.GetActiveScene().buildIndex;
        
        photonView.RPC(nameof(FinishGame), PhotonTargets.AllViaServer, buildIndex, true);
        _ChangeStateMaster(RoomState.lobby);
    }

    /// <summary>
    /// Runs on every client. Level -1 leaves the room for the main menu. Other levels load only
    /// while still connected, and a lost connection also falls back to the menu.
    /// </summary>
    [PunRPC]
    protected virtual void FinishGame(int nextLevel, bool restart)
    {
        RoomsManager.Instance.isFirstRound = false;
        if (nextLevel == -1)
        {
            PhotonNetwork.LeaveRoom(true);
            bl_UtilityHelper.LoadLevel(UnityConstants.Scenes.MainMenu);
            return;
        }
        
        // server probably disconnect
        if (PhotonNetwork.connected)
        {
            bl_UtilityHelper.LoadLevel(nextLevel);
        }
        else
        {
            bl_UtilityHelper.LoadLevel(UnityConstants.Scenes.MainMenu);
        }
    }

    /// <summary>
    /// Sends this player's round result: team "0" for Delta and "1" otherwise, plus win and alive
    /// as "1"/"0". Kills are added only for Recon players with more than zero.
    /// </summary>
    void _SaveRoundStat()
    {
        Dictionary<string, string> body = new Dictionary<string, string>();
        var player = PhotonNetwork.player;
        var myTeam = PlayerProperties.GetPlayerTeam(player);
        bool isAlive = bl_GameManager.isAlive;
        var wonTeam = bl_GameManager.WonTeam;
        
        body["team"] = (myTeam == Team.Delta) ? "0" : "1";
        body["win"] = (wonTeam == myTeam) ? "1" : "0";
        body["alive"] = (isAlive) ? "1" : "0";
        
        if (myTeam == Team.Recon)
        {
            var myKills = PlayerProperties.GetKills(player);
            if (myKills > 0) body["kills"] = myKills.ToString();
        }
        
        // On success the rewards are shown and their values are added to the player's money, so
        // rewards of 10 and 25 add 35. A failure is only logged and changes nothing.
        ApiManager.SendRequest<Reward[]>(Request.gameEnd, body)
        .Then(x =>
        {
            Debug.Log("success gameend request");
            UIReferences.SetRewards(x);
            int sum = 0;
            foreach (var y in x) sum += y.value;
            PlayerInfo.Instance.money += sum;
        })
        .Catch(e =>
        {
            Debug.Log("failed gameend request: " + e.Message);
        });
    }
}
