// The connection checker inside the menu scene; then its rules: the timeout, the watchers' order, one fetch at a time.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PropHunt;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WatchdogTests
{
    static ConnectionChecker Checker => Singleton<ConnectionChecker>.Instance;

    static List<(ConnectionState state, ConnectionError error, float time)> Listen()
    {
        var changes = new List<(ConnectionState, ConnectionError, float)>();
        Checker.changed.AddListener(s => changes.Add((s, Checker.m_error, Time.time)));
        return changes;
    }

    // The menu signs in (the harness's frames wait for each reply) before the checker's first ping, one second in.
    static void SignInBeforeFirstPing(World world)
    {
        SceneManager.LoadScene(UnityConstants.Scenes.MainMenu);
        Assert.True(world.RunUntil(() => PhotonNetwork.connected) && Time.time < 1f, "not signed in at once:\n" + world.Log);
    }

    static string[] Requests(World world, int from = 0) => world.Log.Substring(from).Split('\n')
        .Where(l => l.StartsWith("url: " + World.ApiUrl)).Select(l => l.Substring(5 + World.ApiUrl.Length)).ToArray();

    static int Pings(World world) => Requests(world).Count(r => r == "/ping");

    [Fact]
    public void TheServiceLostIsReportedOnceAfterTheTimeoutThenWhatIsMissingIsFetchedInOrderAndTheMenuReturns()
    {
        using var world = new World();
        SignInBeforeFirstPing(world);
        var changes = Listen();
        int at;
        World.StopApi();
        try
        {
            Assert.True(world.RunUntil(() => changes.Count > 0, 7));
            world.Wait(2);
            Assert.Equal(new[] { (ConnectionState.Disconnected, ConnectionError.api) }, changes.Select(c => (c.state, c.error)));
            Assert.True(changes[0].time >= Checker.m_timeout);
            Assert.True(World.Shown("ConnectionErrors/ApiError") && World.Shown("Canvas/Connecting"));

            // CheckConnected closes the windows and, still disconnected, shows the error again.
            world.Obj("ConnectionErrors/PhotonError").SetActive(true);
            world.Click("Lobby", "MainMenu", "CheckConnected");
            Assert.False(World.Shown("ConnectionErrors/PhotonError"));
            Assert.True(World.Shown("ConnectionErrors/ApiError"));
            Assert.Null(Globals.gameConfig);
        }
        finally
        {
            // A ping still in flight would reach the restarted service before the log mark.
            World.Settle();
            at = world.Log.Length;
            World.StartApi();
        }
        Assert.True(world.RunUntil(() => changes.Count == 2 && World.Shown("Canvas/MainMenu")), world.Log);
        Assert.Equal(ConnectionState.Connected, changes[1].state);
        // The profile came with the sign-in: only the ping and the configs are fetched, one a second.
        Assert.Equal(new[] { "/ping", "/config/gameplay", "/config/prices", "/config/adverts" }, Requests(world, at));
        Assert.NotNull(Globals.advertsConfig);
    }

    [Fact]
    public void AfterATimeoutKickTheMenuShowsTheMessageReportsTheCauseAndCheckConnectedClosesIt()
    {
        using var world = new World();
        world.LoadMenu();
        PhotonServer.DropConnection();
        Assert.True(world.RunUntil(() => Checker.m_error == ConnectionError.photon, 1.1f));
        // As the kit does when a level loses the server: the flag, then the menu scene.
        bl_PhotonGame.Instance.hasTimeoutKick = true;
        SceneManager.LoadScene(UnityConstants.Scenes.MainMenu);
        world.Tick(2);
        Assert.True(World.Shown("ConnectionErrors/Disconnected"));
        var report = AppMetrica.Instance.Reported.Last();
        Assert.Equal(("disconnected", "photon"), (report.Key, (string)report.Value["cause"]));

        world.Click("Lobby", "MainMenu", "CheckConnected");
        Assert.False(World.Shown("ConnectionErrors/Disconnected") || bl_PhotonGame.Instance.hasTimeoutKick);
    }

    [Theory]
    [InlineData(NetworkReachability.NotReachable, 2f, ConnectionError.network)]
    [InlineData(NetworkReachability.ReachableViaLocalAreaNetwork, 5f, ConnectionError.photon)]
    public void ADropIsReportedOnceAfterTheTimeoutWithTheFirstFailingWatchersError(NetworkReachability net, float timeout, ConnectionError error)
    {
        using var world = new World();
        Application.internetReachability = net;
        try
        {
            new GameObject("Checker").AddComponent<ConnectionChecker>().m_timeout = timeout;
            var changes = Listen();
            world.Tick();
            world.Wait(timeout - 0.5f);
            Assert.Empty(changes);
            world.Wait(3);
            Assert.Equal(new[] { (ConnectionState.Disconnected, error) }, changes.Select(c => (c.state, c.error)));
            Assert.InRange(changes[0].time, timeout, timeout + 1);
            // The later watchers are neither checked nor fetched.
            Assert.Empty(Requests(world));
        }
        finally
        {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    // Each fetch the service fails once (it is down) is sent again on a later tick.
    [Fact]
    public void AFailedFetchIsSentAgainOnceTheServiceIsBack()
    {
        using var world = new World();
        SignInBeforeFirstPing(world);
        Assert.True(world.RunUntil(() => Pings(world) == 1, 2));
        world.Tick();
        PlayerInfo.Instance = null;
        foreach (var (path, fetched) in new (string, System.Func<bool>)[]
        {
            ("/config/gameplay", () => Globals.gameConfig != null),
            ("/config/prices", () => Globals.priceConfig != null),
            ("/config/adverts", () => Globals.advertsConfig != null),
            ("/user/my", () => PlayerInfo.Instance != null),
        })
        {
            World.StopApi();
            try
            {
                Assert.True(world.RunUntil(() => Requests(world).Contains(path), 2), path);
                World.Settle();
            }
            finally
            {
                World.StartApi();
            }
            Assert.True(world.RunUntil(fetched, 3), path);
        }
    }

    [Fact]
    public void APingUnderWayIsNotSentAgainUntilItSettles()
    {
        using var world = new World();
        SignInBeforeFirstPing(world);
        World.StopApi();
        // The service's address takes connections and answers nothing.
        var hang = new TcpListener(IPAddress.Loopback, new System.Uri(World.ApiUrl).Port);
        hang.Start();
        try
        {
            // Four seconds of frames straight from the engine: the harness's Tick would wait for the reply.
            for (int i = 0; i < 240; i++)
            {
                EngineHost.Tick(World.Dt);
            }
            Assert.Equal(1, Pings(world));
            hang.Stop();
            // The hung ping fails, resolves false, and the next second sends another.
            Assert.True(world.RunUntil(() => Pings(world) >= 3, 3));
        }
        finally
        {
            hang.Stop();
            World.StartApi();
        }
    }
}
