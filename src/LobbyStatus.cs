/*
 * Each frame writes the lobby status to the attached Text: how many players are still needed,
 * otherwise how many are waiting, and otherwise the timer's remaining time as minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

[RequireComponent(typeof(UI.Text))]
public class LobbyStatus : MonoBehaviour
{
	[SerializeField] Timer _timer;
	[SerializeField] RoomLobby _lobby;
	UI.Text _text;

	void Awake () 
	{
		_text = GetComponent<UI.Text> ();
	}

	void Update()
	{
		string status = string.Empty;
		int playersToWait = _lobby.minPlayers - _lobby.playersConnected;
		if (playersToWait > 0) 
		{
			status = string.Format (GameTexts.LobbyStatusPlayers, playersToWait);
		} 
		else if(_lobby.playersWaiting > 0)
		{
			status = string.Format (GameTexts.LobbyStatusPlayers, _lobby.playersWaiting);
		}
		else
		{
			int secsPerMinute = 60;
			// Rounding up first means 89.2 s becomes 90, which gives secs 30 and minutes 1.
			float totalSecs = Mathf.CeilToInt (_timer.m_currentTime);
			int secs = Mathf.FloorToInt (totalSecs % secsPerMinute);
			int minutes = Mathf.FloorToInt((totalSecs / secsPerMinute) % secsPerMinute);
			string time = bl_UtilityHelper.GetTimeFormat (minutes, secs);
			status = string.Format (GameTexts.LobbyStatusTime, time);
		}

		_text.text = status;
	}
}
