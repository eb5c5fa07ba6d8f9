// The level scenes: one builder for every level of the build, each with its own props.
using System.Collections.Generic;
using PropHunt.Input.UI;
using UnityEngine;
using UnityEngine.UI;
using GameInput = PropHunt.Input.Input;

public static partial class Scenes
{
    // Each level's props by rarity (0 common .. 4 rare, the SceneProps list each goes in); the first stands before the Delta spawn.
    static readonly Dictionary<string, string[]> LevelProps = new Dictionary<string, string[]>
    {
        ["Market"] = new[] { "Crate", "Barrel", "FruitStand", "Cart", "Scales" },
        ["Office"] = new[] { "OfficeChair", "Desk", "Printer", "WaterCooler", "Plant" },
        ["Open_Office"] = new[] { "Cabinet", "DeskLamp", "Whiteboard", "Sofa", "Bin" },
        ["Hotel"] = new[] { "Suitcase", "Vase", "Armchair", "LuggageCart", "Piano" },
    };

    /// <summary>
    /// An unlisted level name throws at the LevelProps lookup; each call also builds fresh prop
    /// player and hunter prefabs.
    /// </summary>
    public static void Level(string name)
    {
        // The tag lets `Camera.main` find this camera.
        Add<Camera>("Main Camera").tag = "MainCamera";
        Obj("Environment");
        Add<Light>("Light");

        var deltaSpawn = Obj("DeltaSpawn").transform;
        var reconSpawn = Obj("ReconSpawn").transform;
        // The hunters start 20 units behind the Delta spawn at the origin, with the door 15 units
        // back between them.
        reconSpawn.position = new Vector3(0f, 0f, -20f);
        // The hunters wait behind this door for the hide time.
        var door = Add<Animator>("HuntersDoor");
        door.transform.position = new Vector3(0f, 1f, -15f);
        Add<GameModeRefs>("GameModeRefs").huntersDoorAnimator = door;
        door.AddBehaviour(new PlaySoundScript { soundClip = AudioClip.Create("DoorSound", 3f) });
        // The bullets' decals and the guns' casings.
        Add<ObjectPooler>("ObjectPooler");
        // A wall behind the Delta spawn, right of the hunters' line of fire: the orbit camera comes in before layer 10.
        var wall = Add<BoxCollider>("Wall");
        wall.gameObject.layer = 10;
        // From a centre of x 2.2 and a width of 3.6, the wall spans x 0.4 to 4.0 at z -1.5, just
        // behind the Delta spawn.
        wall.center = new Vector3(2.2f, 1.5f, -1.5f);
        wall.size = new Vector3(3.6f, 3f, 0.2f);

        var sceneProps = Add<SceneProps>("SceneProps");
        // The index into this array is the rarity, and each of the five lists is a fresh one.
        var lists = new[] { sceneProps.m_0props = new List<Prop>(), sceneProps.m_1props = new List<Prop>(),
            sceneProps.m_2props = new List<Prop>(), sceneProps.m_3props = new List<Prop>(), sceneProps.m_4props = new List<Prop>() };
        var names = LevelProps[name];
        for (int i = 0; i < names.Length; i++)
        {
            var prop = Obj(names[i], sceneProps.transform);
            // With the Delta spawn at the origin facing +z, the first prop lands at (0, 1.5, 3);
            // the others go to (4i, 0.5, 8), so the last stands at (16, 0.5, 8).
            prop.transform.position = i == 0 ? deltaSpawn.position + deltaSpawn.forward * 3f + Vector3.up * 1.5f : new Vector3(4f * i, 0.5f, 8f);
            // The first stands tall across the ray of a new prop player's camera (1.5 up, 0.9 right of its body).
            prop.AddComponent<BoxCollider>().size = i == 0 ? new Vector3(2f, 3f, 2f) : Vector3.one;
            // View IDs 10 to 14, apart from the game manager's 1.
            prop.AddComponent<PhotonView>().viewID = 10 + i;
            var p = prop.AddComponent<Prop>();
            // Stats grow with rarity: at 0 the prop has 50 health, mass 5 and costs 150; at 4 it
            // has 150 health, mass 25 and costs 350.
            p.m_propHealth = 50f + 25f * i;
            p.m_propMass = 5f + 5f * i;
            p.m_propSkinCost = 150 + 50 * i;
            p.m_propRarity = i;
            lists[i].Add(p);
        }
        // The manual highlight hooks on the rarest prop, for a button.
        Set(Add<HighlightManualTest>("HighlightTest"), ("_go", lists[4][0].gameObject), ("_color", Color.cyan));

        var ui = Obj("GameUI").AddComponent<GameUI>();
        ui.gameObject.AddComponent<Canvas>();
        // The inputs must exist first, because `ScreenControls` places the joystick under the hold
        // button's parent and positions the buttons.
        var input = GameInputs(ui.transform);
        ScreenControls(ui.GetComponent<Canvas>(), input);
        var spectator = Obj("SpectatorCamera", null, false);
        spectator.AddComponent<Camera>();
        var spectatorCamera = spectator.AddComponent<bl_SpectatorCamera>();
        spectatorCamera.Provide = Obj("Overview").transform;
        Set(spectatorCamera, ("_inputInstance", input));

        // The game manager: the room's settings and lobby, the round time and the team RPCs on one view.
        var gm = Obj("GameManager");
        // A fixed view ID for the manager's view, kept apart from the props' IDs 10 to 14.
        gm.AddComponent<PhotonView>().viewID = 1;
        var settings = gm.AddComponent<bl_RoomSettings>();
        var timer = gm.AddComponent<Timer>();
        var lobby = gm.AddComponent<RoomLobby>();
        Set(lobby, ("_timer", timer));
        // The round time component starts disabled.
        gm.AddComponent<bl_RoundTime>().enabled = false;
        gm.AddComponent<bl_RoomMenu>();
        var manager = gm.AddComponent<bl_GameManager>();
        manager.m_propPlayerPrefab = PropPlayerPrefab().GetComponent<PropController>();
        manager.m_hunterPrefab = HunterPrefab();
        manager.m_deltaSpawn = deltaSpawn;
        manager.m_reconSpawn = reconSpawn;
        manager.m_spectatorCamera = spectatorCamera;

        // The UI is wired after the game manager, because it needs the manager's room settings,
        // timer and lobby.
        LevelUI(ui, settings);
        LobbyPanel(ui.transform, timer, lobby);
    }

