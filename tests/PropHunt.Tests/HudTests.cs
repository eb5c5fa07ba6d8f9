// The HUD and the shared helpers: the hunter's HUD and the level's feeds in the host's level scene, and the helpers' rules.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    /// <summary>
    /// Reads the UI Text on the object that world.Obj finds at the given path.
    /// </summary>
    static string Text(World world, string path) => world.Obj(path).GetComponent<Text>().text;

    [Fact]
    public void TheHudFollowsItsSourcesTheFeedsAgeAndAKillReachesTheKillFeedAndKillcam()
    {
        using var world = new World();
        // Spawns the local player alone, so it plays as the hunter.
        var hunter = HunterTests.Spawn(world, true);
        var nick = PhotonNetwork.player.NickName;
        // 12345 money must show as "12.3k", and 42.7 health as "42", with the fraction cut off.
        PlayerInfo.Instance.money = 12345;
        hunter.GetComponent<bl_PlayerDamageManager>().health = 42.7f;
        var time = World.Find<bl_RoundTime>();
        // The round clock is disabled so that its own update cannot move CurrentTime. 125.3 s then
        // shows as "02:06", which means the seconds are rounded up to 126.
        time.enabled = false;
        time.CurrentTime = 125.3f;
        // One frame lets each HUD text read its source.
        world.Tick();
        Assert.Equal(new[] { "42", "12.3k", nick, "02:06" },
            new[] { "HUD/Health", "HUD/Money", "HUD/Name", "GameUI/RoundTime" }.Select(p => Text(world, p)));

        GameUI.Instance.AddSystemMessage("first", 1f);
        // NaN keeps the line's own show time. The newer message comes first among the lines.
        GameUI.Instance.AddSystemMessage("second", float.NaN);
        var lines = world.Obj("SystemFeed/Lines").GetComponentsInChildren<FeedLine>();
        Assert.Equal(new[] { "second", "first" }, lines.Select(l => l.GetComponent<Text>().text));
        world.Wait(1.5f);
        // At 1.5 s the "first" line is past its 1 s show time and partly faded.
        Assert.InRange(lines[1].GetComponent<CanvasGroup>().alpha, 0.3f, 0.7f);
        world.Wait(1f);
        // A destroyed Unity object converts to false, so by 2.5 s the "first" line is gone and
        // "second" remains.
        Assert.False(lines[1]);
        Assert.True(lines[0]);
        world.Wait(6f);
        // At 8.5 s "second" is gone too, after its own 7 s show time and a fade.
        Assert.False(lines[0]);

        bl_EventHandler.RoundEnd();
        // The round's end hides the level's HUD.
        Assert.False(World.Shown("HUD"));
        World.Find<bl_GameManager>().GetComponent<PhotonView>().RPC("JoinRecon", PhotonNetwork.player);
        // Joining Recon respawns the hunter, and the HUD shown is now the one under the new
        // Hunter(Clone).
        Assert.True(World.Shown("Hunter(Clone)/HUD"));

        // Bob has to be in the room and known to the level before his name can be given as the
        // killer.
        PhotonServer.AddRemotePlayer("Bob");
        world.Tick();
        // 100 damage from Bob's rifle kills the local hunter outright.
        World.Find<bl_PlayerDamageManager>().GetDamage(new bl_OnDamageInfo { mDamage = 100f, mFrom = "Bob", mWeapon = "Rifle" });
        // A kill feed line reads killer, weapon in brackets, victim.
        Assert.Equal("Bob [Rifle] " + nick, world.Obj("KillFeed/Lines").GetComponentInChildren<Text>().text);
        Assert.True(World.Shown("GameUI/Killcam"));
        Assert.Equal(new[] { "Bob", nick }, new[] { "Killcam/Killer", "Killcam/Target" }.Select(p => Text(world, p)));
    }

    /// <summary>
    /// Values are cut, not rounded: 1049 shows 1.04k, not 1.05k, and 999999 shows 999k. Trailing
    /// zeros go, so 1000 shows 1k. Below 1000 there is no suffix.
    /// </summary>
    [Theory]
    [InlineData(0, "0")]
    [InlineData(999, "999")]
    [InlineData(1000, "1k")]
    [InlineData(1049, "1.04k")]
    [InlineData(9999, "9.99k")]
    [InlineData(12345, "12.3k")]
    [InlineData(999999, "999k")]
    [InlineData(1000000, "1M")]
    [InlineData(1234567, "1.23M")]
    public void MoneyShowsFourSignificantPlacesCutNotRoundedWithItsSuffix(int money, string shown)
    {
        Assert.Equal(shown, NumberFormatter.Format(money, 4));
    }

    [Theory]
    [InlineData(float.NaN, 7f)]
    [InlineData(2f, 2f)]
    public void AFeedLineKeepsItsOwnShowTimeForNaNElseTakesTheGivenOne(float given, float kept)
    {
        using var world = new World();
        // A bare line gets its Text wired in as NameText through Scenes.Set before Init.
        var line = new GameObject("Line", typeof(Text)).AddComponent<FeedLine>();
        Scenes.Set(line, ("NameText", line.GetComponent<Text>()));
        line.Init("hello", given);
        Assert.Equal(kept, line.m_showTime);
        // The line is still there 0.1 s before its show time ends and gone 0.1 s after.
        world.Wait(kept - 0.1f);
        Assert.True(line);
        world.Wait(0.2f);
        Assert.False(line);
    }

    [Theory]
    [InlineData(2f, 5f)]
    [InlineData(5f, 2f)]
    [InlineData(3f, 3f)]
    public void ARangeDrawsBetweenItsEndsInEitherOrder(float start, float end)
    {
        // Ends given in reverse order, or equal, must still bound every draw.
        var range = new MinMaxRange { rangeStart = start, rangeEnd = end };
        Assert.All(Enumerable.Range(0, 100).Select(_ => range.GetRandomValue()), v => Assert.InRange(v, Math.Min(start, end), Math.Max(start, end)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ADeactivateSectionHidesTheObjectThenRestoresItsFormerState(bool active)
    {
        using var world = new World();
        var go = new GameObject("Panel");
        go.SetActive(active);
        // Deactivate hides the object for the length of the using block, and disposing it puts
        // back whatever activeSelf was before, true or false.
        using (go.Deactivate())
        {
            Assert.False(go.activeSelf);
        }
        Assert.Equal(active, go.activeSelf);
    }

    [Fact]
    public void ASecondSingletonRemovesOnlyItsComponentAndTheFirstStays()
    {
        using var world = new World();
        var first = Singleton<ConnectionChecker>.Instance;
        var copy = new GameObject("Copy").AddComponent<ConnectionChecker>();
        // The duplicate reacts within one frame. Its component is destroyed, but the GameObject
        // "Copy" stays and Instance still points to the first.
        world.Tick();
        Assert.False(copy);
        Assert.True(world.Obj("Copy"));
        Assert.Same(first, Singleton<ConnectionChecker>.Instance);
    }

    [Fact]
    public void PropHuntIsTheOnlyModeWithItsClassTwoTeamsAndName()
    {
        Assert.Equal(typeof(GM_PropHunt), GameMode.PH.GetComponentClass());
        Assert.False(GameMode.PH.isOneTeamMode());
        Assert.Equal("Prop Hunt", GameMode.PH.GetLocalizedName());
        // Any other GameMode value throws instead of mapping to a class.
        Assert.Throws<NotImplementedException>(() => ((GameMode)1).GetComponentClass());
    }
}
