// The hunter prefab (team Recon): view, team, health, body, guns with their effects, sounds and bullets, and its HUD; the level's screen controls.
using PropHunt.Input.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameInput = PropHunt.Input.Input;

public static partial class Scenes
{
    public const int UILayer = 5;

    // The kit's weapon list, by GunID. WeaponsUI has one button fewer than the others, as it needs.
    static readonly string[] GunNames = { "Pistol", "Rifle", "Shotgun" };

    public static GameObject HunterPrefab()
    {
        var prefab = EngineHost.CreatePrefab("Hunter");
        var t = prefab.transform;
        prefab.AddComponent<PhotonView>();
        prefab.AddComponent<bl_PlayerSettings>().m_Team = Team.Recon;
        var health = prefab.AddComponent<bl_PlayerDamageManager>();
        // The controller's body: casings ignore it, bullets leave it.
        var controller = prefab.AddComponent<bl_FirstPersonController>();
        var body = prefab.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(0.6f, 2f, 0.6f);

        var head = controller.m_Head = Obj("Head", t).transform;
        head.localPosition = new Vector3(0f, 1.6f, 0f);
        var guns = Add<bl_GunManager>("Weapons", head);
        guns.transform.localPosition = new Vector3(0.25f, -0.2f, 0.3f);

        // One bullet, decal and casing for all guns; the pool hands out the decals and casings.
        var decal = EngineHost.CreatePrefab("BulletHole");
        decal.AddComponent<DecalDestroyer>().lifeTime = 5f;
        decal.AddComponent<Poolable>();
        var bullet = EngineHost.CreatePrefab("Bullet").AddComponent<Bullet>();
        bullet.m_Decal = decal;
        var casing = EngineHost.CreatePrefab("Casing");
        casing.layer = 2;
        casing.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
        casing.AddComponent<DecalDestroyer>().lifeTime = 2f;
        casing.AddComponent<Poolable>();

        bl_GameData.Instance.AllWeapons.Clear();
        for (int i = 0; i < GunNames.Length; i++)
        {
            var name = GunNames[i];
            bl_GameData.Instance.AllWeapons.Add(new bl_GunInfo { Name = name, GunIcon = new Sprite { name = name + "Icon" } });
            var gun = Add<bl_Gun>(name, guns.transform);
            var g = gun.gameObject;
            var muzzle = Obj("Muzzle", gun.transform).transform;
            muzzle.localPosition = new Vector3(0f, 0f, 0.5f);
            gun.GunID = i;
            gun.m_Bullet = bullet.gameObject;
            gun.m_BulletSpawn = muzzle;
            gun.m_Damage = 10f * (i + 1);
            gun.m_FireRate = 0.15f * (i + 1);
            gun.m_BulletsPerMag = 6 + 6 * i;
            gun.m_ReloadTime = 1.5f;
            guns.PlayerEquip.Add(gun);

            var refs = g.AddComponent<GunVfxRefs>();
            var ejection = Obj("Ejection", gun.transform).transform;
            ejection.localPosition = new Vector3(0.1f, 0.05f, 0.1f);
            refs.m_components = new GunVfxRefs.Components
            {
                sideMuzzle = Add<SpriteRenderer>("SideMuzzle", muzzle).gameObject,
                topMuzzle = Add<SpriteRenderer>("TopMuzzle", muzzle).gameObject,
                frontMuzzle = Add<SpriteRenderer>("FrontMuzzle", muzzle).gameObject,
                muzzleflashSideSprites = new[] { new Sprite { name = "Flash1" }, new Sprite { name = "Flash2" } },
                lightFlash = Add<Light>("FlashLight", muzzle),
                smokeParticles = Add<ParticleSystem>("Smoke", muzzle),
                sparkParticles = Add<ParticleSystem>("Sparks", muzzle),
                bulletTracerParticles = Add<ParticleSystem>("Tracers", muzzle),
            };
            refs.m_prefabs = new GunVfxRefs.Prefabs { casingPrefab = casing.transform };
            refs.m_spawnPoints = new GunVfxRefs.Spawnpoints { casingSpawnPoints = new[] { ejection }, bulletSpawnPoint = muzzle };
            var vfx = g.AddComponent<GunVfx>();
            vfx.refs = refs;
            vfx.useMuzzleflash = vfx.useLightFlash = vfx.playSmoke = vfx.playSparks = vfx.playTracers = true;
            // It adds the AudioSource it requires.
            g.AddComponent<NetworkGunSounds>().m_localSounds = new GunSounds
            {
                FireSound = AudioClip.Create(name + "Fire", 0.3f),
                ReloadSound = AudioClip.Create(name + "ReloadStart", 0.5f),
                ReloadSound2 = AudioClip.Create(name + "ReloadLoop", 0.4f),
            };
        }

        // The weapon buttons: the current gun's, which opens the others, and one per other gun.
        var hud = PlayerHud(t, health);
        var weapons = Button("WeaponsUI", hud, 0f, -450f);
        weapons.gameObject.AddComponent<EventTrigger>();
        weapons.gameObject.AddComponent<Animator>();
        var others = new FP_Button[GunNames.Length - 1];
        for (int i = 0; i < others.Length; i++)
        {
            others[i] = Button("Other" + i, weapons.transform, 0f, 130f * (i + 1));
            others[i].gameObject.AddComponent<EventTrigger>();
        }
        Set(weapons.gameObject.AddComponent<WeaponsUI>(), ("_otherBtns", others));
        return prefab;
    }

