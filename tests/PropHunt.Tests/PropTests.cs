// Prop player and bonuses: the host's level scene, then the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PropHunt;
using PropHunt.Bonuses;
using PropHunt.Bonuses.Effects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// A chain of RequireComponent: adding NeedsNeedsBody makes Unity add NeedsBody and then a
/// Rigidbody.
/// </summary>
[RequireComponent(typeof(Rigidbody))] public class NeedsBody : MonoBehaviour { }
[RequireComponent(typeof(NeedsBody))] public class NeedsNeedsBody : MonoBehaviour { }

/// <summary>
/// Each test builds a World, enters a level as a prop player or a remote copy, then checks aiming,
/// shaping, bonuses, ownership and the helpers behind them.
/// </summary>
public class PropTests
{
    // Seeded in the lobby, the shuffle makes this player a Delta, not shaped as the prop in front.
    const int Seed = 3;

    // An auto-matched room's level in its lobby, Bob in the room.
    static PhotonPlayer EnterLevel(World world)
    {
        world.EnterLevel();
        // Bob is added after the level loads, so the room has the second player it needs to start.
        return PhotonServer.AddRemotePlayer("Bob");
    }

    static PropController StartAsProp(World world)
    {
        EnterLevel(world).SetCustomProperties(new ExitGames.Client.Photon.Hashtable { ["Ready"] = true });
        // Seeded after Bob is ready and before the lobby wait, so the role shuffle draws from this
        // seed.
        UnityEngine.Random.InitState(Seed);
        world.Wait(30);
        Assert.True(world.RunUntil(() => World.Find<PropController>() != null), world.Log);
        // Extra ticks let the spawned player finish setting up before the tests read it.
        world.Tick(3);
        return World.Find<PropController>();
    }

    // The master's JoinDelta delivered in the lobby: this player as LevelProp(1) at the Delta spawn.
    static PropController Spawn(World world)
    {
        EnterLevel(world);
        // Sent to this player only, so the lobby wait is skipped and the spawn is fixed.
        World.Find<bl_RoomSettings>().photonView.RPC("JoinDelta", PhotonNetwork.player, LevelProp(1).name);
        world.Tick(3);
        return World.Find<PropController>();
    }

    static PropController Remote(PhotonPlayer owner) => Scenes.RemotePropPlayer(owner);

    // The first prop of a rarity list; list 0's stands before the Delta spawn.
    static Prop LevelProp(int list) => (list == 0 ? World.Find<SceneProps>().m_0props : World.Find<SceneProps>().m_1props)[0];

    static Prop Front() => LevelProp(0);

    static void Press(World world, KeyCode key)
    {
        EngineHost.SetKey(key, true);
        world.Tick();
        EngineHost.SetKey(key, false);
        world.Tick();
    }

    static Collider Body(PropController player, string skin = "_currentSkinLocal")
    {
        // The skin Transform is private, so it is read by reflection; a remote copy keeps it in
        // _currentSkinRemote instead.
        var t = (Transform)typeof(PropController).GetField(skin, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player);
        return t.GetComponentInChildren<Collider>();
    }

    static string Text(Component root, string path) => root.transform.Find(path).GetComponent<Text>().text;

    #region Jobs

    [Fact]
    public void ANewPropPlayerAimsAtThePropInFrontAndETakesItsShapeForItsPrice()
    {
        using var world = new World();
        var player = StartAsProp(world);
        var front = Front();
        var aim = player.GetComponentInChildren<Detector>();
        // At spawn the prop in front is aimed at, its price is on the HUD, and its highlight has
        // the default colour because there is enough money.
        Assert.Same(front, aim.AimedProp);
        Assert.Equal(front.m_propSkinCost.ToString(), Text(player, "HUD/TakeSkin/Price"));
        Assert.Equal(Highlight.DefaultColor, front.GetComponent<Highlight>().m_color);

        int money = PlayerInfo.Instance.money;
        Press(world, KeyCode.E);
        // The money is taken off in a later tick, so the test waits for it.
        Assert.True(world.RunUntil(() => PlayerInfo.Instance.money == money - front.m_propSkinCost), world.Log);
        var body = Body(player);
        Assert.Equal(front.name + "(Clone)", body.name);
        Assert.Equal(front.m_propHealth, player.GetComponent<bl_PlayerDamageManager>().health);
        Assert.Equal(front.m_propMass / 3, player.GetComponent<Rigidbody>().mass);
        // Once the shape is taken, the aim clears, the prop's Highlight component is removed and
        // the take prompt is hidden.
        Assert.Null(aim.AimedProp);
        Assert.Null(front.GetComponent<Highlight>());
        Assert.False(player.transform.Find("HUD/TakeSkin").gameObject.activeSelf);
        // The view's stream carries only the name of the prop whose shape is held.
        Assert.Equal(new object[] { front.name }, PhotonServer.LastSerialized(player.photonView));

        // Walked into, the prop passes its ownership.
        player.transform.position = front.transform.position;
        world.Tick(2);
        Assert.Equal(PhotonNetwork.player, front.photonView.owner);
    }

