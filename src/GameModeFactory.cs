/*
 * Adds the component class for a game mode to a GameObject, fills in the scene references and room
 * settings that mode needs, then resets it. PH is the only mode handled; any other throws after
 * the component is added.
 */
using System;
using UnityEngine;

public class GameModeFactory
{
    public static GameModeBase AddGameModeComponent(GameObject go, GameMode gm)
    {
        var gmManager = go.AddComponent(gm.GetComponentClass()) as GameModeBase;

        var gmRefs = GameModeRefs.Instance;

        switch (gm)
        {
            case GameMode.PH:
                var gmManagerAsPH = gmManager as GM_PropHunt;
                gmManagerAsPH.doorAnimator = gmRefs.huntersDoorAnimator;
                // The hunters' release time comes from the hide duration stored in the current
                // Photon room's properties.
                gmManagerAsPH.timeToReleaseHunters = RoomProperties.GetHideDuration(PhotonNetwork.room);
                break;
            default:
                throw new NotImplementedException();
        }

        // Restart runs after the fields are set, so the reset can use them.
        gmManager.Restart();

        return gmManager;
    }
}
