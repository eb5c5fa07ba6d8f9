/*
 * Waits in a room until enough players are ready, then asks its delegate to launch the game. After
 * Launch, each update counts ready and waiting players and keeps the countdown running. The lobby
 * ends when the room is full of ready players, or when the countdown has ended with at least
 * minPlayers ready and none waiting. Only the client where isMine holds then calls LaunchGame.
 */
using System.Linq;
using UnityEngine;


public class RoomLobby : bl_PhotonHelper {

    #region Settings

    [Header("Settings")]
    public float waitTime = 10f;
    public int minPlayers = 2;
	private int _maxPlayers = 10;

    #endregion

    #region Dependencies

    [Header("Dependencies")]
    [SerializeField] private Timer _timer;

    #endregion

    #region Private Fields

    private bool _runningTimer = false;
    private bool _started = false;
	private bool _finished = false;

    private int _playersReady;
    private int _playersNotReady;

    private IDelegate _dlg;    

    #endregion

    #region Public Properties

    public int playersConnected { get { return _playersReady; } }
    public int playersWaiting { get { return _playersNotReady; } }

    #endregion

    #region MonoBehaviour Callbacks

	void Awake() {
		// Reads the current room, so Awake must run after a room has been joined.
		_maxPlayers = PhotonNetwork.room.MaxPlayers;
	}


    void Update() { 
		// Nothing runs before Launch or after the lobby finishes, and _finished is set on every
		// client.
		if (_started == false || _finished == true) { return; }

        _playersReady = PhotonNetwork.playerList.Where(PlayerProperties.IsReady).Count();
        _playersNotReady = PhotonNetwork.playerList.Where(x => PlayerProperties.IsReady(x) == false).Count();

        if (_ShouldEndLobby() == true)
        {
			_finished = true;
            if (isMine == true)
            {
			    _EndLobby();
            }
			return;
		}

        if (_ShouldStartTimer() == true)
        {
            // A timer that is not running is launched with waitTime.
            if (_timer.isRuning == false)
            {
			    _runningTimer = true;
			    _timer.Launch(this.waitTime);
            }
		}
        else if (_runningTimer == true)
        {
			_runningTimer = false;
			_timer.Stop();
		}
	}

    #endregion

    #region Public Methods
    
    public void Launch(IDelegate dlg)
    {
        _dlg = dlg;
        _started = true;
    }
    
    #endregion

    #region Private Methods

    private bool _ShouldStartTimer()
    {        
        return true;
    }

    private bool _ShouldEndLobby()
    {
		// For example, in a room of 10 with minPlayers 2, ten ready players end the lobby at once.
		// With 3 ready and 0 waiting, it ends only after the timer ends.
		return (_playersReady == _maxPlayers || (_timer.isEnded && _playersReady >= minPlayers && _playersNotReady == 0));
    }

    private void _AddTimer(float addition)
    {
        _timer.Launch(addition);
    }

    private void _EndLobby()
    {
        _dlg.LaunchGame();
    }

    #endregion

    #region Exported Interfaces

    public interface IDelegate
    {
        void LaunchGame();
        void SearchAnotherRoom();
    }

    #endregion

}
