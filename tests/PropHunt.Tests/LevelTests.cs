// Room lobby and teams, the prop hunt round, round end and next round: the host's level scene, then the rules they rest on.
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using PropHunt;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the room lobby and the round as master of an auto-matched room, with remote players and
/// custom properties set directly. Private methods are reached by reflection.
/// </summary>
public class LevelTests
{
    // An auto-matched room's level, still in its lobby, with these remote players in the room.
    static bl_RoomSettings EnterLevel(World world, params string[] remotes)
    {
        world.EnterLevel();
        foreach (var nick in remotes)
        {
            PhotonServer.AddRemotePlayer(nick);
        }
        return World.Find<bl_RoomSettings>();
    }

    // The master's lobby ends once the remote players are ready and its timer has run out.
    static bl_RoomSettings StartRound(World world)
    {
        var settings = EnterLevel(world, "Bob");
        // Bob must be ready before the lobby will start a round.
        Props(Player("Bob"), "Ready", true);
        world.Wait(30);
        // On failure, the whole log is shown.
        Assert.True(world.RunUntil(() => settings.roomState == RoomState.inGame), world.Log);
        return settings;
    }

    static string Text(World world, string path) => world.Obj(path).GetComponent<Text>().text;

    /// <summary>
    /// Throws if no player has that nick.
    /// </summary>
    static PhotonPlayer Player(string nick) => PhotonNetwork.playerList.First(p => p.NickName == nick);

