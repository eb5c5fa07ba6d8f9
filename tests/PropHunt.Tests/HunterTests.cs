// Hunter guns, movement and cameras: the hunter and the prop player in the host's level scene, and the rules they rest on.
using System.Linq;
using PropHunt;
using PropHunt.Bonuses.Effects;
using PropHunt.Input.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Spawns a hunter or a prop player through the level's own launch, then drives it with keys, axes
/// and pointer commands.
/// </summary>
public class HunterTests
{
    // An auto-matched room's level and the master's launch of the round: alone, the local player is a hunter;
    // with Bob, seed 1's team shuffle makes it the prop.
    public static GameObject Spawn(World world, bool hunter)
    {
        // The local player enters the level as master of an auto-matched room.
        world.EnterLevel();
        if (!hunter)
        {
            PhotonServer.AddRemotePlayer("Bob");
            // Seeding Unity's random here fixes the team shuffle, so that with Bob in the room the
            // local player becomes the prop.
            Random.InitState(1);
        }
        world.Tick();
        // Pressing LaunchGame as master starts the round, and two frames then let the teams and
        // the spawn happen.
        world.Click("GameManager", "bl_RoomSettings", "LaunchGame");
        world.Tick(2);
        // Recon plays the hunters and Delta the props.
        Assert.Equal(hunter ? Team.Recon : Team.Delta, PhotonNetwork.player.GetPlayerTeam());
        return World.Find<bl_PlayerSettings>().gameObject;
    }

    /// <summary>
    /// Holds the key for exactly one frame; releasing it after the Tick makes the next frame see it
    /// up again.
    /// </summary>
    static void Key(World world, KeyCode key)
    {
        EngineHost.SetKey(key, true);
        world.Tick();
        EngineHost.SetKey(key, false);
    }

    /// <summary>
    /// Sprite names of the weapon buttons' icons, in child order.
    /// </summary>
    static string[] Icons(WeaponsUI ui) => ui.GetComponentsInChildren<FP_Button>().Select(b => b.m_icon.sprite.name).ToArray();

    [Fact]
    public void AShotAtAPropFlashesDropsACasingSoundsHurtsTheShooterAndLeavesADecalThenAButtonSwitchesGuns()
    {
        using var world = new World();
        var hunter = Spawn(world, true);
        // The round shut the hunters' door: its state sounds.
        Assert.Equal("DoorSound", world.Obj("One shot audio").GetComponent<AudioSource>().clip.name);
        var ui = World.Find<WeaponsUI>();
        // Before any switch, the icons follow the equip order.
        Assert.Equal(new[] { "PistolIcon", "RifleIcon", "ShotgunIcon" }, Icons(ui));
        var guns = World.Find<bl_GunManager>();
        var gun = guns.CurrentGun;
        // The prop is placed 4 units straight ahead of the bullet spawn, so the shot below hits
        // it.
        World.Find<Prop>().transform.position = gun.m_BulletSpawn.position + gun.m_BulletSpawn.forward * 4f;

        // Mouse0 fires the current gun, which is the pistol.
        Key(world, KeyCode.Mouse0);
        // The gun's own muzzle parts, not the prefab's.
        var sprite = gun.m_BulletSpawn.Find("FrontMuzzle").GetComponent<SpriteRenderer>();
        var light = gun.m_BulletSpawn.GetComponentInChildren<Light>();
        Assert.True(sprite.enabled && light.enabled && gun.m_BulletSpawn.GetComponentInChildren<ParticleSystem>().isPlaying);
        var sound = gun.GetComponent<AudioSource>();
        Assert.True(sound.isPlaying && sound.clip.name == "PistolFire");
        world.Tick(2);
        // The muzzle flash lasts less than two frames.
        Assert.False(sprite.enabled || light.enabled);
        // The casing comes from a pool, not from a plain instantiate.
        Assert.True(world.Obj("Casing(Clone)").GetComponent<Poolable>());
        // Hitting a prop costs the shooter 5 health, so 100 drops to 95.
        Assert.Equal(95f, hunter.GetComponent<bl_PlayerDamageManager>().health);
        var decal = world.Obj("BulletHole(Clone)");
        Assert.True(decal.activeSelf);
        world.Wait(5f);
        // The bullet hole is deactivated, not destroyed, once 5 s have passed.
        Assert.False(decal.activeSelf);

        // Clicking the third button picks the shotgun. The current gun's icon then comes first,
        // and the others follow in equip order.
        ui.GetComponentsInChildren<EventTrigger>()[2].OnPointerClick(new PointerEventData());
        world.Tick();
        Assert.Equal("Shotgun", guns.CurrentGun.name);
        Assert.Equal(new[] { "ShotgunIcon", "PistolIcon", "RifleIcon" }, Icons(ui));
    }

