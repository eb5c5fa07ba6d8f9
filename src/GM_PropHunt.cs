/*
 * Runs the prop-hunt round: Restart shows each local player a message for their team, then a
 * coroutine closes the door and waits timeToReleaseHunters seconds. After that, only the instance
 * where isMine is true broadcasts the OpenDoor RPC. Round end and winner are judged from each
 * player's team and death count read from player properties.
 */
using Photon;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GM_PropHunt : GameModeBase
{
    public Animator doorAnimator;

    public float timeToReleaseHunters = 30f;

    public override void Restart()
    {
        if (PlayerProperties.GetPlayerTeam(PhotonNetwork.player) == Team.Recon) GameUI.Instance.SetConstantMessage("wait for props to hide");
        else if (PlayerProperties.GetPlayerTeam(PhotonNetwork.player) == Team.Delta)  GameUI.Instance.AddSystemMessage("You're Prop. Hide from Hunters", 15);

        StartCoroutine(_OpenDoor(timeToReleaseHunters));
    }

    IEnumerator _OpenDoor(float sec)
    {
        doorAnimator.SetTrigger("close");
        yield return new WaitForSeconds(sec);
        if (isMine)
        {
            bl_EventHandler.KillEvent(string.Empty, string.Empty, "door opened", string.Empty, 777, 30);
            // AllBuffered keeps the call on the server, so players who join later also see the
            // door open.
            photonView.RPC("OpenDoor", PhotonTargets.AllBuffered);
        }
    }

    public override bool ShouldFinishRound(){
		var validPlayers = PhotonNetwork.playerList.Where(PlayerProperties.GetPlaying);
		var blue = validPlayers.Where(pl => PlayerProperties.GetPlayerTeam(pl) == Team.Delta);
		var red = validPlayers.Where(pl => PlayerProperties.GetPlayerTeam(pl) == Team.Recon);
		// The Count() > 0 guard matters because All() is true on an empty sequence, so a team with
		// no playing members would otherwise count as wiped out.
		bool hunted = blue.Count() > 0 && blue.All(pl => PlayerProperties.GetDeaths(pl) > 0);
        bool hunter = red.Count() > 0 && red.All(pl => PlayerProperties.GetDeaths(pl) > 0);
        return hunter || hunted;
	}

	public override Team GetWinnerTeam(){
		var players = PhotonNetwork.playerList;
		// Here players are not filtered by GetPlaying, and there is no empty guard, so with no
		// Delta players at all Recon wins.
		bool hunted = players.Where(pl => PlayerProperties.GetPlayerTeam(pl) == Team.Delta).All(pl => PlayerProperties.GetDeaths(pl) > 0);
		return hunted ? Team.Recon : Team.Delta;
	}

    [PunRPC]
    void OpenDoor()
    {
        doorAnimator.SetTrigger("open");
        GameUI.Instance.HideConstantMessage();
        GameUI.Instance.AddSystemMessage("Game started", float.NaN);
    }
}
