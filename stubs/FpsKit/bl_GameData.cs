// Stand-in for the FPS kit's bl_GameData and bl_GunInfo: the game's settings defaults and the weapon list.
using System;
using System.Collections.Generic;
using UnityEngine;

public class bl_GameData
{
    public static bl_GameData Instance { get; } = new bl_GameData();

    public float DefaultSensitivity = 15f;
    // Indexed by bl_Gun.GunID.
    public List<bl_GunInfo> AllWeapons = new List<bl_GunInfo>();

    public bl_GunInfo GetWeapon(int id)
    {
        return AllWeapons[id];
    }
}

[Serializable]
public class bl_GunInfo
{
    public string Name;
    public Sprite GunIcon;
}
