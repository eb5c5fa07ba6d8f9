/*
 * Once a second, fills the room info texts from the current Photon room: the game mode's localized
 * name, the room name, the Delta versus Recon player counts and the scene name. Each text is
 * optional, and an unassigned field skips its part.
 */
using Photon;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RoomInfoUI : bl_PhotonHelper
{

    #region Private variables
    [SerializeField] private Text _roomNameTxt;
    [SerializeField] private Text _gameModeTxt;
    [SerializeField] private Text _playersTxt;
    [SerializeField] private Text _mapNameTxt;
    #endregion

    #region UnityMethods
    void Start()
    {
        // The method is invoked by its name string, so renaming _UpdateRoomInfo silently stops the
        // updates.
        InvokeRepeating("_UpdateRoomInfo", 0f, 1f);
    }
    #endregion

    #region Private methods
    void _UpdateRoomInfo()
    {
        //修改游戏模式标题
        if (_gameModeTxt != null)
        {
            var gameMode = GetGameMode;
            _gameModeTxt.text =  gameMode.GetLocalizedName().ToUpper();
        }
        //修改房间名标题
        if (_roomNameTxt != null)
        {
            _roomNameTxt.text = PhotonNetwork.room.Name.ToUpper();
        }
        //修改游戏中玩家个数
        if (_playersTxt != null)
        {
            var players = PhotonNetwork.playerList;
            // Players on any other team are left out of both counts; for example, 3 Delta and 2
            // Recon players give "3 VS 2".
            int deltasCount = players.Where(x => x.GetPlayerTeam() == Team.Delta).Count();
            int reconsCount = players.Where(x => x.GetPlayerTeam() == Team.Recon).Count();
            _playersTxt.text = string.Format("{0} VS {1}", deltasCount, reconsCount);
        }
        //修改场景标题
        if (_mapNameTxt != null)
        {
            string sceneTxt = PhotonNetwork.room.GetSceneName();
            _mapNameTxt.text = sceneTxt;
        }
    }
    #endregion
}