    static void Props(object target, params object[] pairs)
    {
        // Arguments alternate key, value, key, value; an odd count runs past the end of the array.
        var props = new Hashtable();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            props[pairs[i]] = pairs[i + 1];
        }
        if (target is Room room)
        {
            room.SetCustomProperties(props);
        }
        else
        {
            ((PhotonPlayer)target).SetCustomProperties(props);
        }
    }

    // "D10": team Delta (D, R or N for none), playing (1) or not (0), deaths; the first is the local player, the others remote.
    static PhotonPlayer[] Players(string players)
    {
        var codes = players.Split(' ');
        // The first code is the local player. Later codes are remote players named P0, P1 and so
        // on, reused if already in the room. So "D10 R11 R10" makes the local player Delta, alive
        // and playing, P0 Recon with one death, and P1 Recon alive.
        var list = new[] { PhotonNetwork.player }.Concat(codes.Skip(1).Select((c, i) => PhotonNetwork.playerList.FirstOrDefault(p => p.NickName == "P" + i) ?? PhotonServer.AddRemotePlayer("P" + i))).ToArray();
        for (int i = 0; i < codes.Length; i++)
        {
            var team = codes[i][0] == 'D' ? Team.Delta : codes[i][0] == 'R' ? Team.Recon : Team.None;
            // A code of a single letter means playing with 0 deaths. Deaths are read as one digit.
            Props(list[i], "Team", team, "Playing", codes[i].Length < 2 || codes[i][1] == '1', "Deaths", codes[i].Length < 3 ? 0 : codes[i][2] - '0');
        }
        return list;
    }

    /// <summary>
    /// Invokes a parameterless instance method, public or not, found by name.
    /// </summary>
    static object Call(object target, string method) => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);

    // The team each player is sent to: the local one joins at once, the others get the RPC.
    static Team TeamOf(PhotonPlayer player)
    {
        if (player == PhotonNetwork.player)
        {
            return player.GetPlayerTeam();
        }
        // Any Join RPC other than JoinDelta, JoinSpectator included, counts as Recon. Last throws
        // if the player was sent no Join RPC.
        var rpc = PhotonServer.SentRpcs.Last(r => r.Player == player && r.Method.StartsWith("Join"));
        return rpc.Method == "JoinDelta" ? Team.Delta : Team.Recon;
    }

    #region Jobs

    [Fact]
    public void TheLobbyCountsReadyPlayersThenTheMasterSendsTheTeamsAndTheRoundStarts()
    {
        using var world = new World();
        var settings = EnterLevel(world);
        int ends = 0;
        // Counts how often the lobby timer ends.
        World.Find<Timer>().ended += () => ends++;
        world.Wait(1.1f);
        // Alone in the room, the lobby only waits, and the count it shows is 1.
        Assert.Equal("waiting for players: 1", Text(world, "Lobby/Status"));
        Assert.Equal(PhotonNetwork.room.Name.ToUpper(), Text(world, "Lobby/RoomName"));
        Assert.Equal("0 VS 0", Text(world, "Lobby/Teams"));

        var bob = PhotonServer.AddRemotePlayer("Bob");
        Props(bob, "Ready", true);
        world.Wait(1.1f);
        // With Bob ready, the countdown starts, and after 1.1 s it reads 00:2-something.
        Assert.StartsWith("waiting for match to begin: 00:2", Text(world, "Lobby/Status"));
        var rows = world.Obj("Lobby/Players").GetComponentsInChildren<LobbyPlayerUI>();
        // Rows are named nick plus player ID, with the local player first.
        Assert.Equal(new[] { PhotonNetwork.player.NickName + PhotonNetwork.player.ID, "Bob" + bob.ID }, rows.Select(r => r.name));
        // The local player's row is green.
        Assert.Equal(Color.green, rows[0].GetComponentInChildren<Text>().color);
        Assert.Equal("17", Text(world, rows[0].name + "/Ping")); // a frame of 1/60 s

        world.Wait(29);
        // 29 more seconds end the lobby timer, and the master starts the round.
        Assert.True(world.RunUntil(() => settings.roomState == RoomState.inGame), world.Log);
        var mine = PhotonNetwork.player.GetPlayerTeam();
        // The master puts Bob on the other team through his Join RPC.
        Assert.Equal(mine == Team.Delta ? Team.Recon : Team.Delta, TeamOf(bob));
        Assert.True(PhotonNetwork.player.GetPlaying() && bl_GameManager.isAlive);
        var spawned = World.Find<bl_PlayerSettings>();
        Assert.Equal(mine, spawned.m_Team);
        Assert.True(spawned.GetComponent<PhotonView>().isMine);
        // The prop hunt mode is added to the room settings, and the round clock is switched on.
        Assert.NotNull(settings.GetComponent<GM_PropHunt>());
        Assert.True(settings.GetComponent<bl_RoundTime>().enabled);
        world.Wait(1.1f);
        // Only the local player spawns, so one side counts 1 and the other 0.
        Assert.Contains(Text(world, "Lobby/Teams"), new[] { "1 VS 0", "0 VS 1" });
        // The timer ended once, with no second end.
        Assert.Equal(1, ends);
    }

    [Fact]
    public void TheRoundTellsEachTeamItsPartOpensTheDoorAfterTheHideTimeAndSendsLatePlayersToSpectate()
    {
        using var world = new World();
        StartRound(world);
        // The message depends on which side the shuffle gave the local player.
        if (PhotonNetwork.player.GetPlayerTeam() == Team.Recon)
        {
            Assert.Equal("wait for props to hide", Text(world, "GameUI/ConstantMessage"));
        }
        else
        {
            Assert.Equal("You're Prop. Hide from Hunters", Text(world, "SystemFeed/Lines/FeedLine(Clone)"));
        }
        var door = World.Find<GameModeRefs>().huntersDoorAnimator;
        // At the round's start the hunters' door is last triggered "close".
        Assert.Equal("close", door.lastTrigger);

        world.Wait((int)PhotonNetwork.room.CustomProperties["StartDelay"] + 0.1f); // the level's own hide time (Hotel has an override)
        Assert.Equal("open", door.lastTrigger);
        Assert.Equal("door opened", Text(world, "KillFeed/Lines/KillFeedLine(Clone)"));
        Assert.Equal("Game started", Text(world, "SystemFeed/Lines/FeedLine(Clone)"));
        // Once the door opens, the hiding message is hidden.
        Assert.False(world.Obj("GameUI/ConstantMessage").activeSelf);

        var carl = PhotonServer.AddRemotePlayer("Carl");
        Props(carl, "Ready", true);
        world.Tick(2);
        // Carl is ready after the round has begun, so the master sends him to spectate.
        Assert.Contains(PhotonServer.SentRpcs, r => r.Method == "JoinSpectator" && r.Player == carl);
    }

    [Fact]
    public void AWipedTeamEndsTheRoundWithTheGameEndRewardsThenCycleReplaysTheLevelAsRoundTwo()
    {
        using var world = new World();
        var settings = StartRound(world);
        var mine = PhotonNetwork.player.GetPlayerTeam();
        int level = SceneManager.GetActiveScene().buildIndex, money = PlayerInfo.Instance.money;
        // Bob plays on the other team, so his death alone wipes that team.
        Props(Player("Bob"), "Team", mine == Team.Delta ? Team.Recon : Team.Delta, "Playing", true);
        world.Tick();
        Props(Player("Bob"), "Deaths", 1);
        Assert.True(world.RunUntil(() => world.Obj("GameUI/Results").activeSelf), world.Log);
        Assert.Equal(RoomState.finishing, settings.roomState);
        // The local player's team wins because Bob's team was wiped.
        Assert.Equal(mine, bl_GameManager.WonTeam);
        Assert.True(world.Obj("Results/Victory").activeSelf);
        Assert.False(world.Obj("Results/Fail").activeSelf);
        // Each reward row's second Text holds its amount.
        var sums = world.Obj("Results/Rewards").GetComponentsInChildren<RewardUI>().Select(r => int.Parse(r.GetComponentsInChildren<Text>()[1].text)).ToArray();
        Assert.NotEmpty(sums);
        Assert.Equal(sums.Sum().ToString(), Text(world, "Results/Total"));
        // The rewards are added to the player's money as the results show.
        Assert.Equal(money + sums.Sum(), PlayerInfo.Instance.money);
        Assert.Contains(AppMetrica.Instance.Reported, e => e.Key == "match_end");
        Assert.StartsWith("00:", Text(world, "Results/TimeLeft"));

        // Waits, with a longer limit of 15, for the lobby of the next round once the results
        // close.
        Assert.True(world.RunUntil(() => World.Find<RoomLobby>() != null && !world.Obj("GameUI/Results").activeSelf, 15), world.Log);
        Assert.Equal(level, SceneManager.GetActiveScene().buildIndex);
        // Cycle replays the same level as round two.
        Assert.Equal(2, PhotonNetwork.room.CustomProperties["RoundNumber"]);

        // Round two: the team kept through the reload swaps.
        Assert.Equal(mine, PhotonNetwork.player.GetPlayerTeam());
        // Bob counts as not having played and has no deaths, so he is placed by ratio rather than
        // swapped.
        Props(Player("Bob"), "Deaths", 0, "Playing", false);
        world.Wait(30);
        Assert.True(world.RunUntil(() => World.Find<RoomLobby>() == null), world.Log);
        // The local player played round one, so it swaps sides, and Bob takes the side it left.
        Assert.NotEqual(mine, PhotonNetwork.player.GetPlayerTeam());
        Assert.Equal(mine, TeamOf(Player("Bob")));
    }

    #endregion

    #region Rules

    /// <summary>
    /// Teams follow the ratio of Delta to Recon: at 0.5, 6 players give 2 Delta and 3 give 1. At 1,
    /// 4 players give 2 and the odd third player of 3 goes to Delta.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 6, 2)]
    [InlineData(0.5f, 3, 1)]
    [InlineData(1f, 3, 2)]
    [InlineData(1f, 4, 2)]
    public void FirstRoundTeamsFollowTheConfigRatio(float ratio, int players, int deltas)
    {
        using var world = new World();
        // With the local player included, there are players in all.
        var settings = EnterLevel(world, Enumerable.Range(1, players - 1).Select(i => "P" + i).ToArray());
        // The ratio is set after entering the level, so it wins over the config loaded there.
        Globals.gameConfig.teamRatio = ratio;
        Call(settings, "_AssignTeams");
        Assert.Equal(deltas, PhotonNetwork.playerList.Count(p => TeamOf(p) == Team.Delta));
    }

    // Teams before and after ("?" either side); players who played swap, newcomers and the overflow go by ratio.
    [Theory]
    [InlineData(1f, "D R", "RD", 1)]
    [InlineData(0.5f, "D R R", "R??", 1)]
    [InlineData(0.5f, "R D N", "DRR", 1)]
    [InlineData(0.5f, "D D R R R R", "RR????", 2)]
    public void LaterRoundsSwapSidesAndCapEachTeamByTheRatio(float ratio, string before, string after, int deltas)
    {
        using var world = new World();
        var settings = EnterLevel(world);
        var players = Players(before);
        // Any round number above one makes the assignment swap sides instead of shuffling.
        Props(PhotonNetwork.room, "RoundNumber", 2);
        Globals.gameConfig.teamRatio = ratio;
        // At 0.5 with "D D R R R R", both Delta players swap to Recon, and only 2 of the 4 Recon
        // players can move to Delta. At 0.5 with "R D N", the two swap and the newcomer joins
        // Recon.
        Call(settings, "_AssignTeams");
        var teams = players.Select(TeamOf).ToArray();
        Assert.Equal(deltas, teams.Count(t => t == Team.Delta));
        for (int i = 0; i < after.Length; i++)
        {
            // A '?' leaves that player's team unchecked; only the count above bounds it.
            if (after[i] != '?')
            {
                Assert.Equal(after[i] == 'D' ? Team.Delta : Team.Recon, teams[i]);
            }
        }
    }

    /// <summary>
    /// A team finishes the round only when it has playing players and all of them died. "D01 R10"
    /// has no playing Delta, so it goes on. Delta wins while a playing Delta player is alive, and
    /// Recon wins otherwise, including when no Delta player exists.
    /// </summary>
    [Theory]
    [InlineData("D10 R10", false, Team.Delta)]
    [InlineData("D11 R10", true, Team.Recon)]
    [InlineData("D10 R11", true, Team.Delta)]
    [InlineData("D10 R11 R10", false, Team.Delta)]
    [InlineData("D11 R01", true, Team.Recon)]
    [InlineData("D01 R10", false, Team.Recon)]
    [InlineData("R10 R10", false, Team.Recon)]
    public void AWipedPlayingTeamFinishesTheRoundAndTheHuntersWinWhenEveryPropDied(string players, bool finish, Team winner)
    {
        using var world = new World();
        PhotonNetwork.ConnectUsingSettings("1");
        // A room must exist before Players can set properties.
        PhotonNetwork.CreateRoom("T", new RoomOptions(), null);
        Players(players);
        // The mode is judged on its own object, from the players' properties alone.
        var mode = new GameObject("Mode").AddComponent<GM_PropHunt>();
        Assert.Equal(finish, mode.ShouldFinishRound());
        Assert.Equal(winner, mode.GetWinnerTeam());
    }

    // The last player leaves mid-round; the round restarts when a team has nobody playing and alive.
    [Theory]
    [InlineData("D10 R10 R10", false)]
    [InlineData("D10 R10", true)]
    [InlineData("D10 R11 R10", true)]
    [InlineData("D10 R00 R10", true)]
    public void ALeaverWhoEmptiesATeamRestartsTheRound(string players, bool restart)
    {
        using var world = new World();
        var settings = EnterLevel(world);
        var list = Players(players);
        // The state goes in as a room property, and two frames let the settings pick it up.
        Props(PhotonNetwork.room, "State", RoomState.inGame);
        world.Tick(2);
        Assert.Equal(RoomState.inGame, settings.roomState);
        // Taking the last player out: "D10 R10" leaves Recon empty, "D10 R11 R10" leaves only a
        // dead Recon, and "D10 R00 R10" leaves only one not playing; all three restart. "D10 R10
        // R10" still has a live Recon player, so it goes on.
        PhotonServer.RemoveRemotePlayer(list.Last());
        world.Tick(3);
        Assert.Equal(restart ? RoomState.lobby : RoomState.inGame, PhotonNetwork.room.CustomProperties["State"]);
        // RestartGame reloads the level for everyone.
        Assert.Equal(restart, World.Find<bl_RoomSettings>() != settings);
    }

    // A player who auto-matches into a room whose round already runs gets the mode and the round clock.
    [Fact]
    public void ALatePlayersLevelSetsUpTheRunningRound()
    {
        using var world = new World();
        // The menu has to load both configs before auto-matching.
        world.LoadMenu();
        Assert.True(world.RunUntil(() => Globals.gameConfig != null && Globals.advertsConfig != null));
        // Creates room Alpha with its State already set to inGame, for auto-match to find.
        new Commands().Run("room Alpha 6 State=inGame");
        world.Click("Lobby", "MainMenu", "AutoMatch");
        Assert.True(world.RunUntil(() => World.Find<bl_RoomSettings>() != null), world.Log);
        world.Tick();
        var settings = World.Find<bl_RoomSettings>();
        Assert.Equal("Alpha", PhotonNetwork.room.Name);
        Assert.NotNull(settings.GetComponent<GM_PropHunt>());
        var time = Text(world, "GameUI/RoundTime");
        world.Wait(1.1f);
        // The round clock is running, so its text changes within 1.1 s.
        Assert.NotEqual(time, Text(world, "GameUI/RoundTime"));

        // Only log text written after this point is checked for an exception.
        int at = world.Log.Length;
        Props(PhotonServer.AddRemotePlayer("Bob"), "Deaths", 1);
        world.Tick(2);
        Assert.DoesNotContain("Exception", world.Log.Substring(at));
    }

    /// <summary>
    /// OneMacht sends everyone to the menu (-1) and Rounds replays the level, both keeping round 1.
    /// Cycle replays in round 1 and moves on in round 2, resetting the count to 1.
    /// </summary>
    [Theory]
    [InlineData(RoundStyle.OneMacht, 1, "menu", 1)]
    [InlineData(RoundStyle.Rounds, 1, "same", 1)]
    [InlineData(RoundStyle.Cycle, 1, "same", 2)]
    [InlineData(RoundStyle.Cycle, 2, "next", 1)]
    public void FinishGameLeavesReplaysOrMovesToTheFirstUnplayedLevelByRoundStyle(RoundStyle style, int round, string next, int nextRound)
    {
        using var world = new World();
        var settings = EnterLevel(world, "Bob");
        var current = SceneManager.GetActiveScene();
        settings.GetComponent<bl_RoundTime>().m_RoundStyle = style;
        Props(PhotonNetwork.room, "RoundNumber", round);
        // Marks the current level as played, so the first level in the list that is not the
        // current one counts as unplayed.
        RoomsManager.Instance.HasPlayedLevel(current.name);

        settings.FinishGame();
        // Exactly one FinishGame RPC goes out, and its first argument is the build index to load
        // next.
        var level = (int)PhotonServer.SentRpcs.Single(r => r.Method == "FinishGame").Args[0];
        var unplayed = Scenes.LevelList.Select(l => l.scene).First(s => s != current.name);
        Assert.Equal(next == "menu" ? -1 : next == "same" ? current.buildIndex : Scenes.LevelList.First(l => l.scene == unplayed).index, level);
        Assert.Equal(nextRound, PhotonNetwork.room.CustomProperties["RoundNumber"]);
        Assert.Equal(next == "next" ? unplayed : current.name, PhotonNetwork.room.CustomProperties["SceneName"]);
        if (next == "next")
        {
            Assert.Equal(RoomState.lobby, PhotonNetwork.room.CustomProperties["State"]);
            // Moving to a new level also resets the room to its lobby and takes RoundTime from
            // that level's config.
            Assert.Equal(Globals.gameConfig.GetConfigForScene(level).matchTime, PhotonNetwork.room.CustomProperties["RoundTime"]);
        }
    }

    [Theory]
    [InlineData("GetRoundNumber", 1)]
    [InlineData("GetRoomState", RoomState.lobby)]
    [InlineData("GetGameMode", GameMode.PH)]
    [InlineData("GetRoomScene", "")]
    [InlineData("GetStartRef", 0f)]
    [InlineData("GetMinPlayers", 0)]
    public void RoomPropertiesReadDefaultsForMissingKeys(string getter, object expected)
    {
        using var world = new World();
        PhotonNetwork.ConnectUsingSettings("1");
        PhotonNetwork.CreateRoom("T", new RoomOptions(), null);
        // RoomProperties is found by name in the game's assembly. Each getter is static, takes the
        // room and falls back to a default when the key is absent.
        var properties = typeof(MainMenu).Assembly.GetType("RoomProperties");
        Assert.Equal(expected, properties.GetMethod(getter).Invoke(null, new object[] { PhotonNetwork.room }));
    }

    #endregion
}
