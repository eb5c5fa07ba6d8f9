// Stand-in for the FPS kit's bl_PlayerDamageManager and bl_OnDamageInfo: a player's health, damage and death.
using System.Linq;
using UnityEngine;

public class bl_OnDamageInfo
{
    public float mDamage;
    public Vector3 mDirection;
    public string mWeapon;
    public bool mHeatShot;
    public int mWeaponID;
    public string mFrom;
}

public class bl_PlayerDamageManager : bl_MonoBehaviour
{
    private bool _dead;

    public float health { get; set; } = 100f;
    public float maxHealth { get; set; } = 100f;

    public bool isDamaged
    {
        get { return health < maxHealth; }
    }

    // Every copy of the player takes the damage, so all clients see the same health and the same death.
    public void GetDamage(bl_OnDamageInfo info)
    {
        if (_dead) return;
        photonView.RPC(nameof(RpcGetDamage), PhotonTargets.All, info.mDamage, info.mFrom, info.mWeapon, info.mWeaponID, info.mHeatShot);
    }

    [PunRPC]
    private void RpcGetDamage(float damage, string from, string weapon, int weaponID, bool headShot)
    {
        if (_dead) return;
        health = Mathf.Clamp(health - damage, 0f, maxHealth);
        if (health > 0f) return;

        _dead = true;
        PhotonPlayer victim = photonView.owner;
        PhotonPlayer killer = PhotonNetwork.playerList.FirstOrDefault(x => x.NickName == from && x != victim);
        // Each client writes only its own player's score: the victim its death, the killer its kill.
        if (isMine)
        {
            victim.SetDeaths(victim.GetDeaths() + 1);
            bl_GameManager.isAlive = false;
        }
        if (killer == PhotonNetwork.player) killer.SetKills(killer.GetKills() + 1);
        string team = killer != null ? killer.GetPlayerTeam().ToString() : string.Empty;
        bl_EventHandler.KillEvent(from, victim.NickName, weapon, team, weaponID, headShot ? 1 : 0);
        Destroy(gameObject);
    }

    // PropController sends the new full health of a shape to the other copies.
    [PunRPC]
    private void RpcSyncHealth(float value)
    {
        maxHealth = value;
        health = value;
    }
}