    static void LevelUI(GameUI ui, bl_RoomSettings settings)
    {
        var t = ui.transform;
        var teams = Obj("Teams", t).transform;
        // The Teams object is the room settings' two-team scoreboard; its labels hold the props'
        // and hunters' scores.
        Set(settings, ("TwoTeamsScoreboard", teams.gameObject));
        ui.Team1ScoreText = Label("Props", teams, "0");
        ui.Team2ScoreText = Label("Hunters", teams, "0");
        var time = Label("RoundTime", t, "");
        Set(time.gameObject.AddComponent<RoundTimeUI>(), ("_timeTxt", time));

        ui.m_constantMessageText = Label("ConstantMessage", t, "");
        ui.m_constantMessageText.gameObject.SetActive(false);
        ui.m_shapeText = Label("Shape", t, "");
        ui.m_shapeText.gameObject.SetActive(false);
        // System feed lines fade out; kill feed lines show their text through bl_KillFeedUI's
        // m_Text.
        var line = LinePrefab<FeedLine>("FeedLine", "NameText");
        line.GetComponent<FeedLine>().m_fade = true;
        ui.m_systemFeed = Feed<FeedUI>("SystemFeed", t, line);
        ui.m_killFeed = Feed<KillFeedUI>("KillFeed", t, LinePrefab<bl_KillFeedUI>("KillFeedLine", "m_Text"));

        ui.m_scoreboardPopUp = Obj("ScoreboardPopUp", t, false);
        ui.m_scoreboardText = Label("Text", ui.m_scoreboardPopUp.transform, "");

        var results = Obj("Results", t, false).transform;
        ui.m_finalUI = results.gameObject.AddComponent<FinalUI>();
        // The results panel gets its rewards list, total, a reward line prefab, the victory and
        // defeat texts and a countdown.
        Set(ui.m_finalUI,
            ("_content", Add<RectTransform>("Rewards", results)), ("_totalSummTxt", Label("Total", results, "0")),
            ("_linePrefab", RewardLinePrefab()), ("_victoryTxt", Label("Victory", results, "Victory!")),
            ("_failTxt", Label("Fail", results, "Defeat")), ("_timerTxt", Label("TimeLeft", results, "")));

        var spectator = Obj("Spectator", t, false).transform;
        ui.SpectatorUI = spectator.gameObject.AddComponent<SpectatorUI>();
        Set(ui.SpectatorUI, ("_targetNameTxt", Label("Target", spectator, "")));
        var killcam = Obj("Killcam", t, false).transform;
        Set(ui.m_killcam = killcam.gameObject.AddComponent<KillcamUI>(),
            ("_targetNameTxt", Label("Target", killcam, "")), ("_killerNameTxt", Label("Killer", killcam, "")));
    }