    // The HUD that follows a player: hidden at round end, a new one with each spawned player.
    public static Transform PlayerHud(Transform player, bl_PlayerDamageManager health)
    {
        var hud = Add<PlayerUI>("HUD", player).transform;
        var healthUI = hud.gameObject.AddComponent<HealthUI>();
        healthUI.playerHealth = health;
        Set(healthUI, ("_healthTxt", Label("Health", hud, "")));
        Set(hud.gameObject.AddComponent<MoneyUI>(), ("_moneyTxt", Label("Money", hud, "")));
        Set(hud.gameObject.AddComponent<PlayerNameUI>(), ("_nameTxt", Label("Name", hud, "")));
        return hud;
    }

    // The level's canvas made Screen Space - Camera, far from the level since LeanButton's boxes are colliders; at its
    // distance a unit is a pixel, (0, 0) the screen's centre. The controls get the joystick, and lean on the UI layer.
    public static void ScreenControls(Canvas canvas, GameInput input)
    {
        var camera = Add<Camera>("UICamera");
        camera.transform.position = new Vector3(0f, 10000f, 0f);
        var rect = (RectTransform)canvas.transform;
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        rect.position = camera.transform.position + Vector3.forward * (Screen.height / 2f / Mathf.Tan(camera.fieldOfView / 2f * Mathf.Deg2Rad));
        canvas.worldCamera = camera;
        canvas.gameObject.AddComponent<ScreenScaler>();

        var m = input.mobileInputs;
        var controls = m.holdButton.transform.parent;
        // It adds the RectTransform and CanvasGroup it requires.
        var joystick = Add<FP_SpawnedJoystick>("Joystick", controls);
        joystick.colorAlpha = new AlphaControll();
        joystick.m_base = Add<RectTransform>("Base", joystick.transform);
        joystick.m_stick = Add<RectTransform>("Stick", joystick.m_base);
        m.moveJoystick = joystick;
        m.holdButton.SetIcon(new Sprite { name = "Hold" }, new Sprite { name = "Holding" });
        var x = 450f;
        foreach (var b in new[] { m.interactButton, m.holdButton, m.jumpButton })
        {
            var t = b.gameObject.GetOrAddComponent<RectTransform>();
            t.localPosition = new Vector3(x += 150f, -300f, 0f);
            t.sizeDelta = new Vector2(120f, 120f);
            b.gameObject.layer = UILayer;
            b.gameObject.AddComponent<LeanButton>();
        }
    }

    static FP_Button Button(string name, Transform parent, float x, float y)
    {
        var rect = Add<RectTransform>(name, parent);
        rect.localPosition = new Vector3(x, y, 0f);
        rect.sizeDelta = new Vector2(120f, 120f);
        var button = rect.gameObject.AddComponent<FP_Button>();
        button.m_icon = rect.gameObject.AddComponent<Image>();
        return button;
    }
}
