/*
 * Enumerates eleven menu screens, with implicit values starting at EnterName = 0.
 */
using UnityEngine;
using UnityEngine.UI;

public enum MenuState
{
    EnterName,
    MainMenu,
    RoomList,
    Connecting,
    HostRoom,
    Options,
    ChangeServer,
    Credits,
    Exit,
    EnterPassword,
    Shop
}