    [Fact]
    public void AKeyAppliesItsSlotsBonusForItsPriceAndTheLockStopsShapingMovingAndTurning()
    {
        using var world = new World();
        var player = StartAsProp(world);
        // Slot prices for keys 1 to 4 are shown on the HUD.
        Assert.Equal(new[] { "50", "75", "100", "150" }, Enumerable.Range(1, 4).Select(i => Text(player, "HUD/BonusPrices/Bonus" + i + "/Price")));
        int money = PlayerInfo.Instance.money;
        // Reseeded: the bonus's shape is not the aimed prop in front.
        UnityEngine.Random.InitState(Seed);
        // Alpha2 uses slot 2: bonus id 2 at price 75.
        Press(world, KeyCode.Alpha2);
        Assert.NotNull(player.GetComponent<ShapeLockEffect>());
        var rpc = PhotonServer.SentRpcs.Single(r => r.Method == "_ApplyBonus");
        // Args are the bonus id, then a string map whose "time" is 10 and whose "prop" names the
        // shape the bonus put on.
        var pars = (Dictionary<string, string>)rpc.Args[1];
        Assert.Equal(2, rpc.Args[0]);
        Assert.Equal("10", pars["time"]);
        Assert.Equal(pars["prop"] + "(Clone)", Body(player).name);
        Assert.True(world.RunUntil(() => PlayerInfo.Instance.money == money - 75), world.Log);
        // Reported under use_bonus with the bonus id as key and "success" as the result.
        Assert.Contains(AppMetrica.Instance.Reported, e => e.Key == "use_bonus" && (string)e.Value["2"] == "success");

        // Locked: no shaping, moving or turning.
        var body = Body(player);
        // A prop is still aimed at, so without the lock E would change the shape.
        Assert.NotNull(player.GetComponentInChildren<Detector>().AimedProp);
        var start = player.transform.position;
        // Forward input is held through the lock and after it.
        EngineHost.SetAxis("Vertical", 1f);
        Press(world, KeyCode.E);
        world.Tick(10);
        Assert.Same(body, Body(player));
        Assert.Equal(start, player.transform.position);
        // Rotation is frozen while locked.
        Assert.Equal(RigidbodyConstraints.FreezeRotation, player.GetComponent<Rigidbody>().constraints);

        world.Wait(10);
        // After the 10 seconds the effect is removed and the held input moves the player again.
        Assert.Null(player.GetComponent<ShapeLockEffect>());
        Assert.NotEqual(start, player.transform.position);
    }

    #endregion

    #region Rules

    // A camera at the origin looking along z, its detector box 2 wide. Ahead is on the axis at z 7; Side, nearer and
    // off the axis, has a second collider the ray to its nearest point meets.
    [Theory]
    [InlineData(DetectorMode.point, "", "Ahead")]
    [InlineData(DetectorMode.area, "", "Side")]
    [InlineData(DetectorMode.area, "Side", "Ahead")]
    [InlineData(DetectorMode.point, "Ahead", null)]
    public void PointAimsAtTheTrackedPropOnTheAxisAreaAtTheNearestSeenAndUpdateAimDropsForGood(DetectorMode mode, string banned, string aimed)
    {
        using var world = new World();
        Detector aim = null;
        EngineHost.Build(() =>
        {
            var camera = new GameObject("Camera", typeof(PhotonView)).transform;
            aim = Scenes.Add<Detector>("Detector", camera);
            // Private fields are set directly: the camera, its view, a detector box width of 2 and
            // the mode under test.
            Scenes.Set(aim, ("_myPhotonView", camera.GetComponent<PhotonView>()), ("_camera", camera), ("_rayWidth", 2f), ("_mode", mode));
            Scenes.Add<Prop>("Ahead").gameObject.AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, 7f);
            var side = Scenes.Add<Prop>("Side").gameObject.AddComponent<BoxCollider>().transform;
            side.position = new Vector3(0.8f, 0f, 3f);
            // Front is a child of Side placed between the camera and Side, so a ray toward Side's
            // nearest point hits Side's own second collider.
            var shield = Scenes.Add<BoxCollider>("Front", side);
            shield.transform.position = new Vector3(0.6f, 0f, 1.75f);
            shield.size = new Vector3(1f, 1f, 0.5f);
        });
        // The filter closes over the local banned, so changing it later changes which props pass.
        aim.SetUp(typeof(Prop), null, null, p => p.name != banned);
        world.Tick(2);
        Assert.Equal(aimed, aim.AimedProp?.name);