    static void LobbyPanel(Transform canvas, Timer timer, RoomLobby lobby)
    {
        var t = Obj("Lobby", canvas).transform;
        var info = t.gameObject.AddComponent<RoomInfoUI>();
        Set(info, ("_roomNameTxt", Label("RoomName", t, "")), ("_gameModeTxt", Label("GameMode", t, "")),
            ("_playersTxt", Label("Teams", t, "")), ("_mapNameTxt", Label("MapName", t, "")));
        // The status component shares the game manager's timer and lobby, so it reads the same
        // countdown.
        Set(Add<LobbyStatus>("Status", t), ("_timer", timer), ("_lobby", lobby));

        var row = EngineHost.CreatePrefab("LobbyPlayer");
        // A lobby row prefab with name and ping labels, handed to LobbyUI along with the panel
        // that holds the rows.
        Set(row.AddComponent<LobbyPlayerUI>(), ("NameText", Label("Name", row.transform, "")), ("PingText", Label("Ping", row.transform, "")));
        Set(t.gameObject.AddComponent<LobbyUI>(),
            ("_playersPanel", Obj("Players", t).transform), ("_playerLobbyPrefab", row), ("_mapNameTxt", Label("Map", t, "")));
    }

    // The player's controls: keys through Input, and the on-screen buttons its MobileInputs holds.
    static GameInput GameInputs(Transform canvas)
    {
        var input = Add<GameInput>("Input");
        var t = Obj("Controls", canvas).transform;
        var mobile = input.mobileInputs;
        mobile.interactButton = Button("Interact", t);
        mobile.holdButton = Button("Hold", t);
        mobile.jumpButton = Button("Jump", t);
        mobile.nextButton = Button("Next", t);
        mobile.prevButton = Button("Prev", t);
        // The number of bonus buttons comes from the array the inputs already hold, named from
        // Bonus1.
        for (int i = 0; i < mobile.bonusButtons.Length; i++)
        {
            mobile.bonusButtons[i] = Button("Bonus" + (i + 1), t);
        }
        return input;
    }

    /// <summary>
    /// Unlike the weapon-button overload, this one sets no position or size.
    /// </summary>
    static FP_Button Button(string name, Transform parent)
    {
        var button = Add<FP_Button>(name, parent);
        button.m_icon = button.gameObject.AddComponent<Image>();
        return button;
    }

    static T Feed<T>(string name, Transform parent, GameObject line) where T : FeedUI
    {
        var feed = Add<T>(name, parent);
        // Each feed gets its line prefab and a Lines child as the panel its lines go in.
        Set(feed, ("_linePrefab", line), ("_contentPanel", Obj("Lines", feed.transform).transform));
        return feed;
    }

    // A feed line: its script shows the text in the Text on its own object.
    static GameObject LinePrefab<T>(string name, string textField) where T : Component
    {
        var prefab = EngineHost.CreatePrefab(name);
        prefab.AddComponent<CanvasGroup>();
        // The field named by `textField` gets the Text on the prefab's own object.
        Set(prefab.AddComponent<T>(), (textField, prefab.AddComponent<Text>()));
        return prefab;
    }

    static GameObject RewardLinePrefab()
    {
        var prefab = EngineHost.CreatePrefab("Reward");
        // Each reward line has a label and a sum text.
        Set(prefab.AddComponent<RewardUI>(), ("_labelTxt", Label("Label", prefab.transform, "")), ("_summTxt", Label("Sum", prefab.transform, "")));
        return prefab;
    }
}
