// The prop player prefab (team Delta): its view, body, controls, camera and aim, skins, bonuses and the HUD that follows it.
using PropHunt.Bonuses;
using PropHunt.Input.UI;
using UnityEngine;

public static partial class Scenes
{
    // The player's own colliders: PropController puts its shape there, and the aim and camera rays leave it out.
    public const int PlayerLayer = 9;

    public static GameObject PropPlayerPrefab()
    {
        var prefab = EngineHost.CreatePrefab("PropPlayer");
        var t = prefab.transform;
        prefab.layer = PlayerLayer;
        var view = prefab.AddComponent<PhotonView>();
        prefab.AddComponent<bl_PlayerSettings>().m_Team = Team.Delta;
        var health = prefab.AddComponent<bl_PlayerDamageManager>();
        // It adds the Rigidbody it requires. Its gravity multiplier stays 0: no floor holds a body here (no collision contacts).
        var mover = prefab.AddComponent<RigidbodyCharController>();

        // The shape PropController swaps for the chosen prop's model; a remote copy's shape goes beside it, its colliders made body parts.
        var skins = Add<bl_BodyPartManager>("Skins", t).transform;
        var skin = Add<BoxCollider>("Skin", skins);
        skin.center = new Vector3(0f, 0.5f, 0f);
        skin.gameObject.layer = PlayerLayer;
        var remoteSkin = Obj("RemoteSkin", skins).transform;
        var bottom = Obj("Bottom", t).transform;

        // Props it touches pass their ownership to this player.
        var taker = Add<OwnershipTaker>("OwnershipTaker", t);
        taker.m_photonView = view;
        taker.gameObject.layer = PlayerLayer;
        var reach = taker.gameObject.AddComponent<BoxCollider>();
        reach.isTrigger = true;
        reach.center = new Vector3(0f, 0.5f, 0f);
        reach.size = new Vector3(2f, 1f, 2f);

        var camera = Add<Camera>("Camera", t);
        camera.gameObject.layer = PlayerLayer;
        var orbit = camera.gameObject.AddComponent<ThirdPersonOrbitCamBasic>();
        orbit.player = skin.transform;
        orbit.m_look = Obj("Look", camera.transform).transform;
        var tilt = Add<bl_TilHead>("Tilt", camera.transform);
        Set(mover, ("CameraRoot", camera.transform), ("_cameraTilt", tilt));
        // Its Awake adds the thin trigger box in front of the camera.
        var aim = Add<Detector>("Detector", camera.transform);
        aim.gameObject.layer = PlayerLayer;
        Set(aim, ("_myPhotonView", view), ("_camera", camera.transform));

        var controller = prefab.AddComponent<PropController>();
        Set(controller,
            ("_currentSkinLocal", skin.transform), ("_currentSkinRemote", remoteSkin), ("_bottom", bottom),
            ("_propAim", aim), ("_camera", orbit), ("_health", health));

        // Four slots with the bonus ids the price config lists (1-4); each hides its object at Start.
        var bonuses = prefab.AddComponent<BonusManager>();
        bonuses.m_eqipIds = new BonusManager.Equipment();
        var slots = Obj("Bonuses", t).transform;
        for (int id = 1; id <= 4; id++)
        {
            var bonus = Add<RandomShapeBonus>("Bonus" + id, slots);
            bonus.bonusId = id;
            bonus.m_duration = 5f * id;
            Set(bonus, ("_photonView", view), ("_player", controller));
            bonuses.AllBonuses.Add(bonus);
        }

        // The HUD of this player (health, money, name) with its skin and bonus parts. TakeSkinUI sits beside the effects it checks.
        var hud = PlayerHud(t, health);
        var button = Add<TakeSkinButton>("TakeSkin", hud);
        Set(button, ("_priceText", Label("Price", button.transform, "")), ("_currencyText", Label("Currency", button.transform, "coins")));
        var takeSkin = prefab.AddComponent<TakeSkinUI>();
        takeSkin.propDetector = aim;
        takeSkin.controller = controller;
        takeSkin.unavailableColor = Color.red;
        Set(takeSkin, ("_btn", button));
        var prices = Add<BonusesUI>("BonusPrices", hud);
        prices.bonusManager = bonuses;
        for (int i = 1; i <= 4; i++)
        {
            var price = Add<BonusPriceUI>("Bonus" + i, prices.transform);
            price.m_priceText = Label("Price", price.transform, "");
            Set(prices, ("_btn" + i, price));
        }
        return prefab;
    }

    // Another player's copy of the level's prop player: its view has that player's ID from its Awake, as PUN makes it.
    public static PropController RemotePropPlayer(PhotonPlayer owner)
    {
        var view = Object.FindObjectOfType<bl_GameManager>().m_propPlayerPrefab.photonView;
        view.viewID = owner.ID * 1000 + 1;
        var copy = Object.Instantiate(view);
        view.viewID = 0;
        // The controls, the camera rig and the HUD are the owner's; the copy follows its stream and RPCs.
        copy.GetComponent<RigidbodyCharController>().enabled = false;
        copy.GetComponent<TakeSkinUI>().enabled = false;
        copy.transform.Find("Camera").gameObject.SetActive(false);
        copy.transform.Find("HUD").gameObject.SetActive(false);
        return copy.GetComponent<PropController>();
    }
}