        // Dropped by UpdateAim once a condition fails, it stays out when the condition passes again.
        banned = aimed;
        // UpdateAim runs while the aimed prop fails the filter; the filter then passes it again,
        // yet after a tick it is still not the aim. When nothing was aimed, banned is null and the
        // check passes trivially.
        aim.UpdateAim();
        banned = "";
        world.Tick();
        Assert.True(aimed == null || aim.AimedProp?.name != aimed);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GetModelCopiesOnlyTheShapeAndSolidCollidersAndTheRemoteOneKeepsItsBody(bool remote)
    {
        using var world = new World();
        Prop prop = null;
        EngineHost.Build(() =>
        {
            // The prop's own components other than the transform, collider, renderer and filter
            // are not copied; the Rigidbody is copied only for the remote model.
            var lamp = new GameObject("Lamp", typeof(PhotonView), typeof(Rigidbody), typeof(BoxCollider), typeof(MeshRenderer), typeof(MeshFilter), typeof(Highlight));
            prop = lamp.AddComponent<Prop>();
            new GameObject("Shade", typeof(BoxCollider), typeof(MeshRenderer)).transform.SetParent(lamp.transform);
            // Sensor is a trigger and Socket has nothing to copy, so neither appears in the copy.
            Scenes.Add<BoxCollider>("Sensor", lamp.transform).isTrigger = true;
            Scenes.Obj("Socket", lamp.transform);
            Scenes.Add<MeshRenderer>("Glass", lamp.transform);
            // Base has no collider of its own but is kept for its child's solid collider.
            Scenes.Add<SphereCollider>("Foot", Scenes.Obj("Base", lamp.transform).transform);
        });
        var model = prop.GetModel(remote);
        world.Tick();
        Assert.Equal("prop model", model.name);
        var copy = model.transform.GetChild(0);
        Assert.Equal((remote ? "Transform Rigidbody" : "Transform") + " BoxCollider MeshRenderer MeshFilter", string.Join(" ", copy.GetComponents<Component>().Select(c => c.GetType().Name)));
        Assert.Equal("Shade Glass Base", string.Join(" ", Enumerable.Range(0, copy.childCount).Select(i => copy.GetChild(i).name)));
        // The local copy is put on layer 2 and the remote one left on 0.
        Assert.Equal(remote ? 0 : 2, copy.gameObject.layer);
    }

    // What in the list requires the removed one goes too; the result counts those before it.
    [Theory]
    [InlineData("Rigidbody NeedsBody BoxCollider", "Rigidbody", 0, "BoxCollider")]
    [InlineData("NeedsNeedsBody BoxCollider NeedsBody Rigidbody", "Rigidbody", 2, "BoxCollider")]
    [InlineData("NeedsBody Rigidbody NeedsNeedsBody", "NeedsBody", 0, "Rigidbody")]
    public void RemoveComponentWithDependenciesTakesItsDependentsAndCountsThoseBeforeIt(string order, string removed, int before, string left)
    {
        using var world = new World();
        // Required components make the object hold NeedsNeedsBody, NeedsBody, Rigidbody and
        // BoxCollider.
        var go = new GameObject("Thing", typeof(NeedsNeedsBody), typeof(BoxCollider));
        var list = order.Split(' ').Select(n => go.GetComponents<Component>().Single(c => c.GetType().Name == n)).ToList();
        var given = list.ToList();
        // Second case: removing Rigidbody also takes NeedsBody and NeedsNeedsBody, and two of the
        // removed stand before it in the list. Third case: NeedsNeedsBody goes after NeedsBody, so
        // the count is 0 and Rigidbody stays.
        Assert.Equal(before, go.RemoveComponentWithDependencies(list.Single(c => c.GetType().Name == removed), list));
        Assert.Equal(left, string.Join(" ", list.Select(c => c.GetType().Name)));
        // Unity's equality makes a destroyed component compare equal to null, so each dropped
        // entry reads as destroyed and each kept one as alive.
        Assert.All(given, c => Assert.Equal(list.Contains(c), c != null));
    }

