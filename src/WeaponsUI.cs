/*
 * Drives a weapon picker: one button shows the current gun, and the other buttons show the rest of
 * the player's equipment. Clicking any button toggles an open or close animation, and clicking
 * another button also switches to its gun. Icons refresh on bl_EventHandler weapon changes, which
 * it listens to only while enabled. SetCurrent relies on Start having cached the equipment.
 */
using PropHunt.Input.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class WeaponsUI : MonoBehaviour
{
    [SerializeField] private FP_Button _currentBtn;
    [SerializeField] private FP_Button[] _otherBtns;

    private bl_GunManager _gunManager;
    private System.Collections.Generic.List<bl_Gun> _allGuns;
    private System.Collections.Generic.List<int> _gunIndexes;

    private Animator _anim;
    private bool _opened;

    void Awake()
    {
        // The serialized _currentBtn is replaced by this object's own FP_Button, which also needs
        // an EventTrigger for _SetupEvents.
        _currentBtn = GetComponent<FP_Button>();
        _gunManager = FindObjectOfType<bl_GunManager>();
        _anim = GetComponent<Animator>();
        _SetupEvents();
    }

    void Start()
    {
        _allGuns = _gunManager.PlayerEquip;
    }

    void OnEnable()
    {
        bl_EventHandler.OnChangeWeapon += SetCurrent;
    }

    void OnDisable()
    {
        bl_EventHandler.OnChangeWeapon -= SetCurrent;
    }

    public void SetCurrent(int gunId)
    {
        var gunInfo = bl_GameData.Instance.GetWeapon(gunId);
        // Other buttons take the remaining guns in equipment order, so there must be at least as
        // many other guns as buttons.
        var otherGuns = _allGuns.Where(x => x.GunID != gunId).ToArray();

        _currentBtn.SetIcon(gunInfo.GunIcon, null);
        for (int i = 0; i < _otherBtns.Length; i++)
        {
            _otherBtns[i].SetIcon(otherGuns[i].Info.GunIcon, null);
        }
    }

    //设置点击更换武器后的事件
    private void _SetupEvents()
    {
        var clickFirstBtn = new EventTrigger.TriggerEvent();
        clickFirstBtn.AddListener((data) =>
        {
            data.Use();
            if (_opened)
            {
                _anim.SetTrigger("close");
                
            }
            else
            {
                _anim.SetTrigger("open");
            }
            // _opened follows the animator only through these clicks, so each handler flips it.
            _opened = !_opened;
        });
        _currentBtn.GetComponent<EventTrigger>().triggers.Add(new EventTrigger.Entry
        {
            callback = clickFirstBtn,
            eventID = EventTriggerType.PointerClick
        });

        for (int i = 0; i < _otherBtns.Count(); i++)
        {
            var otherBtn = _otherBtns[i];
            var clickOtherBtn = new EventTrigger.TriggerEvent();
            // Copies i so that each listener keeps its own button index instead of the shared loop
            // variable.
            int idx = i;
            clickOtherBtn.AddListener((data) =>
            {
                data.Use();
                if (_opened)
                {
                    _anim.SetTrigger("close");
                }
                else
                {
                    _anim.SetTrigger("open");
                }
                _opened = !_opened;

                // Uses the same order as SetCurrent, equipment minus the current gun; for example,
                // with A, B, C and B current, button 1 maps to C and SwitchTo(2).
                var otherGuns = _allGuns.Where(x => x != _gunManager.CurrentGun).ToArray();
                var index = _gunManager.PlayerEquip.FindIndex(x => x == otherGuns[idx]);
                _gunManager.SwitchTo(index);
            });
            otherBtn.GetComponent<EventTrigger>().triggers.Add(new EventTrigger.Entry
            {
                callback = clickOtherBtn,
                eventID = EventTriggerType.PointerClick
            });
        }
    }
}
