// The tests' harness: a fresh game world per test over the engine, Photon and web stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using PropHunt;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class World : IDisposable
{
    public const float Dt = 1f / 60;
    public static readonly string ApiUrl;
    static Microsoft.AspNetCore.Builder.WebApplication _api;

    // The web stand-in goes down, and comes back on the same address.
    public static void StopApi() => _api.StopAsync().Wait();
    public static void StartApi() => _api = GameApiServer.Start(new Uri(ApiUrl).Port);

    const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly List<(FieldInfo field, object value)> _statics = new();
    static readonly List<ICollection> _emptied = new();
    static readonly IList _coroutines = (IList)typeof(EngineHost).GetField("_coroutines", Statics).GetValue(null);
    static readonly FieldInfo _wait = typeof(Coroutine).GetField("_wait", BindingFlags.Instance | BindingFlags.NonPublic);

    readonly TextWriter _console = Console.Out;
    readonly StringWriter _log = new();
    readonly Commands _commands = new();

    // Before any game type reads the settings (RequestExtension keeps the address it first sees).
    static World()
    {
        // A users file lets the web stand-in come back (StartApi) knowing the users signed in before.
        var users = Path.Combine(Path.GetTempPath(), "prophunt-tests-users-" + Environment.ProcessId + ".json");
        File.Delete(users);
        Environment.SetEnvironmentVariable("GAME_API_USERS", users);
        _api = GameApiServer.Start(0);
        ApiUrl = _api.Urls.First();
        Environment.SetEnvironmentVariable("GAME_API_URL", ApiUrl);
        var prefs = Path.Combine(Path.GetTempPath(), "prophunt-tests-" + Environment.ProcessId + ".json");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { File.Delete(prefs); File.Delete(users); };

        // The statics of the game, kit, SDKs (not Photon: it resets itself) and host before anything runs, to start
        // each test from; closed generics (Singleton<T>, PersistentInstance<T>) too.
        var game = typeof(MainMenu).Assembly;
        var ours = new[] { game, typeof(AppMetrica).Assembly, typeof(Scenes).Assembly };
        var types = new HashSet<Type>(ours.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters && !t.Name.StartsWith("Photon")));
        foreach (var t in types.ToList())
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
            {
                types.Add(b);
            }
        }
        types.UnionWith(types.SelectMany(t => t.GetFields(Statics)).Select(f => f.FieldType).Where(t => t.Assembly == game && t.IsConstructedGenericType).ToList());
        foreach (var type in types.Where(t => ours.Contains(t.Assembly)))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var f in type.GetFields(Statics).Where(f => !f.IsLiteral))
            {
                var value = f.GetValue(null);
                // Collections empty at the start hold only what the game made.
                if (value is ICollection c && !(value is Array) && c.Count == 0)
                {
                    _emptied.Add(c);
                }
                if (!f.IsInitOnly)
                {
                    _statics.Add((f, value));
                }
            }
        }
    }

    public World(bool keepPrefs = false)
    {
        Console.SetOut(_log);
        Reset(keepPrefs);
    }

    // keepPrefs: as a second start of the game.
    public void Reset(bool keepPrefs = false)
    {
        EngineHost.Reset();
        PhotonServer.Reset();
        if (!keepPrefs)
        {
            PlayerPrefs.DeleteAll();
        }
        AppMetrica.Instance.Reported.Clear();
        // The same random state for every test: teams, random levels and ad rolls repeat.
        UnityEngine.Random.InitState(0);
        foreach (var (field, value) in _statics)
        {
            field.SetValue(null, value);
        }
        foreach (var c in _emptied)
        {
            (c as IList)?.Clear();
            (c as IDictionary)?.Clear();
        }
        Scenes.Register();
    }

    public string Log => _log.ToString();

    // A web request in flight holds the clock (up to 10 s): its reply comes in the next frame.
    public void Tick(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            Settle();
            EngineHost.Tick(Dt);
        }
    }

    // Waits (up to 10 s of real time) for the web replies that the game's coroutines wait on.
    public static void Settle() => SpinWait.SpinUntil(() => !_coroutines.Cast<Coroutine>().Any(c => _wait.GetValue(c) is UnityWebRequestAsyncOperation { isDone: false }), 10000);

    public void Wait(float seconds) => Tick((int)Math.Round(seconds / Dt));

    // Each frame is given a moment of real time for other threads.
    public bool RunUntil(Func<bool> condition, float seconds = 10)
    {
        var end = Time.time + seconds;
        while (!condition() && Time.time < end)
        {
            Tick();
            Thread.Sleep(1);
        }
        return condition();
    }

    // The game's start: the menu scene until sign-in, Photon's lobby and the main menu window.
    public void LoadMenu()
    {
        SceneManager.LoadScene(UnityConstants.Scenes.MainMenu);
        Tick();
        Assert.True(RunUntil(() => Shown("Canvas/MainMenu") && PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby), "no main menu:\n" + Log);
    }

    // Auto match from the menu once its configs are in: the room's level, still in its lobby.
    public void EnterLevel()
    {
        LoadMenu();
        Assert.True(RunUntil(() => Globals.gameConfig != null && Globals.priceConfig != null && Globals.advertsConfig != null));
        Click("Lobby", "MainMenu", "AutoMatch");
        Assert.True(RunUntil(() => Find<bl_RoomSettings>() != null), Log);
        Tick();
    }

    public static bool Shown(string path) => Commands.Find(path).activeInHierarchy;

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public GameObject Obj(string path) => Commands.Find(path);

    // The host's click command (a button's call); a refused command throws.
    public void Click(string obj, string component, string method, params object[] args)
    {
        int at = _log.GetStringBuilder().Length;
        var words = new object[] { "click", obj, component, method }.Concat(args)
            .Select(a => "\"" + (a is UnityEngine.Object o ? o.name : Convert.ToString(a, CultureInfo.InvariantCulture)) + "\"");
        _commands.Run(string.Join(" ", words));
        var said = _log.ToString().Substring(at);
        if (said.StartsWith("error: "))
        {
            throw new InvalidOperationException(said);
        }
    }

    public void Dispose() => Console.SetOut(_console);
}