    [Fact]
    public void ARemoteCopyTakesTheShapeItsStreamNamesWithItsBodyPartsAndABonusRpcLocksIt()
    {
        using var world = new World();
        var remote = Remote(EnterLevel(world));
        // The stream names the shape, and the copy builds its body from that name.
        PhotonServer.Serialize(remote.photonView, LevelProp(1).name);
        world.Tick(2);
        var body = Body(remote, "_currentSkinRemote");
        Assert.Equal(LevelProp(1).name + "(Clone)", body.name);
        // The new body's collider is the only hitbox, wired to the copy's damage manager.
        Assert.Same(body, remote.GetComponentInChildren<bl_BodyPartManager>().HitBoxs.Single().m_Collider);
        Assert.Same(remote.GetComponent<bl_PlayerDamageManager>(), body.GetComponent<bl_HitBox>().m_DamageManager);
        Assert.Equal("BodyPart", body.tag);

        // The bonus RPC is called directly with the prop name and time it carries.
        remote.GetComponent<BonusManager>()._ApplyBonus(3, new Dictionary<string, string> { ["prop"] = LevelProp(1).name, ["time"] = "1" });
        Assert.NotNull(remote.GetComponent<ShapeLockEffect>());
    }

    // Short money: nothing taken (E: red highlight, message). Refused (price over the server's money, unknown bonus id): money kept.
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    [InlineData(true, true)]
    public void ShortMoneyRefusesAtOnceAndARefusedRequestKeepsTheMoney(bool refused, bool bonus)
    {
        using var world = new World();
        var player = Spawn(world);
        var body = Body(player);
        var slot = player.GetComponent<BonusManager>().PlayerEquip[0];
        // Id 99 is unknown and 10000 is more than the server's money, so both are refused only in
        // the refused cases.
        slot.bonusId = refused ? 99 : slot.bonusId;
        Front().m_propSkinCost = refused ? 10000 : Front().m_propSkinCost;
        // Not refused leaves the player one short of the price; refused leaves exactly the price,
        // so the client sends the request and the server turns it down.
        int money = PlayerInfo.Instance.money = (bonus ? slot.bonusCost : Front().m_propSkinCost) - (refused ? 0 : 1);
        world.Tick();
        Press(world, bonus ? KeyCode.Alpha1 : KeyCode.E);
        world.Tick(3);
        Assert.Equal(money, PlayerInfo.Instance.money);
        // A refused request still changes the body; only the money is kept.
        Assert.Equal(refused, body != Body(player));
        Assert.Equal(refused && bonus, PhotonServer.SentRpcs.Any(r => r.Method == "_ApplyBonus"));
        Assert.Equal(refused && bonus, AppMetrica.Instance.Reported.Any(e => e.Key == "use_bonus" && (string)e.Value["99"] == "no_money"));
        if (!refused && !bonus)
        {
            Assert.Equal(player.GetComponent<TakeSkinUI>().unavailableColor, Front().GetComponent<Highlight>().m_color);
            Assert.Contains(world.Obj("SystemFeed/Lines").GetComponentsInChildren<Text>(), t => t.text == "not enough money!");
        }
    }

    // Bob's copy nearer the prop than this player, then away, then back.
    [Fact]
    public void APropPassesOwnershipToTheNearestTakerNoFasterThanItsDelay()
    {
        using var world = new World();
        var player = Spawn(world);
        var bob = Remote(PhotonNetwork.playerList.Last());
        var view = Front().photonView;
        // A point 1.5 below the prop: Bob stands on it and this player 1.4 in front of it.
        var at = Front().transform.position - Vector3.up * 1.5f;
        bob.transform.position = at;
        world.Tick();
        player.transform.position = at - Vector3.forward * 1.4f;
        world.Tick();
        // Bob is nearer, so this player's approach passes nothing.
        Assert.Null(view.owner);
        bob.transform.position = at + Vector3.right * 10f;
        world.Tick();
        // With Bob 10 away, this player is the nearest taker and gets the prop.
        Front().RequestOwnership(player.photonView);
        Assert.Equal(PhotonNetwork.player, view.owner);
        bob.transform.position = at;
        world.Tick(3);
        // Bob is nearer again but the last pass was too recent, so the owner stays.
        Front().RequestOwnership(bob.photonView);
        Assert.Equal(PhotonNetwork.player, view.owner);
        world.Wait(0.15f);
        // By 0.15 seconds later the delay has passed, and Bob, the nearest taker, gets the prop.
        Front().RequestOwnership(bob.photonView);
        Assert.Equal(bob.photonView.owner, view.owner);
    }

    #endregion
}