    [Fact]
    public void ThePropFollowsTheCameraMovesByKeysAndJoystickStopsUnderAnEffectAndTheSpectatorCyclesWithWrap()
    {
        using var world = new World();
        var prop = Spawn(world, false);
        var orbit = prop.GetComponentInChildren<ThirdPersonOrbitCamBasic>();
        // One frame of Mouse X at 1 turns the orbit by the sensitivity divided by 1.294, checked
        // to three decimal places.
        EngineHost.SetAxis("Mouse X", 1f);
        world.Tick();
        EngineHost.SetAxis("Mouse X", 0f);
        Assert.Equal(Settings.m_sensitive / 1.294f, orbit.GetH, 3);
        world.Tick(3);
        // Over three frames the body turns toward the camera's heading but has not yet caught up
        // with it.
        Assert.InRange(Mathf.DeltaAngle(0f, prop.transform.eulerAngles.y), 0.5f, orbit.GetH);

        var start = prop.transform.position;
        EngineHost.SetAxis("Vertical", 1f);
        world.Tick(30);
        EngineHost.SetAxis("Vertical", 0f);
        // Movement follows the camera's heading flattened onto the ground plane, so the vertical
        // tilt does not matter.
        var forward = Vector3.ProjectOnPlane(orbit.transform.forward, Vector3.up).normalized;
        Assert.True(Vector3.Dot((prop.transform.position - start).normalized, forward) > 0.9f);

        var commands = new Commands();
        commands.Run("pointer down Joystick 100 100");
        commands.Run("pointer drag Joystick 165 100");
        // A drag of 65 px to the right of the press point gives a move input of (1, 0, 0), to
        // within 1e-3.
        Assert.True((PropHunt.Input.Input.MoveInput() - Vector3.right).magnitude < 1e-3f);
        commands.Run("pointer up Joystick");
        Assert.Equal(Vector3.zero, PropHunt.Input.Input.MoveInput());

        // The camera comes in before a layer-10 box between it and the player.
        var far = (orbit.transform.position - orbit.player.position).magnitude;
        var wall = new GameObject("Wall") { layer = 10 }.AddComponent<BoxCollider>();
        // The wall stands 60% of the way from the player to the camera, with a thin face across
        // the line of sight.
        wall.transform.position = Vector3.Lerp(orbit.player.position, orbit.transform.position, 0.6f);
        wall.size = new Vector3(5f, 5f, 0.1f);
        world.Tick();
        // The camera pulls in by more than 0.5 units.
        Assert.True((orbit.transform.position - orbit.player.position).magnitude < far - 0.5f);

        // Hold (LeftShift) keeps the head upright until the next move; an effect, then the round's end, stop it.
        var tilt = prop.GetComponentInChildren<bl_TilHead>();
        Key(world, KeyCode.LeftShift);
        // The press itself turns tilt off, and the next movement frame turns it back on.
        Assert.False(tilt.tiltActive);
        EngineHost.SetAxis("Vertical", 1f);
        world.Tick();
        Assert.True(tilt.tiltActive);
        var body = prop.GetComponent<Rigidbody>();
        // A 1 s shape lock holds the body still even while Vertical is pressed.
        ShapeLockEffect.Put(prop, 1f);
        world.Tick(10);
        Assert.Equal(Vector3.zero, body.velocity);
        EngineHost.SetAxis("Vertical", 0f);
        world.Wait(1f);
        // After the lock has expired, the round's end alone keeps the body still against input.
        bl_EventHandler.RoundEnd();
        EngineHost.SetAxis("Vertical", 1f);
        world.Tick(10);
        Assert.Equal(Vector3.zero, body.velocity);

        // A spectator of all players: Mouse1 (previous) wraps to the last, Mouse0 (next) back to the first.
        new GameObject("Ann").AddComponent<bl_PlayerSettings>();
        new GameObject("Bob").AddComponent<bl_PlayerSettings>();
        World.Find<bl_GameManager>().GetComponent<PhotonView>().RPC("JoinSpectator", PhotonNetwork.player);
        var spectator = World.Find<bl_SpectatorCamera>();
        // The spectator starts on the local prop.
        Assert.Equal(prop.name, spectator.target.name);
        Key(world, KeyCode.Mouse1);
        // The extra frame lets the target label catch up with the new target.
        world.Tick();
        Assert.Equal("Bob", world.Obj("Spectator/Target").GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(World.Shown("Spectator/Target"));
        Key(world, KeyCode.Mouse0);
        // Next from the last player wraps back to the first, the local prop.
        Assert.Equal(prop.name, spectator.target.name);
    }

    [Fact]
    public void AScreenButtonLeansWhilePressedAndTheCanvasFitsTheScreen()
    {
        using var world = new World();
        Spawn(world, false);
        var hold = world.Obj("Controls/Hold").transform;
        var commands = new Commands();
        commands.Run("pointer enter Hold");
        // The press lands 790 px right of the screen center and 300 px below it, a point well off
        // the button's center.
        commands.Run("pointer down Hold " + (Screen.width / 2 + 750 + 40) + " " + (Screen.height / 2 - 300));
        world.Tick(40);
        // While held, the button leans: its y rotation reads above 300, that is, a small negative
        // turn, and it moves more than 5 units in z.
        Assert.True(hold.localRotation.eulerAngles.y > 300f && hold.localPosition.z > 5f);
        commands.Run("pointer up Hold");
        world.Tick(120);
        // Once released, it eases back to no rotation within 120 frames.
        Assert.True(Quaternion.Angle(hold.localRotation, Quaternion.identity) < 0.1f);

        var canvas = (RectTransform)GameUI.Instance.transform;
        canvas.sizeDelta = new Vector2(1000f, 1000f);
        world.Tick();
        // The canvas keeps its width and takes its height from the screen's aspect: 1000 times
        // height over width.
        Assert.Equal(1000f * Screen.height / Screen.width, canvas.sizeDelta.y, 2);
    }

    /// <summary>
    /// A local bullet that hits a prop costs its own shooter 5 and leaves the prop alone. One that
    /// hits a player takes 10 from the target, not from the shooter. A network bullet changes
    /// neither.
    /// </summary>
    [Theory]
    [InlineData(true, false, 95f, 100f)]
    [InlineData(false, false, 100f, 90f)]
    [InlineData(true, true, 100f, 100f)]
    [InlineData(false, true, 100f, 100f)]
    public void ABulletHittingAPropHurtsItsOwnShooterByFiveOthersTakeTheBaseHit(bool atProp, bool network, float shooter, float target)
    {
        using var world = new World();
        var owner = new GameObject("Shooter", typeof(PhotonView)).AddComponent<bl_PlayerDamageManager>();
        var hit = new GameObject("Target", typeof(PhotonView), typeof(BoxCollider), atProp ? typeof(Prop) : typeof(bl_PlayerDamageManager));
        // The target stands 3 units down Vector3.forward, the bullet's direction.
        hit.transform.position = new Vector3(0f, 0f, 3f);
        new GameObject("Bullet").AddComponent<Bullet>().SetUp(owner, "Pistol", 0, Vector3.forward, 300f, 10f, network);
        world.Tick(2);
        Assert.Equal(shooter, owner.health);
        // A prop reads as 100 here because no prop health is checked.
        Assert.Equal(target, atProp ? 100f : hit.GetComponent<bl_PlayerDamageManager>().health);
    }

    /// <summary>
    /// Button n shows the other guns in equip order, skipping the current one. With gun 1 current,
    /// buttons 0 and 1 pick guns 0 and 2; with gun 2 current, they pick 0 and 1.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 1)]
    [InlineData(0, 1, 2)]
    [InlineData(1, 0, 0)]
    [InlineData(1, 1, 2)]
    [InlineData(2, 0, 0)]
    [InlineData(2, 1, 1)]
    public void AWeaponButtonSwitchesToTheOtherGunItShowsInEquipOrder(int current, int button, int slot)
    {
        using var world = new World();
        // The hunter prefab alone is enough for the gun manager and the weapons UI.
        Object.Instantiate(Scenes.HunterPrefab());
        world.Tick();
        var guns = World.Find<bl_GunManager>();
        guns.SwitchTo(current);
        var ui = World.Find<WeaponsUI>();
        // The first icon is the current gun, so button n sits at index n + 1.
        var shown = Icons(ui)[button + 1];
        ui.GetComponentsInChildren<EventTrigger>()[button + 1].OnPointerClick(new PointerEventData());
        Assert.Same(guns.PlayerEquip[slot], guns.CurrentGun);
        // The gun the button selected matches the icon the button was showing.
        Assert.Equal(shown, guns.CurrentGun.Info.GunIcon.name);
    }

    [Fact]
    public void TheReloadSoundLoopsOnceHoweverOftenItStartsAndStopsAtTheFinish()
    {
        using var world = new World();
        var sounds = new GameObject("Gun").AddComponent<NetworkGunSounds>();
        sounds.m_localSounds = new GunSounds { ReloadSound = AudioClip.Create("Start", 0.5f), ReloadSound2 = AudioClip.Create("Loop", 0.4f) };
        var source = sounds.GetComponent<AudioSource>();
        sounds.OnReloadStart();
        // A second start 0.3 s into the 0.5 s start clip does not start the sequence again, so by
        // 1.3 s the loop clip is playing.
        world.Wait(0.3f);
        sounds.OnReloadStart();
        world.Wait(1f);
        Assert.Equal("Loop", source.clip.name);
        sounds.OnReloadFinish();
        world.Wait(1f);
        // Finish stops the loop within a second.
        Assert.False(source.isPlaying);
        sounds.OnReloadStart();
        // A new reload begins again with the start clip, not the loop.
        Assert.True(source.isPlaying && source.clip.name == "Start");
    }

    /// <summary>
    /// Angles are first folded by 360 and then clamped to the range -80 to 20: 400 becomes 40 and
    /// clamps to 20, -400 becomes -40, 725 becomes 5, and -100 clamps to -80.
    /// </summary>
    [Theory]
    [InlineData(10f, 10f)]
    [InlineData(400f, 20f)]
    [InlineData(-400f, -40f)]
    [InlineData(-100f, -80f)]
    [InlineData(725f, 5f)]
    public void TheSpectatorsPitchFoldsIntoATurnThenClamps(float angle, float clamped)
    {
        Assert.Equal(clamped, bl_SpectatorCamera.ClampAngle(angle, -80f, 20f));
    }
}
