// The main menu's jobs through the host's menu scene; then the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using PropHunt;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds its own World, drives the menu by clicks, key presses and ticks, and reads the
/// outcome back from scene objects, PhotonNetwork, PlayerPrefs, AppMetrica reports and the log,
/// disposing the World at the end.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Canvas and Lobby name the objects clicks are sent to; Private is the exact text the password
    /// window's log shows before any try, compared as it stands.
    /// </summary>
    const string Canvas = "Canvas", Lobby = "Lobby", Private = "This room is private and require a password to join.";

    // The menu, signed in, with the configs the connection checker fetches.
    static World Menu()
    {
        var world = new World();
        world.LoadMenu();
        // Waits until both configs exist rather than for a fixed time, and on failure prints the
        // log so far, so a fetch that never finished shows why.
        Assert.True(world.RunUntil(() => Globals.gameConfig != null && Globals.advertsConfig != null), "no configs:\n" + world.Log);
        return world;
    }

    /// <summary>
    /// A property body, so it is looked up again on every read and follows a menu loaded again in
    /// the same test.
    /// </summary>
    static MenuUI Ui => World.Find<MenuUI>();

    static string Text(World world, string path) => world.Obj(path).GetComponent<Text>().text;

    /// <summary>
    /// First throws when the adverts config has no event of that name, so a renamed event fails the
    /// test at that point.
    /// </summary>
    static EventAdverts Ad(string name) => Globals.advertsConfig.eventConfigs.First(e => e.eventName == name);

    // A room made by another client as its menu makes one: RoomProps(random) with the game's start time.
    static RoomInfo AddRoom(string name, int maxPlayers, params (string key, object value)[] props)
    {
        // Starts from the props this menu would send in random mode, so the listed room has the
        // same keys as one the menu creates.
        var all = Ui.RoomProps(RoomCreateMode.random);
        // GameStart is stamped with the current network time, so the room's time left counts from
        // now; a caller can still pass its own GameStart.
        all["GameStart"] = (float)PhotonNetwork.time;
        // Caller props are written after the defaults, so any key given here replaces the
        // RoomProps value.
        props.ToList().ForEach(p => all[p.key] = p.value);
        return PhotonServer.AddRoom(name, all, maxPlayers);
    }

    static void Escape(World world)
    {
        // MenuUI reads Escape once a frame.
        EngineHost.SetKey(KeyCode.Escape, true);
        world.Tick();
        // Released and ticked again, so one call gives a single frame with Escape down.
        EngineHost.SetKey(KeyCode.Escape, false);
        world.Tick();
    }

    /// <summary>
    /// The index of the first active window in MenusUI, or -1 when none is active; tests compare it
    /// with MenuState values cast to int, so the list order has to follow that enum.
    /// </summary>
    static int Window() => Ui.MenusUI.FindIndex(w => w.activeSelf);

    #region Jobs

    [Fact]
    public void RoomListShowsARowPerRoomWithinOnePeriodOrTheNoRoomsText()
    {
        using var world = Menu();
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.RoomList);
        // The list is rebuilt once per UpdateServerListEach, so each check below waits a whole
        // period before it reads the list.
        var period = World.Find<MainMenu>().UpdateServerListEach;
        world.Wait(period);
        Assert.Equal(bl_GameTexts.NoRoomsCreated, Text(world, "RoomList/NoRooms"));

        // Each added room counts one player, so its row shows 1/max.
        AddRoom("Alpha", 8);
        AddRoom("Beta", 4, ("LevelName", "Hotel"));
        world.Wait(period);
        var rows = world.Obj("RoomList/List").GetComponentsInChildren<bl_RoomInfo>();
        Assert.Equal(new[] { "Alpha 1/8", "Beta 1/4" }, rows.Select(r => r.RoomNameText.text + " " + r.PlayersText.text));
        // The map column shows LevelName, so Beta's override reads Hotel.
        Assert.Equal("Hotel", rows[1].MapNameText.text);
        // Once a row exists the label is emptied, not hidden.
        Assert.Equal("", Text(world, "RoomList/NoRooms"));
    }

    [Fact]
    public void AutoMatchRollsTheLaunchAdThenCreatesAPublicRoomAndLoadsItsScene()
    {
        using var world = Menu();
        var launch = Ad("launch");
        (launch.interstitial, launch.rewarded, launch.off) = (1, 0, 0);
        // The log length before the click, so only what the click writes is searched.
        int at = world.Log.Length;
        world.Click(Lobby, "MainMenu", "AutoMatch");
        Assert.True(World.Shown("SeekingMatch"));
        Assert.Contains("Appodeal: show interstitial", world.Log.Substring(at));
        // Right after the click there is no room yet; it is created or joined on later ticks.
        Assert.Null(PhotonNetwork.room);

        Assert.True(world.RunUntil(() => PhotonNetwork.room != null));
        var room = PhotonNetwork.room;
        // A public room's name is the prefix followed by the first two characters of the player's
        // name.
        Assert.StartsWith("[PUBLIC] " + PhotonNetwork.playerName.Substring(0, 2), room.Name);
        Assert.Equal(Globals.gameConfig.maxRoomPlayers, room.MaxPlayers);
        Assert.Equal(RoundStyle.Cycle, room.CustomProperties["GamePerRounds"]);
        var scene = room.CustomProperties["SceneName"];
        // The scene is loaded after the room exists, so it is waited for by name.
        Assert.True(world.RunUntil(() => SceneManager.GetActiveScene().name == (string)scene));
    }

    [Fact]
    public void HostingCreatesTheRoomWithTheSelectionMergedWithTheScenesConfig()
    {
        using var world = Menu();
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.HostRoom);
        // False steps a selector back and true steps it forward; from the first entry, back wraps
        // to the last, which gives the Hotel map and 8 players asserted below.
        world.Click(Canvas, "MenuUI", "ChangeMap", false);
        world.Click(Canvas, "MenuUI", "ChangeMaxPlayer", false);
        world.Click(Canvas, "MenuUI", "ChangeGamePerRound", true);
        // The fields are set directly with no click; CreateRoom reads them when it runs.
        world.Obj("RoomNameField").GetComponent<InputField>().text = "Den";
        world.Obj("PasswordField").GetComponent<InputField>().text = "pw";
        world.Click(Lobby, "MainMenu", "CreateRoom");

        Assert.True(world.RunUntil(() => PhotonNetwork.room != null));
        var room = PhotonNetwork.room;
        var props = room.CustomProperties;
        // Hotel's own config, looked up by its build index.
        var hotel = Globals.gameConfig.GetConfigForScene(UnityConstants.Scenes.Hotel);
        Assert.Equal(("Den", 8, "Hotel", "Hotel", "pw"), (room.Name, room.MaxPlayers, props["SceneName"], props["LevelName"], props["RoomPassword"]));
        Assert.Equal((RoundStyle.Cycle, RoomState.lobby, 1), (props["GamePerRounds"], props["State"], props["RoundNumber"]));
        Assert.Equal((hotel.matchTime, hotel.startDelay), (props["RoundTime"], props["StartDelay"]));
        // Keeps the RoundTime check meaningful: if Hotel's match time equalled the default, a room
        // built from the default config would pass too.
        Assert.NotEqual(Globals.gameConfig.GetDefaultConfig().matchTime, hotel.matchTime);
        Assert.True(world.RunUntil(() => SceneManager.GetActiveScene().buildIndex == UnityConstants.Scenes.Hotel));
    }

    [Fact]
    public void APasswordRowAsksForThePasswordAndAnOpenRowJoins()
    {
        using var world = Menu();
        AddRoom("Open", 8);
        AddRoom("Locked", 8, ("RoomPassword", "secret"));
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.RoomList);
        world.Wait(World.Find<MainMenu>().UpdateServerListEach);

        // Rows follow the order the rooms were added, so #1 is Locked and #0 is Open.
        world.Click("RoomRow(Clone)#1", "bl_RoomInfo", "EnterRoom");
        Assert.True(World.Shown("RoomPassword"));
        // Before any try, the window's log holds the Private text.
        Assert.Equal(Private, Text(world, "RoomPassword/Log"));
        world.Obj("RoomPasswordField").GetComponent<InputField>().text = "guess";
        // The last argument names the field whose text the handler reads.
        world.Click(Canvas, "MenuUI", "OnRoomPasswordEnter", "RoomPasswordField");
        Assert.Equal("Wrong room password", Text(world, "RoomPassword/Log"));
        // Extra ticks show that a wrong password never leads to a join later.
        world.Tick(2);
        Assert.Null(PhotonNetwork.room);

        // Open has no RoomPassword, so EnterRoom joins it without opening the window.
        world.Click("RoomRow(Clone)#0", "bl_RoomInfo", "EnterRoom");
        Assert.True(world.RunUntil(() => PhotonNetwork.room != null));
        Assert.Equal("Open", PhotonNetwork.room.Name);
    }

    [Theory]
    [InlineData(1, "asia")]
    public void ChangeServerCloudDisconnectsFirstThenConnectsToTheRegionAsked(int id, string region)
    {
        using var world = Menu();
        world.Click(Canvas, "MenuUI", "ChangeServerCloud", id);
        // While connected, the first call only disconnects and logs a retry warning, and the
        // region stays eu.
        Assert.Contains("Warning: Try again, because still not disconnect", world.Log);
        Assert.False(PhotonNetwork.connected);
        Assert.Equal("eu", PhotonServer.Region);
        // Ticks let the disconnect finish before the second call.
        world.Tick(2);

        // Now disconnected, the same id connects to its region (1 gives asia) and goes on into the
        // lobby.
        world.Click(Canvas, "MenuUI", "ChangeServerCloud", id);
        Assert.True(world.RunUntil(() => PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby));
        Assert.Equal(region, PhotonServer.Region);
    }

    [Fact]
    public void WindowsEscapeAdsGdprMoreGamesNameAndQuit()
    {
        using var world = Menu();
        // Each of these windows returns to MainMenu on Escape, with exactly one window active at a
        // time.
        foreach (var w in new[] { MenuState.HostRoom, MenuState.Options, MenuState.Exit })
        {
            world.Click(Canvas, "MenuUI", "ChangeWindow", (int)w);
            Assert.Equal((int)w, Window());
            Assert.Single(Ui.MenusUI, x => x.activeSelf);
            Escape(world);
            Assert.Equal((int)MenuState.MainMenu, Window());
        }
        // Escape on MainMenu opens the Exit window instead of quitting.
        Escape(world);
        Assert.Equal((int)MenuState.Exit, Window());
        world.Click(Canvas, "MenuUI", "QuitGame", false);
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.RoomList);
        // Escape has no effect in RoomList, so the list stays open.
        Escape(world);
        Assert.Equal((int)MenuState.RoomList, Window());

        // Options and Shop roll their ad event (a banner every time here) and report the segue.
        Ad("settings").banner = Ad("shop").banner = 100;
        foreach (var (w, segue) in new[] { (MenuState.Options, "settings"), (MenuState.Shop, "shop") })
        {
            // The log offset, so each banner is counted only for its own window.
            int at = world.Log.Length;
            world.Click(Canvas, "MenuUI", "ChangeWindow", (int)w);
            Assert.Contains("Appodeal: show banner", world.Log.Substring(at));
            // The last AppMetrica event is a segue whose destination names the window just opened.
            Assert.Equal(("segue", segue), (AppMetrica.Instance.Reported.Last().Key, (string)AppMetrica.Instance.Reported.Last().Value["destination"]));
        }

        world.Click(Canvas, "MenuUI", "ShowGdpr");
        Assert.True(World.Shown("Gdpr"));
        world.Click(Canvas, "MenuUI", "HideGdpr");
        Assert.False(World.Shown("Gdpr"));

        world.Click(Canvas, "MenuUI", "ShowMoreGames");
        // More games opens the promo browser at the menu placement and reports a more_games segue.
        Assert.Contains("PromoSDK: open browser at placement menu", world.Log);
        Assert.Equal("more_games", AppMetrica.Instance.Reported.Last().Value["destination"]);

        var name = PhotonNetwork.playerName;
        // NameField was never edited here, so entering it leaves the name unchanged and Shop, the
        // last window opened, still active.
        world.Click(Canvas, "MenuUI", "OnPlayerNameEnter", "NameField");
        world.Tick(2);
        Assert.Equal((name, (int)MenuState.Shop), (PhotonNetwork.playerName, Window()));

        // Only QuitGame(true) sets Application.quitRequested.
        world.Click(Canvas, "MenuUI", "QuitGame", true);
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void KickMessagesShowFromThePrefAndTheGameFlagsAndClose()
    {
        using var world = new World();
        PlayerPrefs.SetInt("Kick", 1);
        // Loads the menu scene by index instead of using Menu(), so nothing waits for configs; the
        // Kick pref is set before the load so the menu finds it when it starts.
        SceneManager.LoadScene(UnityConstants.Scenes.MainMenu);
        world.Tick();
        // The kick flags are set after the first tick and picked up on the next one.
        bl_PhotonGame.Instance.hasPingKick = bl_PhotonGame.Instance.hasAFKKick = true;
        world.Tick();
        Assert.True(World.Shown("KickMessage") && World.Shown("PingKickMessage") && World.Shown("AFKKickMessage"));
        // Showing the messages clears the Kick pref and the AFK flag, while the ping flag stays
        // set until the message is closed.
        Assert.Equal(0, PlayerPrefs.GetInt("Kick"));
        Assert.False(bl_PhotonGame.Instance.hasAFKKick);

        world.Click(Canvas, "MenuUI", "CloseKickMessage");
        // Closing hides every kick message, the max ping one included, and clears the ping flag.
        Assert.False(World.Shown("KickMessage") || World.Shown("PingKickMessage") || World.Shown("MaxPingMessage"));
        Assert.False(bl_PhotonGame.Instance.hasPingKick);
    }

    [Fact]
    public void OptionsLoadSaveOnCloseComeBackAtNextStartAndReset()
    {
        using var world = Menu();
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.Options);
        // Defaults: volume 1, the game's default sensitivity, quality index 3 and frame rate off.
        Assert.Equal((1f, bl_GameData.Instance.DefaultSensitivity, 3, false), Shown(world));
        // Through the controls, as the player moves them.
        Control<Slider>(world, "Volume").value = 0.4f;
        Control<Slider>(world, "Sensitivity").value = 22f;
        Control<Dropdown>(world, "Quality").value = 1;
        Control<Toggle>(world, "FrameRate").isOn = true;
        // Moving a control writes nothing; settings are saved only when the window closes.
        Assert.False(PlayerPrefs.HasKey("ph.settings.volume"));
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.MainMenu);
        // The frame rate toggle is saved as an int, 1 for on.
        Assert.Equal((0.4f, 22f, 1, 1), Saved());

        // A fresh world that keeps PlayerPrefs, as at the next start of the game.
        world.Reset(keepPrefs: true);
        world.LoadMenu();
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.Options);
        Assert.Equal((0.4f, 22f, 1, true), Shown(world));
        // The saved quality is applied to QualitySettings as well as shown.
        Assert.Equal(1, QualitySettings.level);

        world.Click("OptionsUI(Clone)", "OptionsUI", "ResetSettings");
        Assert.Equal((1f, bl_GameData.Instance.DefaultSensitivity, 3, false), Shown(world));
        world.Click(Canvas, "MenuUI", "ChangeWindow", (int)MenuState.MainMenu);
        // Reset shows the defaults at once; they are saved on close, with the frame rate as 0.
        Assert.Equal((1f, bl_GameData.Instance.DefaultSensitivity, 3, 0), Saved());
    }

    /// <summary>
    /// PlayerPrefs returns 0 for a missing key, so an unsaved setting reads as 0 rather than
    /// failing.
    /// </summary>
    static (float, float, int, int) Saved() => (PlayerPrefs.GetFloat("ph.settings.volume"), PlayerPrefs.GetFloat("ph.settings.sensitivity"),
        PlayerPrefs.GetInt("ph.settings.quality"), PlayerPrefs.GetInt("ph.settings.framerate"));

    /// <summary>
    /// Options controls are found by name under the OptionsUI clone.
    /// </summary>
    static T Control<T>(World w, string name) => w.Obj("OptionsUI(Clone)/" + name).GetComponent<T>();

    static (float, float, int, bool) Shown(World w) => (Control<Slider>(w, "Volume").value, Control<Slider>(w, "Sensitivity").value,
        Control<Dropdown>(w, "Quality").value, Control<Toggle>(w, "FrameRate").isOn);

    #endregion

    #region Rules

    // Rooms as "state:start" (start relative to now): the lowest state first, then the least time left.
    [Theory]
    [InlineData("inGame:-200 lobby:100", 1)]
    [InlineData("lobby:100 lobby:-50 lobby:0", 1)]
    [InlineData("finishing:-250 inGame:0 finishing:0", 1)]
    public void AutoMatchJoinsTheLowestStateThenTheLeastTimeLeft(string rooms, int best)
    {
        using var world = Menu();
        // With only off weighted, the launch roll shows no ad and the click goes straight to
        // matching.
        Ad("launch").off = 1;
        Ad("launch").interstitial = Ad("launch").rewarded = 0;
        var list = rooms.Split(' ').Select(r => r.Split(':')).ToList();
        for (int i = 0; i < list.Count; i++)
        {
            // Every room gets RoundTime 300 and a start offset from now: in the second case,
            // starts of +100, -50 and 0 leave 400, 250 and 300 seconds, so R1 wins. Across the
            // cases lobby ranks before inGame and inGame before finishing.
            AddRoom("R" + i, 8, ("RoundTime", 300), ("State", System.Enum.Parse<RoomState>(list[i][0])), ("GameStart", (float)PhotonNetwork.time + float.Parse(list[i][1])));
        }
        // Two ticks so the client's room list holds the new rooms before matching.
        world.Tick(2);
        world.Click(Lobby, "MainMenu", "AutoMatch");
        Assert.True(world.RunUntil(() => PhotonNetwork.room != null));
        Assert.Equal("R" + best, PhotonNetwork.room.Name);
    }

    // Both modes over many draws: every level comes up with its own name and its build index's config.
    [Theory]
    [InlineData(RoomCreateMode.fromUI, RoundStyle.OneMacht)]
    [InlineData(RoomCreateMode.random, RoundStyle.Cycle)]
    public void RoomPropsCarryTheLevelAndItsConfigInBothModes(RoomCreateMode mode, RoundStyle style)
    {
        using var world = Menu();
        // The password field is filled so both modes can be shown to carry "pw".
        world.Obj("PasswordField").GetComponent<InputField>().text = "pw";
        // A fixed seed makes the 40 draws repeat exactly, so the every-level check gives the same
        // result on each run.
        UnityEngine.Random.InitState(5);
        var seen = new HashSet<int>();
        for (int i = 0; i < 40; i++)
        {
            Ui.ChangeMap(true);
            var props = Ui.RoomProps(mode);
            // First throws if SceneName matches no level's scene.
            var level = Scenes.LevelList.First(l => l.scene == (string)props["SceneName"]);
            var config = Globals.gameConfig.GetConfigForScene(level.index);
            seen.Add(level.index);
            Assert.Equal(level.title, props["LevelName"]);
            if (mode == RoomCreateMode.fromUI)
            {
                // In fromUI mode the level is the one the HostRoom map label shows.
                Assert.Equal(Text(world, "HostRoom/Map"), props["LevelName"]);
            }
            Assert.Equal((config.matchTime, config.startDelay, config.lobbyTime, config.minGamePlayers),
                (props["RoundTime"], props["StartDelay"], props["LobbyTime"], props["MinPlayers"]));
            // Round style depends on the mode; password, lobby state and a MaxPing of 1000 are the
            // same in both.
            Assert.Equal((style, "pw", RoomState.lobby, 1000), (props["GamePerRounds"], props["RoomPassword"], props["State"], props["MaxPing"]));
        }
        // Over the 40 draws every level came up at least once.
        Assert.Equal(Scenes.LevelList.Length, seen.Count);
    }

    // Back from the first option shows the last; forward from the last, the first, then the second.
    [Theory]
    [InlineData("ChangeGameMode", "GameMode", "PH", "PH", "PH")]
    [InlineData("ChangeMap", "Map", "Hotel", "Market", "Office")]
    [InlineData("ChangeMaxPlayer", "MaxPlayers", "8 Players", "6 Players", "2 Players")]
    [InlineData("ChangeRoundTime", "RoundTime", "20 Minutes", "10 Minutes", "5 Minutes")]
    [InlineData("ChangeMaxKills", "MaxKills", "200 Kills", "50 Kills", "100 Kills")]
    [InlineData("ChangeMaxPing", "MaxPing", "1000 ms", "100 ms", "200 ms")]
    public void SelectorsWrapAtBothEnds(string selector, string label, string last, string first, string second)
    {
        using var world = Menu();
        var shown = new List<string>();
        // One step back, then two forward: for ChangeMap this shows Hotel, Market, Office.
        // GameMode has a single option, so it shows PH each time.
        foreach (var plus in new[] { false, true, true })
        {
            world.Click(Canvas, "MenuUI", selector, plus);
            shown.Add(Text(world, "HostRoom/" + label));
        }
        Assert.Equal(new[] { last, first, second }, shown);
    }

    // The password must match exactly, the room must have space and its MaxPing must be above the ping.
    [Theory]
    [InlineData("secret", 8, 1000, true, null)]
    [InlineData("Secret", 8, 1000, false, "Wrong room password")]
    [InlineData("secret", 1, 1000, false, "Wrong room password")]
    [InlineData("secret", 8, 10, false, Private)]
    public void PasswordCheck(string typed, int maxPlayers, int maxPing, bool joins, string log)
    {
        using var world = Menu();
        // The room itself, not its listing: a full room is left out of the list (it can fill after the list showed it).
        var room = AddRoom("Locked", maxPlayers, ("RoomPassword", "secret"), ("MaxPing", maxPing));
        world.Tick(2);
        var lobby = World.Find<MainMenu>();
        // The room is given to CheckRoomPassword before the typed text is entered.
        lobby.CheckRoomPassword(room);
        lobby.OnEnterPassword(typed);
        // Cases: "Secret" fails, since the match is exact; a room of max 1 that already holds its
        // one player gives the same log as a wrong password; a MaxPing of 10 leaves the log at
        // Private.
        world.Tick(3);
        Assert.Equal(joins, PhotonNetwork.room != null);
        if (!joins)
        {
            Assert.Equal(log, Text(world, "RoomPassword/Log"));
        }
    }

    #endregion
}
