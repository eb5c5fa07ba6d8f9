/*
 * Turns a local bullet's hit on anything under a Prop into fixed self-damage to the shooter's own
 * health, tagged with this bullet's weapon and direction. Network copies, and hits on anything
 * else, use the base handling.
 */
using UnityEngine;

public class Bullet : bl_Bullet
{
    private float k_damageToSelf = 5f;
    
    protected override void _OnHit(RaycastHit hit)
    {
        if (hit.transform.GetComponentInParent<Prop>() != null && !isNetwork)
        {
            Debug.Log("damaging self");
            bl_OnDamageInfo dInfo = new bl_OnDamageInfo();
            dInfo.mDamage = k_damageToSelf;
            dInfo.mDirection = this.DirectionFrom;
            dInfo.mWeapon = this.GunName;
            dInfo.mHeatShot = false;
            dInfo.mWeaponID = this.OwnGunID;
            dInfo.mFrom = PhotonNetwork.player.NickName;
            _ownerHealth.GetDamage(dInfo);
        }
        else
        {
            base._OnHit(hit);
        }
    }
}
