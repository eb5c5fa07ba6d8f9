// Stand-in for the FPS kit's bl_GunManager and bl_Gun: the player's guns, switching, firing and reloading.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class bl_GunManager : MonoBehaviour
{
    public List<bl_Gun> PlayerEquip = new List<bl_Gun>();

    public bl_Gun CurrentGun { get; private set; }

    private void Update()
    {
        // The first gun is taken in the first frame, once the listeners' Start has run.
        if (CurrentGun == null && PlayerEquip.Count > 0) SwitchTo(0);
    }

    public void SwitchTo(int index)
    {
        CurrentGun = PlayerEquip[index];
        foreach (bl_Gun gun in PlayerEquip)
        {
            gun.gameObject.SetActive(gun == CurrentGun);
        }
        bl_EventHandler.ChangeWeapon(CurrentGun.GunID);
    }
}

public class bl_Gun : MonoBehaviour
{
    public int GunID;
    public GameObject m_Bullet;
    public Transform m_BulletSpawn;
    public float m_Damage = 20f;
    public float m_BulletSpeed = 300f;
    public float m_FireRate = 0.1f;
    public float m_ReloadTime = 2f;
    public int m_BulletsPerMag = 30;

    private PhotonView _view;
    private int _bullets;
    private float _nextFire;
    private bool _reloading;

    public bl_GunInfo Info
    {
        get { return bl_GameData.Instance.GetWeapon(GunID); }
    }

    private void Awake()
    {
        _view = GetComponentInParent<PhotonView>();
        _bullets = m_BulletsPerMag;
    }

    // A reload cut short by a gun switch ends here, so the gun's listeners stop their reload too.
    private void OnEnable()
    {
        if (!_reloading) return;
        _reloading = false;
        SendMessage("OnReloadFinish");
    }

    private void Update()
    {
        if (_reloading || (_view != null && !_view.isMine)) return;

        if (Input.GetKeyDown(KeyCode.R) && _bullets < m_BulletsPerMag)
        {
            StartCoroutine(_Reload());
        }
        else if (Input.GetMouseButton(0) && Time.time >= _nextFire && _bullets > 0)
        {
            _Fire();
        }
    }

    private void _Fire()
    {
        _nextFire = Time.time + m_FireRate;
        _bullets--;
        GameObject bullet = Instantiate(m_Bullet);
        bullet.transform.position = m_BulletSpawn.position;
        bullet.GetComponent<bl_Bullet>().SetUp(GetComponentInParent<bl_PlayerDamageManager>(), Info.Name, GunID,
            m_BulletSpawn.forward, m_BulletSpeed, m_Damage, false);
        SendMessage("OnFire");
        if (_bullets == 0) StartCoroutine(_Reload());
    }

    private IEnumerator _Reload()
    {
        _reloading = true;
        SendMessage("OnReloadStart");
        yield return new WaitForSeconds(m_ReloadTime);
        _bullets = m_BulletsPerMag;
        _reloading = false;
        SendMessage("OnReloadFinish");
    }
}
