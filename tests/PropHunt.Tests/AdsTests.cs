// Ads and analytics: AdManager through AppodealManager and the ad stand-in, Metrica through AppMetrica; then the ad rules.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AppodealAds.Unity.Api;
using PropHunt;
using PropHunt.Advertisement;
using Xunit;

public class AdsTests
{
    /// <summary>
    /// Replaces the whole Globals.advertsConfig, so an event not listed has no entry. Each tuple
    /// gives one event's name and then its interstitial, rewarded, off and banner weights in that
    /// order.
    /// </summary>
    static void Config(params (string name, int interstitial, int rewarded, int off, int banner)[] events)
    {
        Globals.advertsConfig = new AdvertConfig
        {
            eventConfigs = events.Select(e => new EventAdverts { eventName = e.name, interstitial = e.interstitial, rewarded = e.rewarded, off = e.off, banner = e.banner }).ToArray()
        };
    }

    // Ticks for this long in real time (the fallback timer is a real-time one).
    static void RunFor(World world, double seconds)
    {
        // Elapsed time is checked before each tick, so a seconds value of zero or less ticks
        // nothing.
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds;)
        {
            world.Tick();
            System.Threading.Thread.Sleep(5);
        }
    }

    [Fact]
    public void AnAdRunsTheActionOnceOnTheMainThreadWhenItClosesAndTheVideoHandsItsReward()
    {
        using var world = new World();
        Config(("settings", 1, 0, 0, 0), ("app_launch_first", 1, 0, 0, 0), ("app_launch", 0, 1, 0, 0));
        var runs = new List<int>();
        AdManager.SettingsEnter(() => runs.Add(Environment.CurrentManagedThreadId));
        Assert.Contains("Appodeal: show interstitial", world.Log);
        Assert.Empty(runs);
        // The interstitial closes during these ticks, and the action runs then on the thread
        // calling Tick, which is the test's own, not at the show.
        world.Tick(3);
        Assert.Equal(new[] { Environment.CurrentManagedThreadId }, runs);

        var rewards = new List<double>();
        AdManager.ShowRewardedVideo(rewards.Add);
        world.Tick(3);
        Assert.Equal(new[] { 10.0 }, rewards);

        // Only the log written from here on is checked. With app_launch_first weighted wholly to
        // interstitial and app_launch to rewarded, the first launch shows an interstitial and the
        // second a video. Substring(15) drops the "Appodeal: show " prefix.
        int at = world.Log.Length;
        AdManager.AppLaunch();
        AdManager.AppLaunch();
        Assert.Equal(new[] { "interstitial", "rewarded video" },
            world.Log.Substring(at).Split('\n').Where(l => l.StartsWith("Appodeal: show ")).Select(l => l.Substring(15)));

        // The 3 s timer finds the action already run.
        RunFor(world, 3.3);
        // Single holds only if the timer found the action already run and did not run it again.
        Assert.Single(runs);
        Assert.Single(rewards);
    }

    // The fixed roll r = value * 100 falls in [k, k + 1): the weights are set just around it.
    [Theory]
    [InlineData(1, 0, 1, "interstitial")]
    [InlineData(0, 1, 0, "rewarded video")]
    [InlineData(0, 0, 1, null)]
    public void TheWeightsPickTheAdAtTheRollsEdgesAndTheBannerRollsApart(int interstitialAbove, int rewarded, int bannerAbove, string shown)
    {
        using var world = new World();
        // Seeding 7 and reading twice gives the two rolls the shop call draws after the second
        // InitState(7). The test takes the first as the ad roll k and the second as the banner
        // roll b.
        UnityEngine.Random.InitState(7);
        int k = (int)(UnityEngine.Random.value * 100f), b = (int)(UnityEngine.Random.value * 100f);
        // For (1, 0, 1), interstitial is k + 1, so a roll in [k, k + 1) falls under it, and a
        // banner weight of b + 1 lies above b, so the banner shows. For (0, 1, 0), the roll passes
        // interstitial k and lands in the single rewarded point. For (0, 0, 1), it falls past both
        // into off.
        int interstitial = k + interstitialAbove;
        // Off takes the rest, so the interstitial, rewarded and off weights always sum to 100.
        Config(("shop", interstitial, rewarded, 100 - interstitial - rewarded, b + bannerAbove));
        UnityEngine.Random.InitState(7);
        bool ran = false;
        AdManager.ShopEnter(() => ran = true);

        var shows = world.Log.Split('\n').Where(l => l.StartsWith("Appodeal: show ")).Select(l => l.Substring(15)).ToList();
        // With only a banner or nothing shown, FirstOrDefault gives null, matching the no-ad case.
        Assert.Equal(shown, shows.FirstOrDefault(s => !s.StartsWith("banner")));
        Assert.Equal(bannerAbove == 1, shows.Contains("banner (bottom)"));
        // With no ad the action runs at once; after one, once it closes.
        Assert.Equal(shown == null, ran);
        world.Tick(3);
        Assert.True(ran);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void WithNoAnswerOnlyTheThreeSecondTimerRunsTheActionAndAFailedVideoRunsItAtOnce(bool videoFails)
    {
        using var world = new World();
        Config(("settings", 1, 0, 0, 0), ("shop", 0, 1, 0, 0));
        var runs = new List<int>();
        Action action = () => runs.Add(Environment.CurrentManagedThreadId);
        // The clock starts before the show, so the later wait ends 4.5 s after it.
        var clock = Stopwatch.StartNew();
        if (videoFails)
        {
            // The next video fails, and the action must run at once instead of waiting for the
            // timer.
            Appodeal.FailNext = true;
            AdManager.ShopEnter(action);
        }
        else
        {
            // The SDK never answers: the interstitial's close reaches no listener.
            _ = Singleton<AppodealManager>.Instance;
            Appodeal.setInterstitialCallbacks(null);
            AdManager.SettingsEnter(action);
        }
        // 2.5 s is under the 3 s timer, so with no answer nothing has run yet, while a failed
        // video has already run the action within 0.1 s.
        RunFor(world, videoFails ? 0.1 : 2.5);
        Assert.Equal(videoFails ? 1 : 0, runs.Count);
        // Running until 4.5 s after the show passes the 3 s timer. The action has then run exactly
        // once, and on the ticking thread.
        RunFor(world, 4.5 - clock.Elapsed.TotalSeconds);
        Assert.Equal(new[] { Environment.CurrentManagedThreadId }, runs);
    }

    // The SDK's close comes, then the 3 s timer fires before a frame has run the close's dispatched call.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnAdClosingJustBeforeTheTimerFiresRunsTheActionOnce(bool video)
    {
        using var world = new World();
        Config(("settings", 1, 0, 0, 0), ("shop", 0, 1, 0, 0));
        var ads = Singleton<AppodealManager>.Instance;
        // With both SDK callbacks cleared, only the direct close calls below reach the manager.
        Appodeal.setInterstitialCallbacks(null);
        Appodeal.setRewardedVideoCallbacks(null);
        int runs = 0;
        if (video)
        {
            AdManager.ShopEnter(() => runs++);
            ads.onRewardedVideoClosed(false);
        }
        else
        {
            AdManager.SettingsEnter(() => runs++);
            ads.onInterstitialClosed();
        }
        // Sleeping 3.3 s without ticking lets the timer fire before any frame runs the close's
        // dispatched call. The two ticks then run whatever both queued, and the count must still
        // be 1.
        System.Threading.Thread.Sleep(3300);
        world.Tick(2);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void EachMetricaCallReachesAppMetricaAsTheMethodBuildsIt()
    {
        using var world = new World();
        Metrica.BonusUse(3, true);
        Metrica.MatchStart(Team.Recon, false);
        Metrica.MatchEnd(Team.Delta, false, Metrica.PlayerCondition.healthy);
        Metrica.MatchEnd(Team.Recon, false, Metrica.PlayerCondition.dead);
        Metrica.MatchEnd(Team.Delta, true, Metrica.PlayerCondition.damaged);
        Metrica.MatchLeave(Team.Recon, RoomState.lobby, true);
        Metrica.MatchLeave(Team.Delta, RoomState.finishing, false);
        Metrica.Died(Team.Delta);
        Metrica.Kill();
        Metrica.Segue(Metrica.SegueDestination.more_games);
        Metrica.BuyItem(7);
        Metrica.BuyProduct(2);
        Metrica.RewardedVideo(true, 15f);
        Metrica.RewardedVideo(false, 15f);
        Metrica.Diconnect(ConnectionError.network);
        Metrica.Diconnect(ConnectionError.api);

        // Formats a nested dictionary as {key: value} pairs in their stored order and null as
        // "null", so each event reads as one string.
        string F(object v) => v is Dictionary<string, object> d ? "{" + string.Join(", ", d.Select(p => p.Key + ": " + F(p.Value))) + "}" : v?.ToString() ?? "null";
        // Sixteen calls give fifteen events, because Diconnect with ConnectionError.network
        // reports nothing and only the api cause appears.
        Assert.Equal(new[]
        {
            "use_bonus {3: success}",
            "match_start {recon: old_room}",
            "match_end {delta: lose}",
            "match_end {recon: {lose: dead}}",
            "match_end {delta: {win: damaged}}",
            "match_leave {none: {lobby: alive}}",
            "match_leave {delta: {results: dead}}",
            "died {team: delta}",
            "kill null",
            "segue {destination: more_games}",
            "buy_item {id: 7}",
            "buy_product {id: 2}",
            "rewarded_video {finished: 15}",
            "rewarded_video {cancelled: null}",
            "disconnected {cause: api}",
        }, AppMetrica.Instance.Reported.Select(e => e.Key + " " + F(e.Value)));
    }
}
