using UnityEngine;
using UnityEngine.Networking;
using RSG;
using System;

public enum RequestType
{
    get,
    post
}

public enum Request
{
    profile,
    login,
    register,
    search,
    getName,
    changeName,
    gameEnd,
    takeSkin,
    action,
    unlockSkin,
    unlockWeapon,
    ping,
    overallConfig,
    gameConfig,
    pricesConfig,
    shopConfig,
    advertConfig
}

/// <summary>
/// pending is 0, so it is also the value of an unset field.
/// </summary>
[Serializable]
public enum ResponseStatus
{
    pending,
    success,
    error
}
