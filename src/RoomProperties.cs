/*
 * Extension methods on a Photon Room that read and write its custom properties under the string
 * keys in Keys. Reads come from the room's local CustomProperties and fall back to a per-property
 * default when the key is absent. Writes send a Hashtable holding only the changed keys through
 * SetCustomProperties. Team scores are kept under two keys, one per team, and only Delta and Recon
 * have one.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

internal static class RoomProperties
{
    /// <summary>
    /// Casts the stored object straight to T, so a value stored under the key with a different type
    /// throws InvalidCastException rather than returning the default.
    /// </summary>
    private static T _GetProperty<T>(Room room, string propName, T defaultVal)
    {
        if (room.CustomProperties.ContainsKey(propName))
            return (T) room.CustomProperties[propName];

        return defaultVal;
    }

    private static void _SetProperty<T>(Room room, string propName, T val)
    {
        // Only propName goes into the table, so the room's other properties are left as they are.
        Hashtable hashtable = new Hashtable();
        hashtable[propName] = val;
        room.SetCustomProperties(hashtable);
    }

    public static int GetScore(this Room room, Team team)
    {
        object o;
        // Delta reads Team1Score and Recon reads Team2Score; a missing key or any other team gives
        // 0.
        if (team == Team.Delta && room.CustomProperties.TryGetValue(Keys.Team1Score, out o))
            return (int)o;

        if (team == Team.Recon && room.CustomProperties.TryGetValue(Keys.Team2Score, out o))
            return (int)o;

        return 0;
    }

    public static int AddScore(this Room room, Team team, int value)
    {
        // Other teams are ignored and give 0. The new total comes from this client's cached
        // score, so a cached 7 plus value 3 sends and returns 10.
        int score = 0;
        if (team == Team.Delta || team == Team.Recon)
        {        
            score = room.GetScore(team);
            score += value;

            Hashtable ht = new Hashtable();
            ht.Add(team == Team.Delta ? Keys.Team1Score : Keys.Team2Score, score);
            PhotonNetwork.room.SetCustomProperties(ht);
        }

        return score;
    }

    public static void ResetScores(this Room room)
    {
        // Both scores go into one Hashtable, so they are sent in a single SetCustomProperties call
        // on PhotonNetwork.room.
        Hashtable ht = new Hashtable();
        ht.Add(Keys.Team1Score, 0);
        ht.Add(Keys.Team2Score, 0);
        PhotonNetwork.room.SetCustomProperties(ht);
    }

	public static GameMode GetGameMode(this Room room)
	{
		// Defaults when the key is absent: GameMode.PH here, RoomState.lobby for the state, and 1
		// for the round number. Scene, level name and password default to an empty string, the
		// start reference to 0f, and each duration and the minimum player count to 0.
		return _GetProperty(room, Keys.GameMode, GameMode.PH);
	}

	public static void SetGameMode(this Room room, GameMode gameMode)
	{
		_SetProperty(room, Keys.GameMode, gameMode);
	}

    public static RoomState GetRoomState(this Room room)
    {
        return _GetProperty(room, Keys.GameState, RoomState.lobby);
    }

    public static void SetRoomState(this Room room, RoomState state)
    {
        _SetProperty(room, Keys.GameState, state);
    }

    public static string GetRoomScene(this Room room)
    {
        return _GetProperty(room, Keys.SceneName, string.Empty);
    }

    public static void SetRoomScene(this Room room, string name)
    {
        _SetProperty(room, Keys.SceneName, name);
    }

    public static int GetRoundNumber(this Room room)
    {
        return _GetProperty(room, Keys.RoundNumber, 1);
    }

    public static void SetRoundNumber(this Room room, int num)
    {
        _SetProperty(room, Keys.RoundNumber, num);
    }

	public static string GetSceneName(this Room room)
	{
		return _GetProperty(room, Keys.SceneDisplayName, string.Empty);
	}

	public static void SetSceneName(this Room room, string name)
	{
		_SetProperty(room, Keys.SceneDisplayName, name);
	}

	public static string GetScenePass(this Room room)
	{
		return _GetProperty(room, Keys.RoomPassword, string.Empty);
	}

	public static void SetScenePass(this Room room, string password)
	{
		_SetProperty(room, Keys.RoomPassword, password);
	}

	public static float GetStartRef(this Room room)
	{
		return _GetProperty(room, Keys.GameStartReference, 0f);
	}

	public static void SetStartRef(this Room room, float refTime)
	{
		_SetProperty(room, Keys.GameStartReference, refTime);
	}

    public static int GetMinPlayers(this Room room)
    {
        return _GetProperty(room, Keys.MinPlayers, 0);
    }

    public static int GetRoundDuration(this Room room)
    {
        return _GetProperty(room, Keys.RoundDuration, 0);
    }

    public static int GetLobbyDuration(this Room room)
    {
        return _GetProperty(room, Keys.LobbyDuration, 0);
    }

    public static int GetHideDuration(this Room room)
    {
        return _GetProperty(room, Keys.HideDuration, 0);
    }

    public static int GetMatchResultDuration(this Room room)
    {
        return _GetProperty(room, Keys.MatchResultDuration, 0);
    }

    public static int GetPersonalResultDuration(this Room room)
    {
        return _GetProperty(room, Keys.PersResultDuration, 0);
    }

	/// <summary>
	/// The string values are the property names stored in the room and read by every client, so
	/// changing one leaves values written under the old name unreadable. Several differ from their
	/// constant names, such as SceneDisplayName stored as LevelName.
	/// </summary>
	public class Keys
	{
		public const string GameMode = "GameMode";
		public const string SceneName = "SceneName";
		public const string SceneDisplayName = "LevelName";
		public const string RoomPassword = "RoomPassword";
		public const string GameStartReference = "GameStart";
        public const string RoundNumber = "RoundNumber";
        public const string MinPlayers = "MinPlayers";
        public const string RoundDuration = "RoundTime";
        public const string LobbyDuration = "LobbyTime";
        public const string HideDuration = "StartDelay";
        public const string MatchResultDuration = "MatchResult";
        public const string PersResultDuration = "PersResult";
        public const string Team1Score = "Team1Score";
        public const string Team2Score = "Team2Score";
        public const string GameState = "State";
        public const string RoomRound = "GamePerRounds";
        public const string MaxPing = "MaxPing";
    }
}
