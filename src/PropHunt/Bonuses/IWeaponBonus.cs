/*
 * Contract for a weapon bonus that exposes its GameObject and a Fire method taking an Action
 * callback.
 */
using UnityEngine;

namespace PropHunt.Bonuses
{
    public interface IWeaponBonus
    {
        GameObject gameObject { get; }
        void Fire(System.Action callBack);
    }
}
