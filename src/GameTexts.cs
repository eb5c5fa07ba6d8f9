/// <summary>
/// Fixed UI text shared by the game; the two LobbyStatus entries carry a {0} slot meant to be
/// filled by string formatting.
/// </summary>
public static class GameTexts
{
    public static string TakeShape = "Press [E] to take shape of this object";
    public static string PH = "Prop Hunt";
    public static string LobbyStatusPlayers = "waiting for players: {0}";
    public static string LobbyStatusTime = "waiting for match to begin: {0}";
    public static string NoPlayersMessage = "Not enough players to continue the match";
    public static string RestartMatchMessage = "restarting the math in";
}
