// Stand-in for the FPS kit's bl_Bullet: flies ahead, raycasts each step, leaves its impact decal and damages the player it hits.
using UnityEngine;

public class bl_Bullet : bl_MonoBehaviour
{
    public float m_LifeTime = 3f;
    public GameObject m_Decal;

    protected bool isNetwork;
    protected Vector3 DirectionFrom;
    protected string GunName;
    protected int OwnGunID;
    protected bl_PlayerDamageManager _ownerHealth;

    private float _speed;
    private float _damage;
    private float _life;

    public void SetUp(bl_PlayerDamageManager owner, string gunName, int gunID, Vector3 direction, float speed, float damage, bool network)
    {
        _ownerHealth = owner;
        GunName = gunName;
        OwnGunID = gunID;
        DirectionFrom = direction;
        _speed = speed;
        _damage = damage;
        isNetwork = network;
        _life = m_LifeTime;
        transform.rotation = Quaternion.LookRotation(direction);
    }

    public override void OnUpdate()
    {
        float step = _speed * Time.deltaTime;
        RaycastHit hit;
        // The shooter's own colliders do not stop the bullet.
        if (Physics.Raycast(transform.position, transform.forward, out hit, step, Physics.DefaultRaycastLayers)
            && (_ownerHealth == null || !hit.transform.IsChildOf(_ownerHealth.transform)))
        {
            if (m_Decal != null) ObjectPooler.SharedInstance.QueueObject(m_Decal, hit.point, Quaternion.LookRotation(hit.normal));
            _OnHit(hit);
            Destroy(gameObject);
            return;
        }

        transform.position += transform.forward * step;
        _life -= Time.deltaTime;
        if (_life <= 0f) Destroy(gameObject);
    }

    // Only the shooter's own bullet deals damage; network copies are for show.
    protected virtual void _OnHit(RaycastHit hit)
    {
        if (isNetwork) return;

        bl_HitBox box = hit.transform.GetComponent<bl_HitBox>();
        bl_PlayerDamageManager target = box != null ? box.m_DamageManager : hit.transform.GetComponentInParent<bl_PlayerDamageManager>();
        if (target == null) return;

        target.GetDamage(new bl_OnDamageInfo
        {
            mDamage = _damage,
            mDirection = DirectionFrom,
            mWeapon = GunName,
            mWeaponID = OwnGunID,
            mFrom = PhotonNetwork.player.NickName,
        });
    }
}
